/*
 * Counts free slots and queues waiters in first-in, first-out order, each as an incomplete task.
 * WaitAsync either takes a slot or queues a waiter. Release hands the slot straight to the oldest
 * waiter and raises the count only when nobody waits. The count has no upper bound, so extra
 * Release calls grow it past the initial value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Launcher.Studio.Common
{
    public class AsyncSemaphore
    {
        private readonly Queue<TaskCompletionSource<bool>> m_waiters = new Queue<TaskCompletionSource<bool>>();
        private int m_currentCount;

        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0) throw new ArgumentOutOfRangeException("initialCount");
            m_currentCount = initialCount;
        }

        public Task WaitAsync()
        {
            lock (m_waiters)
            {
                if (m_currentCount > 0)
                {
                    --m_currentCount;
                    return s_completed;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    m_waiters.Enqueue(waiter);
                    return waiter.Task;
                }
            }
        }

        private static readonly Task s_completed = Task.FromResult(true);

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (m_waiters)
            {
                if (m_waiters.Count > 0)
                    toRelease = m_waiters.Dequeue();
                else
                    ++m_currentCount;
            }
            // The waiter is completed after the lock is left, so continuations that run inline on
            // this thread do not run while the lock is held.
            if (toRelease != null)
                toRelease.SetResult(true);
        }
    }
}
