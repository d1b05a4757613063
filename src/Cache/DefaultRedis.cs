/*
 * Provides a static facade over RedisProxy in which every call targets the default node and area.
 * Write calls without an expiry get 24 hours. Unlike CFGCacheRedis, there is no per-request layer
 * here, so each read goes straight to RedisProxy. A null value passed to Set is handed on rather
 * than turned into a delete. Initlize forwards to the same RedisConfig.Initlize that CFGCacheRedis
 * calls in its constructor.
 */
using Allevik.FrameWorkCore.Redis;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Cache
{
    public class DefaultRedis
    {
        /// <summary>
        /// 初始化redis配置
        /// </summary>
        public static void Initlize()
        {
            Allevik.FrameWorkCore.Redis.RedisConfig.Initlize();

        }

        /// <summary>
        /// 赋值操作
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static bool Set(string key, string value, TimeSpan? expiry = null)
        {
            // A null expiry becomes 24 hours, and an explicit TimeSpan is used unchanged. The
            // other Set and both SetHash overloads follow the same rule.
            var expiry1 = expiry == null ? new TimeSpan(24, 0, 0) : expiry.Value;
            var getResult = RedisProxy.Set(NodeName.Default, NodeName.Default, key, value, expiry1);
            return getResult;
        }

        /// <summary>
        /// This generic overload passes value through even when it is null. CFGCacheRedis.Set, by
        /// contrast, removes the key on null.
        /// </summary>
        public static bool Set<T>(string key, T value, TimeSpan? expiry = null)
        {
            var expiry1 = expiry == null ? new TimeSpan(24, 0, 0) : expiry.Value;
            var getResult = RedisProxy.Set<T>(NodeName.Default, NodeName.Default, key, value, expiry1);
            return getResult;
        }
        /// <summary>
        /// hash表赋值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetHash<T>(string key, KeyValuePair<string, T> value, TimeSpan? expiry = null)
        {
            var expiry1 = expiry == null ? new TimeSpan(24, 0, 0) : expiry.Value;
            // Writes a single field/value pair into the hash stored at key.
            RedisProxy.SetHash(NodeName.Default, NodeName.Default, key, value, expiry1);

            return;
        }

        /// <summary>
        /// hash表批量赋值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public static void SetHash<T>(string key, IDictionary<string, T> values, TimeSpan? expiry = null)
        {
            var expiry1 = expiry == null ? new TimeSpan(24, 0, 0) : expiry.Value;
            // Writes all entries of the dictionary in one RedisProxy call, instead of one call per
            // field.
            RedisProxy.SetHash(NodeName.Default, NodeName.Default, key, values, expiry1);
            return;
        }

        /// <summary>
        /// 取key为string类型的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Get(string key)
        {
            // This overload returns the stored value as a string. The generic Get<T> below hands
            // the type to RedisProxy to convert the value.
            var getResult = RedisProxy.Get(NodeName.Default, NodeName.Default, key);
            return getResult;
        }

        /// <summary>
        /// 取key为string类型的值
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T Get<T>(string key)
        {
            var getResult = RedisProxy.Get<T>(NodeName.Default, NodeName.Default, key);
            return getResult;
        }

        /// <summary>
        /// 取key为Hash类型的某个filed值
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filed"></param>
        /// <returns></returns>
        public static T GetHash<T>(string key, string filed)
        {
            // Reads one field of the hash at key. GetHashAll returns every field of that hash as a
            // dictionary.
            var getResult = RedisProxy.GetHash<T>(NodeName.Default, NodeName.Default, key, filed);
            return getResult;
        }
        /// <summary>
        /// 取key为Hash类型的数据
        /// </summary>
        /// <param name="key"></param>
        /// <param name="filed"></param>
        /// <returns></returns>
        public static Dictionary<string, T> GetHashAll<T>(string key)
        {
            var getResult = RedisProxy.GetHashAll<T>(NodeName.Default, NodeName.Default, key);
            return getResult;
        }

        /// <summary>
        /// 移除key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool RemoveKey(string key)
        {
            // Returns RedisProxy's result for the removal. CFGCacheRedis.Remove treats that result
            // as whether the key existed.
            bool getResult = RedisProxy.RemoveKey(NodeName.Default, NodeName.Default, key);
            return getResult;
        }
        /// <summary>
        /// 移除HashKey其中的某个filed
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool RemoveHashKey(string key, string filed)
        {
            bool getResult = RedisProxy.RemoveHashKey(NodeName.Default, NodeName.Default, key, filed);
            return getResult;
        }

        /// <summary>
        /// 检查key是否存在
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static bool ContainsKey(string key)
        {
            var getResult = RedisProxy.ContainsKey(NodeName.Default, NodeName.Default, key);
            return getResult;
        }

        /// <summary>
        /// hash值增加
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param> 
        public static void HashIncrement(string key, string filed, long value)
        {
            // The increment methods return nothing, so a caller who needs the new value must read
            // it back with GetHash or Get.
            RedisProxy.HashIncrement(NodeName.Default, NodeName.Default, key, filed, value);
        }

        /// <summary>
        ///hash值减少
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param> 
        public static void HashDecrement(string key, string filed, long value)
        {
            RedisProxy.HashDecrement(NodeName.Default, NodeName.Default, key, filed, value);
        }

        /// <summary>
        /// 字符串值增加
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param> 
        public static void StringIncrement(string key, long value)
        {
            // No expiry is passed here, unlike CFGCacheRedis.Increment, which gives counters a
            // five-minute default.
            RedisProxy.StringIncrement(NodeName.Default, NodeName.Default, key, value);
        }

        /// <summary>
        /// 字符串值减少
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param> 
        public static void StringDecrement(string key, long value)
        {
            RedisProxy.StringDecrement(NodeName.Default, NodeName.Default, key, value);
        }
    }
}
