using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Daltetia.Host.Infrastructure
{
    /// <summary>
    /// Runs queued actions one at a time, in the order they were added, on a background thread
    /// that is started when work arrives and ends when the queue runs dry. The queue holds at most
    /// boundedCapacity actions; AddItem blocks while it is full.
    /// </summary>
    public sealed class OnDemandBlockingCollection
    {
        private readonly string _name;
        private readonly BlockingCollection<Action> _items;
        private readonly object _padlock = new object();
        private bool _consumerRunning;

        public OnDemandBlockingCollection(string name, int boundedCapacity)
        {
            _name = name;
            _items = new BlockingCollection<Action>(boundedCapacity);
        }

        /// <summary>
        /// Queues the action. After DisposeOf the action is dropped.
        /// </summary>
        public void AddItem(Action item)
        {
            try
            {
                _items.Add(item);
            }
            catch (InvalidOperationException)
            {
                // Adding has been completed by DisposeOf.
                return;
            }

            lock (_padlock)
            {
                if (_consumerRunning)
                    return;
                _consumerRunning = true;
            }

            new Thread(Consume) { IsBackground = true, Name = _name }.Start();
        }

        /// <summary>
        /// Stops taking new actions and drops the ones not yet started. The action running now, if
        /// any, completes.
        /// </summary>
        public void DisposeOf()
        {
            _items.CompleteAdding();
            while (_items.TryTake(out _))
            {
            }
        }

        private void Consume()
        {
            while (true)
            {
                Action item;
                // The take and the flag change share the lock with AddItem, so an action added
                // after the last take always finds either a running consumer or starts a new one.
                lock (_padlock)
                {
                    if (!_items.TryTake(out item))
                    {
                        _consumerRunning = false;
                        return;
                    }
                }

                try
                {
                    item();
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{_name}: queued action failed: {e}");
                }
            }
        }
    }
}
