/*
 * Blocking FIFO of layer sync requests shared between producers and a consumer, guarded by one
 * lock with Monitor wait and pulse. TryDequeue blocks while empty; disposing closes the queue,
 * drops pending items and wakes a waiter, after which Enqueue ignores items and TryDequeue returns
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Daltetia.Host.Infrastructure.Providers {
    internal sealed class LayerSyncBlockingQueue : IDisposable {
        private readonly object padLock;
        private readonly List<ChannelLayerSyncRequestQueueItem> queue;
        private bool _isClosed;

        public LayerSyncBlockingQueue() {
            padLock = new object();
            queue = new List<ChannelLayerSyncRequestQueueItem>();
        }

        public void Enqueue(ChannelLayerSyncRequestQueueItem item) {
            lock (padLock) {
                if (_isClosed) return;
                queue.Add(item);
                // Consumers wait only while the queue is empty, so a pulse is needed only on the
                // empty-to-one transition.
                if (queue.Count == 1) {
                    Monitor.Pulse(padLock);
                }
            }
        }

        public int RemoveAll(Predicate<ChannelLayerSyncRequestQueueItem> predicate) {
            lock (padLock) {
                if (_isClosed) return 0;
                return queue.RemoveAll(predicate);
            }
        }

        public bool TryDequeue(out ChannelLayerSyncRequestQueueItem value) {
            lock (padLock) {
                // The loop rechecks after each wake-up, since being pulsed does not guarantee an
                // item is still there.
                while (queue.Count == 0) {
                    if (_isClosed) {
                        value = default;
                        return false;
                    }
                    Monitor.Wait(padLock);
                }

                // Taking First, then removing it, yields the oldest item.
                value = queue.First();
                queue.Remove(value);
                return true;
            }
        }

        private bool _disposed;

        private void Dispose(bool disposing) {
            if (!_disposed) {
                if (disposing) {
                    lock (padLock) {
                        _isClosed = true;
                        queue.Clear();
                        Monitor.Pulse(padLock);
                    }
                }
                _disposed = true;
            }
        }

        public void Dispose() {
            Dispose(disposing: true);
        }
    }
}
