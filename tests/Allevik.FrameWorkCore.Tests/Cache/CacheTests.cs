using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Redis;
using StackExchange.Redis;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    /// <summary>
    /// The cache facade, the login store, Redis helpers and the SQL-dependency cache.
    /// </summary>
    public class CacheTests
    {
        private static readonly Lazy<IDatabase> redis = new Lazy<IDatabase>(() => ConnectionMultiplexer.Connect("127.0.0.1:6379").GetDatabase());

        public class Item
        {
            public string Name { get; set; }
            public int Qty { get; set; }
        }

        [Theory]
        [InlineData(null)]
        [InlineData(CacheTestTool.Redis)]
        public void FacadeStoresReadsRemovesAndExpiresOnBothBackEnds(string backEnd)
        {
            var cache = backEnd == null ? CacheManager.GetCache() : CacheManager.GetCache(backEnd);
            Assert.IsType(backEnd == null ? typeof(LocalCacheEx) : typeof(CFGCacheRedis), cache);
            var k = CacheTestTool.NewKey("facade");
            Assert.True(cache.Set(k, new Item { Name = "n", Qty = 3 }));
            Assert.Equal(3, CacheManager.GetCache(cache.GetType().AssemblyQualifiedName).Get<Item>(k, true).Qty);
            Assert.True(cache.ContainsKey(k));
            Assert.Contains(k, cache.GetAllKeys());
            Assert.True(cache.Add(k + "s", "short", DateTime.Now.AddSeconds(2)));
            Assert.Equal("short", cache.Get<string>(k + "s", true));
            if (backEnd != null)
            {
                // region "default" prefixes the key; Set without expiry keeps it CacheManager.DefaultTimeSpan
                var ttl = redis.Value.KeyTimeToLive("default:" + k).Value;
                Assert.InRange(ttl, CacheManager.DefaultTimeSpan - TimeSpan.FromMinutes(1), CacheManager.DefaultTimeSpan);
                Assert.Equal("short", (string)redis.Value.StringGet("default:" + k + "s"));
            }
            Assert.True(CacheTestTool.WaitFor(() => !cache.ContainsKey(k + "s"), 6));
            Assert.Null(cache.Get<string>(k + "s", true));
            Assert.True(cache.Remove(k));
            Assert.False(cache.ContainsKey(k));
            Assert.Null(cache.Get<Item>(k, true));
        }

        [Fact]
        public void LoginStoreOnRedisKeepsUserBySsidAndForcesOthersOut()
        {
            var session = CacheManager.GetCache(CacheTestTool.Redis).Session;
            var user = new DTO_LOGIN_USER_INFO { TTID = "cache", UserID = Guid.NewGuid().ToString("N").Substring(0, 10), UserName = "ann", UserInfoId = 7, LoginSingleOne = true };
            string ssid1 = Guid.NewGuid().ToString("N"), ssid2 = Guid.NewGuid().ToString("N");
            using (CacheTestTool.Request(ssid1))
            {
                Assert.Equal(ssid1, session.SessionID);
                session.ForcedQuitOthers(user, "LU");
                Assert.True(session.SetSession("LU", user));
            }
            var ukey = "login_user_model_cache_" + user.UserID + "_7";
            Assert.Equal(ukey, (string)redis.Value.StringGet("default:" + ssid1 + "LU"));
            using (CacheTestTool.Request(ssid1))
            {
                Assert.Equal("ann", CacheManager.GetCache(CacheTestTool.Redis).Session.GetSession<DTO_LOGIN_USER_INFO>("LU").UserName);
            }
            using (CacheTestTool.Request(ssid2))
            {
                session.ForcedQuitOthers(user, "LU");
                session.SetSession("LU", user);
            }
            using (CacheTestTool.Request(ssid1))
            {
                Assert.Null(CacheManager.GetCache(CacheTestTool.Redis).Session.GetSession<DTO_LOGIN_USER_INFO>("LU"));
                Assert.NotNull(CacheManager.GetCache(CacheTestTool.Redis).Get<string>(ssid1 + "LU_forced"));
            }
            using (CacheTestTool.Request(ssid2))
            {
                Assert.Equal("ann", CacheManager.GetCache(CacheTestTool.Redis).Session.GetSession<DTO_LOGIN_USER_INFO>("LU").UserName);
            }
        }

        [Fact]
        public void RedisHelpersHashesAndCounters()
        {
            var k = CacheTestTool.NewKey("redis");
            Assert.True(DefaultRedis.Set(k, "v"));
            Assert.Equal("v", DefaultRedis.Get(k));
            DefaultRedis.SetHash(k + "h", new Dictionary<string, Item> { { "a", new Item { Qty = 1 } }, { "b", new Item { Qty = 2 } } });
            DefaultRedis.SetHash(k + "h", new KeyValuePair<string, Item>("c", new Item { Qty = 3 }));
            Assert.Equal(2, DefaultRedis.GetHash<Item>(k + "h", "b").Qty);
            Assert.True(DefaultRedis.RemoveHashKey(k + "h", "a"));
            Assert.Equal(new[] { "b", "c" }, DefaultRedis.GetHashAll<Item>(k + "h").Keys.OrderBy(x => x));
            DefaultRedis.HashIncrement(k + "n", "f", 5);
            DefaultRedis.HashDecrement(k + "n", "f", 2);
            Assert.Equal(3, DefaultRedis.GetHash<long>(k + "n", "f"));
            DefaultRedis.StringIncrement(k + "s", 4);
            DefaultRedis.StringDecrement(k + "s", 1);
            Assert.Equal(3, DefaultRedis.Get<long>(k + "s"));
            Assert.True(DefaultRedis.RemoveKey(k + "s"));
            Assert.False(DefaultRedis.ContainsKey(k + "s"));

            var cache = CacheManager.GetCache(CacheTestTool.Redis);
            Assert.Equal(1, cache.Increment(k + "c"));
            Assert.Equal(2, cache.Increment(k + "c"));
            Assert.Equal(1, cache.Decrement(k + "c"));
            Assert.True(cache.ContainsAtomicKey(k + "c"));
            Assert.Equal(1, cache.GetAtomicKey(k + "c"));
            Assert.InRange(redis.Value.KeyTimeToLive("Lock:" + k + "c").Value, TimeSpan.FromMinutes(4), TimeSpan.FromMinutes(5));
        }

        public class DepRow
        {
            public int ID { get; set; }
            public string NAME { get; set; }
        }

        [Fact]
        public void SqlDependencyCacheShowsAChangeOfTheWatchedTableOnTheNextRead()
        {
            var cache = (LocalCacheEx)CacheManager.GetCache();
            var id = new Random().Next(1000000);
            CacheTestTool.Db("insert into CACHE_DEP (ID, NAME) values (@id, 'old')", new { id });
            Assert.Equal("old", cache.GetDepencyData<DepRow>("CACHE_DEP", "main").Single(r => r.ID == id).NAME);
            CacheTestTool.Db("update CACHE_DEP set NAME = 'new' where ID = @id", new { id });
            Assert.True(CacheTestTool.WaitFor(() => cache.GetDepencyData<DepRow>("CACHE_DEP", "main").Single(r => r.ID == id).NAME == "new", 10));
            CacheTestTool.Db("delete from CACHE_DEP where ID = @id", new { id });
        }
    }
}
