/*
 * Implements the cache on Redis through RedisProxy, with a second level kept in PerRequestData
 * under "CacheLevel2" + key. Reads check that per-request store before Redis, and successful
 * writes update it, so repeated reads of a key within one request skip the network. A null value
 * given to Add or Set deletes the key instead of storing it. GetDepencyData caches whole table row
 * lists, loading them from the database on a miss and storing them back through Set. The Lock
 * region keeps distributed locks and atomic counters in a separate "Lock" area, apart from cached
 * data. The constructor hands this instance to a SessionEx and initialises the Redis
 * configuration.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.Encrypt;
using Microsoft.EntityFrameworkCore;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.Redis;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using UserSessionExtends = Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// Redis加载项
    /// </summary>
    public class CFGCacheRedis : BaseCache, ICache
    {
        public CFGCacheRedis()
        {
            // SessionEx receives this instance, so session reads and writes go through the same
            // two-level cache.
            this.Session = new SessionEx(this);
            RedisConfig.Initlize();

        }
        public SessionEx Session { get; private set; }

        public bool Add<T>(string key, T value)
        {
            bool getResult = false;
            if (value != null)
            {
                // The entry expires after CacheManager.DefaultTimeSpan. The per-request copy is
                // updated only after Redis reports success.
                getResult = RedisProxy.Set<T>(NodeName.Default, NodeName.Default, key, value, CacheManager.DefaultTimeSpan);
                if (getResult)
                {
                    UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + key, value);
                }
            }
            else
            {
                // A null value is treated as a delete request, and the result reflects the
                // removal.
                getResult = RedisProxy.RemoveKey(NodeName.Default, NodeName.Default, key);
            }
            return getResult;
        }

        public bool Add<T>(string key, T value, DateTime date)
        {
            bool getResult = false;
            if (value != null)
            {
                // Unlike the other Add, this overload writes the per-request copy before the Redis
                // call, so it holds the value even if the Redis write returns false. The time to
                // live is the target date minus now.
                UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + key, value);
                getResult = RedisProxy.Set<T>(NodeName.Default, NodeName.Default, key, value, date - DateTime.Now);
            }
            else
            {
                getResult = RedisProxy.RemoveKey(NodeName.Default, NodeName.Default, key);
            }
            return getResult;
        }

        public bool ContainsKey(string key)
        {
            return RedisProxy.ContainsKey(NodeName.Default, NodeName.Default, key);
        }

        public void FlushAll()
        {

        }

        public string[] GetAllKeys() => RedisProxy.GetAllKeys(NodeName.Default, NodeName.Default);

        /// <summary>
        /// 这是标准的方法
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <returns></returns>
        public T Get<T>(string key)
        {
            return Get<T>(key, false);
        }

        public T Get<T>(string key, bool disableCacheLevel2)
        {
            // A per-request entry is used only when it is non-null. If the stored object cannot be
            // cast to T, the exception is caught and the read falls through to Redis.
            if (!disableCacheLevel2 && UserSessionExtends.PerRequestData.GetValue("CacheLevel2" + key) != null)
            {
                //在当前线程内使用静态量，不发送网络连接到Redis
                try
                {
                    var CacheLevel2Result = (T)(UserSessionExtends.PerRequestData.GetValue("CacheLevel2" + key));
                    return CacheLevel2Result;
                }
                catch { }
            }
            var getResult = RedisProxy.Get<T>(NodeName.Default, NodeName.Default, key);
            // Whatever Redis returns is stored, including null. A null entry counts as a miss on
            // the next call, so that key goes back to Redis every time.
            UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + key, getResult);
            return getResult;
        }

        public List<T> GetDepencyData<T>(string tableName, DbContext dbContext)
        {
            List<T> getResult = null;

            // The key combines the connection string and the table name, then takes the MD5 hash.
            // Different databases therefore keep separate entries for the same table name.
            var connectionString = dbContext.Database.GetDbConnection().ConnectionString;
            var newTableName = connectionString + "_" + tableName;
            newTableName = Md5Encrypt.Md5EncryptString(newTableName);

            //在当前线程内使用静态量，不发送网络连接到Redis
            if (UserSessionExtends.PerRequestData.GetValue("CacheLevel2" + newTableName) != null)
            {
                // Unlike Get<T>, this cast is not wrapped in a try block, so an object of another
                // type under this key throws here.
                return (List<T>)(UserSessionExtends.PerRequestData.GetValue("CacheLevel2" + newTableName));
            }

            var newdata = this.Get<List<T>>(newTableName);
            if (newdata != null)
            {
                UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + newTableName, newdata);
                return newdata;
            }

            //没有DepencyData数据就从数据库中抓取
            getResult = BaseCache.GetFromDB<T>(tableName, dbContext.Database.GetDbConnection());

            // The database rows are stored through Set with the default expiry. A null result
            // deletes the key rather than caching it.
            this.Set<List<T>>(newTableName, getResult);
            return getResult;
        }

        public List<T> GetDepencyData<T>(string tableName, string connectionName)
        {
            // This overload uses the connection name plus table name without hashing. It therefore
            // never shares an entry with the DbContext overload for the same table.
            var newTableName = connectionName + "_" + tableName;
            //在当前线程内使用静态量，不发送网络连接到Redis
            if (UserSessionExtends.PerRequestData.GetValue("CacheLevel2" + newTableName) != null)
            {
                return (List<T>)(UserSessionExtends.PerRequestData.GetValue("CacheLevel2" + newTableName));
            }

            var newdata = this.Get<List<T>>(newTableName);
            if (newdata != null)
            {
                UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + newTableName, newdata);
                return newdata;
            }

            //没有Tag就从数据库中抓取
            List<T> getResult = BaseCache.GetFromDB<T>(tableName, connectionName);

            this.Set<List<T>>(newTableName, getResult);
            return getResult;
        }

        /// <summary>
        /// 移除某key(返回值表示此key是否存在)
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public bool Remove(string key)
        {
            // The per-request copy is cleared only when Redis reports that it removed the key.
            var getResult = RedisProxy.RemoveKey(NodeName.Default, NodeName.Default, key);
            if (getResult)
            {
                UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + key, null);
            }
            return getResult;
        }

        public bool Set<T>(string key, T value)
        {
            // The inner Set subtracts DateTime.Now again, so the time to live works out to about
            // CacheManager.DefaultTimeSpan.
            bool getResult = this.Set<T>(key, value, DateTime.Now.Add(CacheManager.DefaultTimeSpan));
            if (getResult)
            {
                UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + key, value);
            }
            return getResult;
        }

        public bool Set<T>(string key, T value, string depencyKey)
        {
            return Set<T>(key, value);
        }

        public bool Set<T>(string key, T value, DateTime expiry)
        {
            bool getResult = false;
            if (value != null)
            {
                getResult = RedisProxy.Set<T>(NodeName.Default, NodeName.Default, key, value, expiry - DateTime.Now);
                if (getResult)
                {
                    UserSessionExtends.PerRequestData.SetValue("CacheLevel2" + key, value);
                }
            }
            else
            {
                getResult = RedisProxy.RemoveKey(NodeName.Default, NodeName.Default, key);
            }
            return getResult;
        }

        #region 分布式锁加原子操作"Lock"

        /// <summary>
        /// 分布式锁
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        public bool LockTake(string key, string value, TimeSpan? expiry = null)
        {
            // With no expiry given, the lock lasts one minute. Lock keys live in the "Lock" area,
            // not the default area used for cached data.
            expiry = expiry ?? new TimeSpan(0, 1, 0);
            return RedisProxy.LockTake(NodeName.Default, "Lock", key, value, expiry.Value);
        }

        public string LockQuery(string key, string value)
        {
            return RedisProxy.LockQuery(NodeName.Default, "Lock", key);
        }

        /// <summary>
        /// 解除分布式锁
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool LockRelease(string key, string value)
        {
            return RedisProxy.LockRelease(NodeName.Default, "Lock", key, value);
        }

        /// <summary>
        /// 基于Redis原子操作INCR实现的计数器，可用于单据/明细ID等功能
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        public long Increment(string key, TimeSpan? expiry = null)
        {
            // Counters default to a five-minute expiry.
            expiry = expiry ?? new TimeSpan(0, 5, 0);
            return RedisProxy.Increment(NodeName.Default, "Lock", key, expiry.Value);
        }

        /// <summary>
        /// 基于Redis原子操作Decrement实现的计数器，可用于单据/明细ID等功
        /// </summary>
        /// <param name="key"></param>
        /// <param name="expiry"></param>
        /// <returns></returns>
        public long Decrement(string key, TimeSpan? expiry = null)
        {
            expiry = expiry ?? new TimeSpan(0, 5, 0);
            // Unlike Increment, the decrement goes through ReTryTools.ReTry, which is passed a
            // count of 3.
            return ReTryTools.ReTry(RedisProxy.Decrement, NodeName.Default, "Lock", key, expiry.Value, 3);
        }

        public bool ContainsAtomicKey(string key)
        {
            return RedisProxy.ContainsKey(NodeName.Default, "Lock", key);
        }

        public long GetAtomicKey(string key)
        {
            // Counters live in the "Lock" area, so they must be checked with ContainsAtomicKey,
            // not ContainsKey.
            long getResult = RedisProxy.Get<long>(NodeName.Default, "Lock", key);
            return getResult;
        }
        #endregion

    }
}
