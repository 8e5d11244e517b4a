/*
 * Hands items from producers to a consumer. Enqueue adds an item under a lock and then releases
 * the semaphore once, so the semaphore count tracks how many items are waiting. Each TryDequeue
 * overload first waits on the semaphore and then takes the head item under the same lock, so a
 * successful wait always has an item to remove. After Dispose, Enqueue drops items without error.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Evritra.VantageService.Utilities.CollectionUtil
{
    public class EventDrivenQueue<T> : IDisposable
    {
        private readonly object _queueLock = new object();
        private readonly Queue<T> _innerQueue = new Queue<T>();
        /// <summary>
        /// Starts at zero so consumers block until the first Enqueue; its count equals items added
        /// minus items taken.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(0);

        private bool _disposed;

        public void Enqueue(T item)
        {
            if (_disposed)
            {
                return;
            }
            lock (_queueLock)
            {
                _innerQueue.Enqueue(item);
            }
            // Released only after the item is in the queue, so a consumer woken by it finds
            // something to dequeue.
            _semaphoreSlim.Release(1);
        }

        /// <summary>
        /// Waits once for at most intervalTimeout ms. On timeout it returns intervalAction's
        /// result, run under the lock, or false if there is no action. Otherwise it passes the
        /// dequeued item to dequeueAction and returns that callback's result.
        /// </summary>
        public bool TryDequeue(Func<T, bool> dequeueAction, Func<bool> intervalAction = null, int intervalTimeout = 1000)
        {
            if (intervalAction != null)
            {
                if (!_semaphoreSlim.Wait(intervalTimeout))
                {
                    lock (_queueLock)
                    {
                        return intervalAction.Invoke();
                    }
                }
            }
            else
            {
                if (!_semaphoreSlim.Wait(intervalTimeout))
                {
                    return false;
                }
            }

            lock (_queueLock)
            {
                return dequeueAction.Invoke(_innerQueue.Dequeue());
            }
        }

        /// <summary>
        /// Does not give up. With intervalAction it keeps waiting in intervalTimeout slices and
        /// runs the action under the lock after each timeout, every 3000 ms by default. Without an
        /// action it blocks indefinitely, so it only ever returns true.
        /// </summary>
        public bool TryDequeue(out T item, Action intervalAction = null, int intervalTimeout = 3000)
        {
            if (intervalAction != null)
            {
                while (!_semaphoreSlim.Wait(intervalTimeout))
                {
                    lock (_queueLock)
                    {
                        intervalAction.Invoke();
                    }
                }
            }
            else
            {
                _semaphoreSlim.Wait();
            }

            lock (_queueLock)
            {
                item = _innerQueue.Dequeue();
            }
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                lock (_queueLock)
                {
                    _innerQueue.Clear();
                }
                _semaphoreSlim?.Dispose();
            }

            _disposed = true;
        }
    }
}
