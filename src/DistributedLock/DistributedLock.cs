/*
 * Takes and releases a named lock through the cache's LockTake and LockRelease, using a random
 * per-instance token as the lock value. Acquire polls until it wins or its wait runs out, and the
 * lock lapses by itself after autoReleaseMs if Release is never called.
 */
using System;
using System.Threading;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;

namespace Allevik.FrameWorkCore.DistributedLock
{
    /// <summary>
    /// 基于ICache.LockTake/LockRelease的分布式锁，每个实例持有自己的令牌
    /// </summary>
    public class DistributedLock
    {
        private readonly ICache _cache = CacheManager.GetCache();
        /// <summary>
        /// Thirty-two hex digits, fixed for the instance's life, so repeated Acquire calls on one
        /// instance present the same owner value.
        /// </summary>
        private readonly string _token = Guid.NewGuid().ToString("N");
        private readonly string _key;
        private readonly TimeSpan _autoRelease;
        private readonly int _retryMs;

        /// <param name="key">锁的key</param>
        /// <param name="autoReleaseMs">自动释放时间（毫秒）</param>
        /// <param name="retryMs">重试间隔（毫秒）</param>
        public DistributedLock(string key, int autoReleaseMs, int retryMs)
        {
            _key = key;
            _autoRelease = TimeSpan.FromMilliseconds(autoReleaseMs);
            _retryMs = retryMs;
        }

        /// <summary>
        /// 获取锁，wait为null时只尝试一次，否则每retryMs重试直到超时
        /// </summary>
        public bool Acquire(TimeSpan? wait)
        {
            // With wait null the deadline is now, so one failed take returns false; with 1 s and
            // retryMs 200, roughly five or six takes run.
            var until = DateTime.Now + (wait ?? TimeSpan.Zero);
            while (true)
            {
                if (_cache.LockTake(_key, _token, _autoRelease))
                {
                    return true;
                }
                if (DateTime.Now >= until)
                {
                    return false;
                }
                Thread.Sleep(_retryMs);
            }
        }

        /// <summary>
        /// 释放锁（只释放本实例持有的锁）
        /// </summary>
        public void Release()
        {
            _cache.LockRelease(_key, _token);
        }
    }
}
