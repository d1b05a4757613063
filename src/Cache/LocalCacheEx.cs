/*
 * In-process ICache backed by one static MemoryCache, so every instance in the process sees the
 * same entries. Get, Set, Add and Remove map directly onto it, and Set and Add report a thrown
 * exception as false. Dependency-key Set, FlushAll, and the lock and counter methods throw
 * NotSupportedException. The first instance created also calls BaseCache.StartDepencyCache with a
 * callback that removes a key from this cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Allevik.FrameWorkCore.EFEx;

namespace Allevik.FrameWorkCore.Cache
{
    // ReSharper disable once InconsistentNaming
    public class LocalCacheEx : BaseCache, Interface.ICache
    {
        /// <summary>
        /// Built with this instance and exposed only through the explicit ICache.Session property.
        /// </summary>
        private readonly SessionEx _session;
        /// <summary>
        /// Static, so the dependency watcher is started once per process rather than once per
        /// instance.
        /// </summary>
        private static bool _initFlag;
        public LocalCacheEx()
        {
            Init();
            _session = new SessionEx(this);
        }

        private void Init()
        {
            if (!_initFlag)
            {
                StartDepencyCache(key => Remove(key));
                _initFlag = true;
            }
        }

        /// <summary>
        /// Static and shared by all instances; this class only uses string keys with it.
        /// </summary>
        private static readonly MemoryCache Cache = new MemoryCache(new MemoryCacheOptions());

        /// <summary>
        /// 获取缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="disableCacheLevel2"></param>
        /// <returns></returns>
        public T Get<T>(string key, bool disableCacheLevel2)
        {
            // A missing key gives null, which is returned as default.
            var value = Cache.Get(key);
            // The cast throws InvalidCastException when the stored value is not a T; the second
            // parameter does not affect the result.
            return value == null ? default(T) : (T)value;
        }

        public T Get<T>(string key)
        {
            return Get<T>(key, false);
        }

        /// <summary>
        /// 判断缓存键是否存在
        /// </summary>
        /// <param name="key">缓存Key</param>
        /// <returns></returns>
        public bool ContainsKey(string key)
        {
            // An entry that holds null counts as absent here, because the check is against Get
            // returning null.
            return Cache.Get(key) != null;
        }

        /// <summary>
        /// 新增永不过期
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Add<T>(string key, T value)
        {
            try
            {
                // Like Set, this overwrites an existing key instead of refusing it.
                Cache.Set(key, value, DateTime.MaxValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 新增
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool Add<T>(string key, T value, DateTime date)
        {
            try
            {
                // The date is used as an absolute expiration time.
                Cache.Set(key, value, date);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 设置永不过期
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool Set<T>(string key, T value)
        {
            try
            {
                Cache.Set(key, value, DateTime.MaxValue);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Set<T>(string key, T value, DateTime expiry)
        {
            try
            {
                Cache.Set(key, value, expiry);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool Set<T>(string key, T value, string depencyKey)
        {
            throw new NotSupportedException();
        }

        public bool Remove(string key)
        {
            // Removing a key that is not there is not an error, and the method always returns
            // true.
            Cache.Remove(key);
            return true;
        }


        public void FlushAll()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取数据依赖缓存接口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="tableName">表名</param>
        /// <param name="connectionName">连接字符串名称</param>
        /// <returns></returns>
        public List<T> GetDepencyData<T>(string tableName, string connectionName)
        {
            // The key is connectionName + "_" + tableName. A loaded list is kept with the
            // no-expiry Set until it is removed, and the as cast returns null if the stored list
            // has a different element type.
            if (ContainsKey(connectionName + "_" + tableName))
            {
                //缓存存在则取缓存
                return Cache.Get(connectionName + "_" + tableName) as List<T>;
            }
            else
            {
                var list = BaseCache.GetFromDB<T>(tableName, connectionName);
                Set(connectionName + "_" + tableName, list);
                return list;
            }
        }

        /// <summary>
        /// 获取数据依赖缓存接口
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetDepencyData<T>(string tableName, DbContext dbContext)
        {
            // This overload builds its key from the full connection string, so the same table
            // reached by connection name and by DbContext is cached under two different keys.
            var connectionString = dbContext.Database.GetDbConnection().ConnectionString;
            if (ContainsKey(connectionString + "_" + tableName))
            {
                //缓存存在则取缓存
                return Cache.Get(connectionString + "_" + tableName) as List<T>;
            }
            else
            {
                var list = BaseCache.GetFromDB<T>(tableName, dbContext);
                Set(connectionString + "_" + tableName, list);
                return list;
            }
        }

        public string[] GetAllKeys()
        {
            // Returns a snapshot of the current keys, converted to strings.
            return Cache.Keys.Select(k => k.ToString()).ToArray();
        }

        SessionEx Interface.ICache.Session => _session;

        #region redis专用方法
        /// <summary>
        /// 获锁
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiry">过期时间</param>
        /// <returns></returns>
        public bool LockTake(string key, string value, TimeSpan? expiry = null)
        {
            // This method and the others in this region throw NotSupportedException on the local
            // cache.
            throw new NotSupportedException();
        }
        /// <summary>
        /// 获锁的值
        /// </summary>
        /// <remarks>仅供锁使用</remarks>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public string LockQuery(string key, string value)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 释放锁
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool LockRelease(string key, string value)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 自增
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expiry">如果加为null表示永不过期</param>
        /// <returns></returns>
        public long Increment(string key, TimeSpan? expiry = null)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 自减
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public long Decrement(string key, TimeSpan? expiry = null)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 是否包含自增键
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool ContainsAtomicKey(string key)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// 获取自增键的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public long GetAtomicKey(string key)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
