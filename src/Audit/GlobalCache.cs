/*
 * Keeps a process-wide dictionary as a fast first level in front of the shared cache from
 * CacheManager.GetCache, with every value wrapped in a CacheClass that carries its expiry time.
 * Get serves a local entry while it is unexpired; otherwise it asks the shared cache and copies
 * any hit into the dictionary. Set writes both levels, but only when the new entry is not already
 * expired. If GetCache returns null, only the local level is used.
 */
using System;
using System.Collections.Concurrent;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;

namespace Allevik.FrameWorkCore.Audit
{
    class GlobalCache
    {
        private static ConcurrentDictionary<string, object> _dict = new ConcurrentDictionary<string, object>();
        public static T Get<T>(string key) where T : class
        {
            if (_dict.TryGetValue(key, out var value))
            {
                // The cast throws if the same key was stored earlier with a different T.
                var local = (CacheClass<T>)value;
                if (local.IsExpire())
                {
                    _dict.TryRemove(key, out value);
                }
                else
                {
                    return local.Value;
                }
            }

            var cache = CacheManager.GetCache();
            var shared = cache?.Get<CacheClass<T>>(key);
            if (shared != null)
            {
                // A shared hit is copied without an expiry check; the next Get checks it.
                _dict.AddOrUpdate(key, shared, (k, v) => shared);
            }
            else
            {
                // A miss in the shared cache also clears the local key, so both levels agree.
                _dict.TryRemove(key, out value);
            }

            return shared?.Value;
        }

        public static void Set<T>(string key, T obj, DateTime? expireDate = null) where T : class
        {
            var cc = new CacheClass<T>(obj, expireDate);
            // An expireDate already in the past stores nothing at either level.
            if (!cc.IsExpire())
            {
                _dict.AddOrUpdate(key, cc, (k, v) => cc);
                var cache = CacheManager.GetCache();
                cache?.Set(key, cc, cc.ExpireDate);
            }
        }
    }

    /// <summary>
    /// 需要缓存的类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CacheClass<T> where T : class
    {
        /// <summary>
        /// 被缓存的对象
        /// </summary>
        public T Value { get; private set; }

        /// <summary>
        /// 过期的日期, 默认最长有效期为10分钟（60 * 10）秒
        /// </summary>
        public DateTime ExpireDate { get; private set; }

        /// <summary>
        /// 检查是否已经过期
        /// </summary>
        /// <returns></returns>
        public bool IsExpire()
        {
            // A strict less-than means an entry whose expiry equals the current time still counts
            // as valid.
            return ExpireDate < DateTime.Now;
        }

        public CacheClass(T obj, DateTime? expireDate = null)
        {
            Value = obj;
            if (!expireDate.HasValue)
            {
                // The default lifetime is ten minutes from construction, in local time.
                ExpireDate = DateTime.Now + new TimeSpan(0, 10, 0);
            }
            else
            {
                ExpireDate = expireDate.Value;
            }
        }
    }
}
