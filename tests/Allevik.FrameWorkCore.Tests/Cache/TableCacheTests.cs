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
    public class T3Db : AllevikDbContext
    {
        protected override DeploymentType DeploymentType => DeploymentType.Global;
        protected override DbConnection Connection => new ConnectionManager().CreateConection("main");
        public virtual DbSet<T3Item> Items { get; set; }
    }

    [Table("T3_ITEM")]
    public class T3Item
    {
        [Key]
        public int ID { get; set; }
        public string GRP { get; set; }
        public string NAME { get; set; }
    }

    /// <summary>
    /// A host's table cache over T3_ITEM, keyed by ID and grouped by GRP.
    /// </summary>
    public class T3ItemCache : CacheTool
    {
        public static readonly CacheToolModelParam<T3Item, T3Item, T3Db> Param = new CacheToolModelParam<T3Item, T3Item, T3Db>
            { TTPrefix = "t3", PKColumn = new List<string> { "ID" }, GroupFun = e => e.GRP };
        public static List<T3Item> All() => GetAllDatasFromCache(Param);
        public static T3Item One(int id) => GetDataFromCache(Param, id.ToString());
        public static List<T3Item> Group(string grp) => GetGroupDatasFromCache(Param, grp);
    }

    /// <summary>
    /// Issue #3 jobs 7 and 8: the table cache tool and background batches.
    /// </summary>
    public class TableCacheTests
    {
        [Fact]
        public void TableCacheHoldsWholeTableByKeyAndGroupAndReadsMissesFromTheDatabase()
        {
            T3.Db("create table if not exists T3_ITEM (ID int primary key, GRP varchar(10), NAME varchar(50))");
            T3.Db("delete from T3_ITEM");
            T3.Db("insert into T3_ITEM values (1,'A','one'),(2,'B','two'),(3,'A','three')");
            Assert.Equal(new[] { 1, 2, 3 }, T3ItemCache.All().Select(x => x.ID).OrderBy(x => x));
            var prefix = T3ItemCache.Param.BuildCachePrefix();
            Assert.Equal("two", CacheManager.GetCache().Get<T3Item>(prefix + "2").NAME);
            Assert.Equal(new[] { 1, 3 }, T3ItemCache.Group("A").Select(x => x.ID));
            T3.Db("insert into T3_ITEM values (4,'B','four')");
            Assert.Equal(3, T3ItemCache.All().Count);
            Assert.Equal("four", T3ItemCache.One(4).NAME);
            Assert.Equal("four", CacheManager.GetCache().Get<T3Item>(prefix + "4").NAME);
        }

        [Fact]
        public void BackgroundBatchReportsProgressAndTheErrorWorkbook()
        {
            var id = TaskEx<int>.Run(new[] { 1, 2, 3, 4, 5 }, i =>
            {
                if (i == 3) throw new Exception("bad " + i);
                return new Result { IsSuccess = true, ObjCxt = i };
            }, 2);
            Assert.True(T3.WaitFor(() => TaskEx<int>.GetCurrent(id).Current == 5));
            var current = TaskEx<int>.GetCurrent(id);
            Assert.Equal(5, current.Tot);
            Assert.Equal(4, current.Success);
            Assert.EndsWith("_Error.xls", TaskEx<int>.GetAllResult(id));
            Assert.Equal(-1, TaskEx<int>.GetCurrent("t3-none").Current);
        }
    }
}
