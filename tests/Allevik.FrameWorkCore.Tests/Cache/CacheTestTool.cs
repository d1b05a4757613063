using System;
using System.Data.Common;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.EFEx;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    /// <summary>
    /// Tests that switch the process-wide default cache run alone, after the parallel ones.
    /// </summary>
    [CollectionDefinition("Redis default cache", DisableParallelization = true)]
    public class RedisDefaultCacheCollection { }

    /// <summary>
    /// Shared helpers of the cache tests (keys prefixed "cache:", tables "CACHE_").
    /// </summary>
    public static class CacheTestTool
    {
        public const string Redis = "Allevik.FrameWorkCore.Cache.CFGCacheRedis, Allevik.FrameWorkCore";

        /// <summary>
        /// The table watched through &lt;MemcacheConfig&gt; must exist before the first LocalCacheEx of the process
        /// prepares its trigger, so it is made when the test assembly loads (a database that is down then fails only the SQL-dependency cache test).
        /// </summary>
        [ModuleInitializer]
        internal static void CreateWatchedTable()
        {
            try { Db("create table if not exists CACHE_DEP (ID int primary key, NAME varchar(50))"); }
            catch (Exception) { }
        }

        public static int Db(string sql, object args = null)
        {
            using (DbConnection c = new ConnectionManager().CreateConection("main"))
            {
                return c.Execute(sql, args);
            }
        }

        public static T DbScalar<T>(string sql, object args = null)
        {
            using (DbConnection c = new ConnectionManager().CreateConection("main"))
            {
                return c.ExecuteScalar<T>(sql, args);
            }
        }

        public static string NewKey(string what) => "cache:" + what + ":" + Guid.NewGuid().ToString("N");

        /// <summary>
        /// Polls until the condition holds, at most the given seconds.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 15)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > until) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// A request context as the host gives one: ServiceLocator.HttpContext sees it on this flow.
        /// </summary>
        public static IDisposable Request(string ssid)
        {
            var accessor = ExampleHost.App.Services.GetRequiredService<IHttpContextAccessor>();
            var ctx = new DefaultHttpContext();
            ctx.Request.Host = new HostString("127.0.0.1");
            if (ssid != null) ctx.Request.Headers.Cookie = "SSID=" + ssid;
            accessor.HttpContext = ctx;
            return new Undo(() => accessor.HttpContext = null);
        }

        /// <summary>
        /// The process runs as a host whose &lt;CacheConfiguration&gt; names CFGCacheRedis (CacheManager keeps the name it read).
        /// </summary>
        public static IDisposable RedisAsDefault()
        {
            var field = typeof(CacheManager).GetField("_defaultCache", BindingFlags.NonPublic | BindingFlags.Static);
            var old = (string)field.GetValue(null);
            field.SetValue(null, Redis);
            return new Undo(() => field.SetValue(null, old));
        }

        /// <summary>
        /// Walks up from the test bin to a file of the checkout.
        /// </summary>
        public static string RepoFile(string relative)
        {
            for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            {
                var p = Path.Combine(d.FullName, relative);
                if (File.Exists(p)) return p;
            }
            throw new FileNotFoundException(relative);
        }

        private class Undo : IDisposable
        {
            private readonly Action action;
            public Undo(Action action) { this.action = action; }
            public void Dispose() { action(); }
        }
    }
}
