/*
 * A FIFO queue of layer-sync requests that blocks consumers, with every member guarded by one
 * lock. Enqueue appends and signals a waiting consumer; TryDequeue waits until an item exists or
 * the queue is closed. Dispose marks it closed, clears it and wakes a waiter. After that, Enqueue
 * ignores items, RemoveAll returns 0 and TryDequeue returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Channels;

namespace Daltetia.Host.Infrastructure.Providers
{
  internal sealed class LayerSyncBlockingQueue : IDisposable
  {
    private readonly object padLock;
    private readonly List<ChannelLayerSyncRequestQueueItem> queue;

    public LayerSyncBlockingQueue()
    {
      padLock = new object();
      queue = new List<ChannelLayerSyncRequestQueueItem>();
    }

    public void Enqueue(ChannelLayerSyncRequestQueueItem item)
    {
      lock (padLock)
      {

        if (_isClosed)
          return;

        queue.Add(item);

        // The pulse is sent only when the queue goes from empty to one item, and it wakes one
        // waiting consumer.
        if (queue.Count == 1)
        {
          Monitor.Pulse(padLock);
        }
      }
    }

    public int RemoveAll(Predicate<ChannelLayerSyncRequestQueueItem> predicate)
    {
      lock (padLock)
      {
        if (_isClosed)
          return 0;

        var count = queue.RemoveAll(predicate);

        return count;
      }
    }

    public bool TryDequeue(out ChannelLayerSyncRequestQueueItem value)
    {
      lock (padLock)
      {
        // The loop re-checks after each wake, since the queue may still be empty or the queue may
        // have been closed.
        while (queue.Count == 0)
        {
          if (_isClosed)
          {
            value = null;
            return false;
          }

          Monitor.Wait(padLock);
        }

        // The oldest item, at index zero, is taken first.
        value = queue.First();
        queue.Remove(value);
        return true;
      }
    }

    private bool _isClosed;

    private bool _disposed;
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          lock (padLock)
          {
            _isClosed = true;
            queue.Clear();
            // The woken consumer finds the queue empty and closed, and returns false.
            Monitor.Pulse(padLock);
          }
        }

        _disposed = true;
      }
    }

    public void Dispose()
    {
      // Do not change this code. Put clean-up code in 'Dispose(bool disposing)' method
      Dispose(disposing: true);
    }
  }
}
