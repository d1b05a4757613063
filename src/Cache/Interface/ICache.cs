/*
 * Declares a cache contract with typed reads, one overload of which can bypass a second cache
 * level. It also covers adds and sets with an optional expiry date or dependency key, removal, a
 * full flush and key listing. Locks are keyed by a key and a value, taken with an optional expiry,
 * then queried and released. Atomic counters are 64-bit, increment or decrement with an optional
 * expiry, and can be checked and read by key. The Session property exposes a SessionEx.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Cache.Interface
{
    /// <summary>
    /// Add and Set both report success as a Boolean, and Set has a dependency-key overload. Both
    /// GetDepencyData methods carry Obsolete attributes whose message says they perform badly, are
    /// incompatible and should no longer be used, so the compiler warns at every call.
    /// </summary>
    public interface ICache
    {
        //-------------------------------------------------------------
        SessionEx Session { get;}
        //-------------------------------------------------------------
        T Get<T>(String key, Boolean disableCacheLevel2);
        //-------------------------------------------------------------
        T Get<T>(String key);
        //-------------------------------------------------------------
        Boolean ContainsKey(String key);
        //-------------------------------------------------------------
        Boolean Add<T>(String key, T value);
        //-------------------------------------------------------------
        Boolean Add<T>(String key, T value, DateTime date);
        //-------------------------------------------------------------
        Boolean Set<T>(String key, T value);
        //-------------------------------------------------------------
        Boolean Set<T>(String key, T value, DateTime expiry);
        //-------------------------------------------------------------
        Boolean Set<T>(String key, T value, String depencyKey);
        //-------------------------------------------------------------
        Boolean Remove(String key);
        //-------------------------------------------------------------
        void FlushAll();
        //-------------------------------------------------------------

        [Obsolete("这个方法不要再使用了,性能不好,也兼容不了")]
        List<T> GetDepencyData<T>(String tableName, String connectionName);
        //-------------------------------------------------------------
        [Obsolete("这个方法不要再使用了,性能不好,也兼容不了")]
        List<T> GetDepencyData<T>(String tableName, DbContext dbContext);
        //-------------------------------------------------------------
        String[] GetAllKeys();
        //-------------------------------------------------------------
        Boolean LockTake(string key, string value, TimeSpan? expiry = null);
        //-------------------------------------------------------------
        String LockQuery(string key, string value);
        //-------------------------------------------------------------
        Boolean LockRelease(string key, string value);
        //-------------------------------------------------------------
        Int64 Increment(string key, TimeSpan? expiry = null);
        //-------------------------------------------------------------
        Int64 Decrement(string key, TimeSpan? expiry = null);
        //-------------------------------------------------------------
        Boolean ContainsAtomicKey(string key);
        //-------------------------------------------------------------
        Int64 GetAtomicKey(string key);
        //-------------------------------------------------------------
    }
}
