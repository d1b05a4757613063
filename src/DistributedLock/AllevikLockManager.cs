/*
 * Hands out DistributedLock instances and tracks each one it acquires, so a lock can be released
 * on its own through ReleaseLock or all together on Dispose. TryGetLock adds a lock to the shared
 * list only when acquisition succeeds. All access to that list goes through lockObj, so threads
 * sharing one manager see a consistent list.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.Log;

namespace Allevik.FrameWorkCore.DistributedLock
{
    public class AllevikLockManager : IDisposable
    {
        public DistributedLock TryGetLock(string lockKey, int timeOut = 0, int autoReleaseTime = 60 * 1000)
        {
            var dlock = new DistributedLock(lockKey, autoReleaseTime, 50);

            TimeSpan? wait = null;
            // timeOut is in milliseconds. Zero or a negative value passes a null wait to Acquire.
            if (timeOut > 0)
            {
                wait = new TimeSpan(0, 0, 0, 0, timeOut);
            }

            var hasLock = dlock.Acquire(wait);
            if (hasLock)
            {
                lock (lockObj)
                {
                    locks.Add(dlock);
                }
                return dlock;
            }
            // A failed acquire returns null, so callers must check before use; the unacquired lock
            // is never tracked.
            return null;
        }

        public void ReleaseLock(DistributedLock distributedLock)
        {
            if (distributedLock != null)
            {
                lock (lockObj)
                {
                    locks.Remove(distributedLock);
                    try
                    {
                        distributedLock.Release();
                    }
                    catch (Exception ex)
                    {
                        LogEx.LogError(ex);
                    }
                }
            }
        }

        public void Dispose()
        {
            lock (lockObj)
            {

                // Each release has its own try block, so a failing lock is logged and the
                // remaining locks are still released before the list is cleared.
                locks.ForEach(x =>
                {
                    try
                    {
                        x.Release();
                    }
                    catch (Exception ex)
                    {
                        LogEx.LogError(ex);
                    }
                });
                locks.Clear();
            }

        }

        private object lockObj = new object();

        private List<DistributedLock> locks = new List<DistributedLock>();
    }
}
