using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.Linq;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.Utility;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Cache
{
    /// <summary>
    /// The test's own database, as a host writes one: its connection is "main" of App.config.
    /// </summary>
    public class CacheItemDb : AllevikDbContext
    {
        protected override DeploymentType DeploymentType => DeploymentType.Global;
        protected override DbConnection Connection => new ConnectionManager().CreateConection("main");
        public virtual DbSet<CacheItem> Items { get; set; }
    }

    [Table("CACHE_ITEM")]
    public class CacheItem
    {
        [Key]
        public int ID { get; set; }
        public string GRP { get; set; }
        public string NAME { get; set; }
    }

    /// <summary>
    /// A host's table cache over CACHE_ITEM, keyed by ID and grouped by GRP.
    /// </summary>
    public class CacheItemCache : CacheTool
    {
        public static readonly CacheToolModelParam<CacheItem, CacheItem, CacheItemDb> Param = new CacheToolModelParam<CacheItem, CacheItem, CacheItemDb>
            { TTPrefix = "cache", PKColumn = new List<string> { "ID" }, GroupFun = e => e.GRP };
        public static List<CacheItem> All() => GetAllDatasFromCache(Param);
        public static CacheItem One(int id) => GetDataFromCache(Param, id.ToString());
        public static List<CacheItem> Group(string grp) => GetGroupDatasFromCache(Param, grp);
        public static void Refresh(params string[] ids) => InitCacheData(Param, ids.Select(id => new[] { id }).ToList());
    }

    /// <summary>
    /// The table cache tool and background batches.
    /// </summary>
    public class TableCacheTests
    {
        [Fact]
        public void TableCacheHoldsWholeTableByKeyAndGroupAndReadsMissesFromTheDatabase()
        {
            CacheTestTool.Db("create table if not exists CACHE_ITEM (ID int primary key, GRP varchar(10), NAME varchar(50))");
            CacheTestTool.Db("delete from CACHE_ITEM");
            CacheTestTool.Db("insert into CACHE_ITEM values (1,'A','one'),(2,'B','two'),(3,'A','three')");
            Assert.Equal(new[] { 1, 2, 3 }, CacheItemCache.All().Select(x => x.ID).OrderBy(x => x));
            var prefix = CacheItemCache.Param.BuildCachePrefix();
            Assert.Equal("two", CacheManager.GetCache().Get<CacheItem>(prefix + "2").NAME);
            Assert.Equal(new[] { 1, 3 }, CacheItemCache.Group("A").Select(x => x.ID));
            CacheTestTool.Db("insert into CACHE_ITEM values (4,'B','four')");
            Assert.Equal(3, CacheItemCache.All().Count);
            Assert.Equal("four", CacheItemCache.One(4).NAME);
            Assert.Equal("four", CacheManager.GetCache().Get<CacheItem>(prefix + "4").NAME);

            // A refresh of some keys stores each row under its own key and drops the entry of a deleted row.
            CacheTestTool.Db("update CACHE_ITEM set NAME = concat(NAME, '!') where ID in (1,2)");
            CacheTestTool.Db("delete from CACHE_ITEM where ID = 3");
            CacheItemCache.Refresh("1", "2", "3");
            Assert.Equal("one!", CacheManager.GetCache().Get<CacheItem>(prefix + "1").NAME);
            Assert.Equal("two!", CacheManager.GetCache().Get<CacheItem>(prefix + "2").NAME);
            Assert.Null(CacheManager.GetCache().Get<CacheItem>(prefix + "3"));
            // A group with no rows gives an empty list from its first read on.
            Assert.Empty(CacheItemCache.Group("Z"));
        }

        [Fact]
        public void BackgroundBatchReportsProgressAndTheErrorWorkbook()
        {
            var id = TaskEx<int>.Run(new[] { 1, 2, 3, 4, 5 }, i =>
            {
                if (i == 3) throw new Exception("bad " + i);
                return new Result { IsSuccess = true, ObjCxt = i };
            }, 2);
            Assert.True(CacheTestTool.WaitFor(() => TaskEx<int>.GetCurrent(id).Current == 5));
            var current = TaskEx<int>.GetCurrent(id);
            Assert.Equal(5, current.Tot);
            Assert.Equal(4, current.Success);
            Assert.EndsWith("_Error.xls", TaskEx<int>.GetAllResult(id));
            Assert.Equal(-1, TaskEx<int>.GetCurrent("task-none").Current);

            // Failures that carry no exception, no input or a list of values still give the workbook.
            id = TaskEx<int>.Run(new[] { 1, 2, 3 }, i => new Result { IsSuccess = i == 1, DataType = typeof(int), ObjCxt = i == 2 ? null : new List<int> { i, i * 10 } }, 2);
            Assert.True(CacheTestTool.WaitFor(() => TaskEx<int>.GetAllResult(id) != null));
            Assert.EndsWith("_Error.xls", TaskEx<int>.GetAllResult(id));
        }
    }
}
