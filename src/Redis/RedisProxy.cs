/*
 * Wraps StackExchange.Redis string, hash, counter and lock commands behind node, region and key
 * arguments. GetDatabase builds a fixed array of connections per node from RedisConfig on first
 * use and hands them out round-robin. Every key is sent as region:key, and values pass through
 * ToValue and FromValue, so strings travel raw and other types travel as JSON. Hash setters and
 * Increment/Decrement send the expiry as a separate command after the write.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using StackExchange.Redis;

namespace Allevik.FrameWorkCore.Redis
{
    /// <summary>
    /// Redis操作代理：node选择服务器组（每组Pool个连接），region作为key的前缀（region:key）；
    /// 字符串原样保存，其余类型保存为JSON
    /// </summary>
    public static class RedisProxy
    {
        /// <summary>
        /// One connection array per node name, created on first use and kept for the life of the
        /// process.
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConnectionMultiplexer[]> _pools = new ConcurrentDictionary<string, ConnectionMultiplexer[]>();
        private static int _next;

        private static ConnectionMultiplexer[] CreatePool(string nodeName)
        {
            var node = RedisConfig.GetNode(nodeName);
            // Password, database, admin, timeout and SSL come from the first Server only; the
            // other servers contribute just their endpoints.
            var first = node.Servers[0];
            var options = new ConfigurationOptions()
            {
                Password = first.Pwd,
                DefaultDatabase = first.DbIndex,
                AllowAdmin = first.AllowAdmin,
                ConnectTimeout = first.ConnectTimeout,
                Ssl = first.Ssl
            };
            foreach (var server in node.Servers)
            {
                options.EndPoints.Add(server.Server, server.Port);
            }
            // The size is the largest Pool among the servers, at least 1; e.g. Pool values 2 and 4
            // give four connections, each to all endpoints.
            var pool = new ConnectionMultiplexer[Math.Max(1, node.Servers.Max(s => s.Pool))];
            for (int i = 0; i < pool.Length; i++)
            {
                // Connect runs synchronously, so the first request for a node waits for every
                // connection in the array.
                pool[i] = ConnectionMultiplexer.Connect(options);
            }
            return pool;
        }

        private static IDatabase GetDatabase(string node)
        {
            var pool = _pools.GetOrAdd(node, CreatePool);
            // The uint casts keep the index non-negative after the counter wraps: int.MinValue
            // becomes 2147483648, which mod 3 is 2.
            var index = (int)((uint)Interlocked.Increment(ref _next) % (uint)pool.Length);
            return pool[index].GetDatabase();
        }

        private static string GetKey(string region, string key)
        {
            return region + ":" + key;
        }

        /// <summary>
        /// Strings go in unchanged; anything else, numbers included, is stored as its JSON text, so
        /// 5 becomes "5" and a DateTime is stored with quotes.
        /// </summary>
        private static RedisValue ToValue<T>(T value)
        {
            if (value is string)
            {
                return value as string;
            }
            return JsonConvert.SerializeObject(value);
        }

        private static T FromValue<T>(RedisValue value)
        {
            // A missing key or field reads as null and yields default(T), e.g. 0 for int.
            if (value.IsNull)
            {
                return default(T);
            }
            if (typeof(T) == typeof(string))
            {
                return (T)(object)(string)value;
            }
            return JsonConvert.DeserializeObject<T>(value);
        }

        public static bool Set<T>(string node, string region, string key, T value, TimeSpan expiry)
        {
            // The expiry is written with the value in one command, and When.Always overwrites any
            // existing value.
            return GetDatabase(node).StringSet(GetKey(region, key), ToValue(value), expiry, When.Always);
        }

        public static string Get(string node, string region, string key)
        {
            return GetDatabase(node).StringGet(GetKey(region, key));
        }

        public static T Get<T>(string node, string region, string key)
        {
            return FromValue<T>(GetDatabase(node).StringGet(GetKey(region, key)));
        }

        public static bool RemoveKey(string node, string region, string key)
        {
            return GetDatabase(node).KeyDelete(GetKey(region, key));
        }

        public static bool ContainsKey(string node, string region, string key)
        {
            return GetDatabase(node).KeyExists(GetKey(region, key));
        }

        /// <summary>
        /// 取region下所有key（不含前缀），在各主节点上用SCAN查找
        /// </summary>
        public static string[] GetAllKeys(string node, string region)
        {
            // The database index and endpoints come from one pooled connection; the connections in
            // a pool share options, so any one of them sees the same servers.
            var db = GetDatabase(node);
            var keys = new List<string>();
            foreach (var endPoint in db.Multiplexer.GetEndPoints())
            {
                var server = db.Multiplexer.GetServer(endPoint);
                // Replicas and disconnected endpoints are skipped; keys found on more than one
                // primary are collapsed by Distinct.
                if (server.IsConnected && !server.IsReplica)
                {
                    // Substring drops the "region:" prefix: region user and key user:42 give 42.
                    keys.AddRange(server.Keys(db.Database, GetKey(region, "*")).Select(k => ((string)k).Substring(region.Length + 1)));
                }
            }
            return keys.Distinct().ToArray();
        }

        public static bool SetHash<T>(string node, string region, string key, KeyValuePair<string, T> value, TimeSpan expiry)
        {
            var db = GetDatabase(node);
            // HashSet returns true only when the field is new; the expiry that follows applies to
            // the whole hash and restarts on each write.
            var getResult = db.HashSet(GetKey(region, key), value.Key, ToValue(value.Value));
            db.KeyExpire(GetKey(region, key), expiry);
            return getResult;
        }

        public static void SetHash<T>(string node, string region, string key, IDictionary<string, T> values, TimeSpan expiry)
        {
            var db = GetDatabase(node);
            db.HashSet(GetKey(region, key), values.Select(v => new HashEntry(v.Key, ToValue(v.Value))).ToArray());
            db.KeyExpire(GetKey(region, key), expiry);
        }

        public static T GetHash<T>(string node, string region, string key, string field)
        {
            return FromValue<T>(GetDatabase(node).HashGet(GetKey(region, key), field));
        }

        public static Dictionary<string, T> GetHashAll<T>(string node, string region, string key)
        {
            // Every field value goes through FromValue, so all fields must hold data of type T.
            return GetDatabase(node).HashGetAll(GetKey(region, key)).ToDictionary(e => (string)e.Name, e => FromValue<T>(e.Value));
        }

        /// <summary>
        /// 删除hash中的某个field
        /// </summary>
        public static bool RemoveHashKey(string node, string region, string key, string field)
        {
            return GetDatabase(node).HashDelete(GetKey(region, key), field);
        }

        public static long HashIncrement(string node, string region, string key, string field, long value)
        {
            return GetDatabase(node).HashIncrement(GetKey(region, key), field, value);
        }

        public static long HashDecrement(string node, string region, string key, string field, long value)
        {
            return GetDatabase(node).HashDecrement(GetKey(region, key), field, value);
        }

        public static long StringIncrement(string node, string region, string key, long value)
        {
            return GetDatabase(node).StringIncrement(GetKey(region, key), value);
        }

        public static long StringDecrement(string node, string region, string key, long value)
        {
            return GetDatabase(node).StringDecrement(GetKey(region, key), value);
        }

        public static bool LockTake(string node, string region, string key, string value, TimeSpan expiry)
        {
            // Uses the library's lock: the key is set only if absent, with value as the owner and
            // expiry as its lifetime; LockRelease deletes it only while the stored value still
            // equals value.
            return GetDatabase(node).LockTake(GetKey(region, key), value, expiry);
        }

        public static string LockQuery(string node, string region, string key)
        {
            return GetDatabase(node).LockQuery(GetKey(region, key));
        }

        public static bool LockRelease(string node, string region, string key, string value)
        {
            return GetDatabase(node).LockRelease(GetKey(region, key), value);
        }

        /// <summary>
        /// INCR并设置过期时间
        /// </summary>
        public static long Increment(string node, string region, string key, TimeSpan expiry)
        {
            var db = GetDatabase(node);
            // A missing key counts from 0, so the first call returns 1; each call pushes the
            // expiry forward again.
            var getResult = db.StringIncrement(GetKey(region, key));
            db.KeyExpire(GetKey(region, key), expiry);
            return getResult;
        }

        /// <summary>
        /// DECR并设置过期时间
        /// </summary>
        public static long Decrement(string node, string region, string key, TimeSpan expiry)
        {
            var db = GetDatabase(node);
            // Same as Increment with a step of -1; a missing key gives -1.
            var getResult = db.StringDecrement(GetKey(region, key));
            db.KeyExpire(GetKey(region, key), expiry);
            return getResult;
        }
    }
}
