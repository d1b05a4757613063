/*
 * Tests the repositories and unit of work against DATA_ITEM on the primary. They share the "data"
 * collection with ServerTests, so xUnit runs them one at a time, never in parallel over the same
 * table. Each test first resets the table to known rows, then works through a DbContextFactory
 * shared by the repositories and UnitOfWork, and finally checks the stored rows with plain SQL.
 * Tests that set a logged-in user clear it in a finally block, so later tests do not inherit it.
 */
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.Audit;
using Allevik.FrameWorkCore.Audit.Model;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.ExceptionEx;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    /// <summary>
    /// Connections per context, the repositories and the unit of work on MariaDB (127.0.0.1).
    /// </summary>
    [Collection("data")]
    public class RepositoryTests
    {
        [Fact]
        public void ContextConnectsByDeployment()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            // With no connection given, the context finds its connection from its Global
            // deployment type.
            using (var db = new ItemDb())
            {
                Assert.Equal(3, db.Items.Count());
            }
            // This context instead gets an explicit connection, created by ConnectionManager under
            // the name "main".
            using (var db = new ItemDb(new ConnectionManager().CreateConection("main")))
            {
                Assert.Equal(3, db.Items.Count());
            }
            // ItemPoolDb takes its connection from the logged-in user's ListApps entry, so a user
            // pointing at the primary must be set before the context is created.
            DataTestTool.Login(new DTO_LOGIN_USER_INFO
            {
                TTID = "pool",
                UserID = "pool",
                ListApps = new List<DTO_EX_SYS_INFO> { new DTO_EX_SYS_INFO { SysID = "DEMO", DBIP = "127.0.0.1", DBName = "allevik", DBUser = "allevik", DBPwd = "allevik", DBType = "MYSQL" } }
            });
            try
            {
                using (var db = new ItemPoolDb())
                {
                    Assert.Equal(3, db.Items.Count());
                }
            }
            finally
            {
                // The user is cleared even when the assertion fails, so no pool login carries over
                // to later tests.
                DataTestTool.Login(null);
            }
        }

        [Fact]
        public void RepositoryCrudAndSql()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            // The repositories and UnitOfWork below share this factory, so changes tracked by the
            // repository are only written when Commit runs.
            using (var factory = new DbContextFactory<ItemDb>())
            {
                var repo = new CrudRepository<DATA_ITEM>(factory);
                repo.Insert(new DATA_ITEM { ID = 4, CODE = "C4", NAME = "N4", QTY = 4 });
                // GetByID returns a tracked entity, so changing NAME is enough for Commit to write
                // it.
                repo.GetByID(2).NAME = "changed";
                repo.Delete(3);
                // The insert of 4, the rename of 2 and the delete of 3 are written in this one
                // commit.
                new UnitOfWork<ItemDb>(factory).Commit();

                // C3 was deleted, so only three codes come back. The codes are sorted because the
                // query does not fix an order.
                Assert.Equal(new[] { "C1", "C2", "C4" }, repo.GetByIDs(x => x.CODE, new List<string> { "C1", "C2", "C3", "C4" }, true).Select(x => x.CODE).OrderBy(x => x));
                Assert.Equal(2, repo.GetByQuery(x => x.NAME == "changed", true, true).Single().ID);
                // The SQL parameter @qty is bound from the anonymous object's property of the same
                // name.
                Assert.Equal(4, repo.SqlQuery("SELECT * FROM DATA_ITEM WHERE QTY = @qty", new { qty = 4 }).Single().ID);
                // The {0} placeholder takes the argument 2. Rows 1 and 2 match, so the call
                // reports 2 affected rows, and their QTY goes from 1 and 2 to 11 and 12.
                Assert.Equal(2, repo.ExecuteSqlCommand("UPDATE DATA_ITEM SET QTY = QTY + 10 WHERE ID <= {0}", 2));
                Assert.Equal(3, new CrudRepositoryBase(factory).GetAll<DATA_ITEM>().Count);
            }
            // Row 4 keeps QTY 4 because the raw update only hit IDs up to 2.
            Assert.Equal(new[] { "1|C1|N1|11", "2|C2|changed|12", "4|C4|N4|4" }, DataTestTool.Rows(DataTestTool.Primary, "SELECT * FROM DATA_ITEM ORDER BY ID"));

            // Rows read without tracking are written back by Update on either repository.
            using (var factory = new DbContextFactory<ItemDb>())
            {
                var repo = new CrudRepository<DATA_ITEM>(factory);
                // The rows read here are written back by Update below, even though no property
                // change was tracked on them.
                var first = repo.GetByQuery(x => x.ID == 1, true, true).Single();
                first.NAME = "detached";
                repo.Update(first);
                var last = repo.GetByQuery(x => x.ID == 4, true, true).Single();
                last.NAME = "detached";
                // The base repository's Update is checked the same way on row 4.
                new CrudRepositoryBase(factory).Update(last);
                new UnitOfWork<ItemDb>(factory).Commit();
            }
            // Only rows 1 and 4 were updated, so exactly two rows carry the new name.
            Assert.Equal(new[] { "1|C1|detached|11", "4|C4|detached|4" }, DataTestTool.Rows(DataTestTool.Primary, "SELECT * FROM DATA_ITEM WHERE NAME = 'detached' ORDER BY ID"));
        }

        /// <summary>
        /// A JSON-bound StdIn condition (IN 1,2), a dynamic sqlwhere, a sort on two fields, then page 2 of 2 rows
        /// (or SkipCount, which takes priority): 11,8,5,10,7,4 → 5,10 (skip 1: 8,5).
        /// </summary>
        [Theory]
        [InlineData(false, 0, "5,10")]
        [InlineData(true, 0, "5,10")]
        [InlineData(false, 1, "8,5")]
        public void GetByPageFiltersSortsAndCounts(bool baseRepository, int skipCount, string expected)
        {
            DataTestTool.Reset(DataTestTool.Primary, 12);
            // The whole search is bound from JSON, the way a client would send it. SkipCount is
            // spliced into the text for each case.
            var search = JsonConvert.DeserializeObject<SearchParameters>("{\"PageInfo\":{\"CurrentPage\":2,\"PageSize\":2,\"SkipCount\":" + skipCount
                + ",\"SortField\":\"QTY,ID\",\"SortDirection\":\"desc\",\"IsGetTotalCount\":true},\"QueryModel\":{\"Items\":[{\"Field\":\"QTY\",\"Method\":1,\"Value\":[1,2]}]}}");
            using (var factory = new DbContextFactory<ItemDb>())
            {
                // Both the base repository and the generic one must give the same page for the
                // same search and SQL where clause.
                var page = baseRepository ? new CrudRepositoryBase(factory).GetByPage<DATA_ITEM>(search, "ID > 2") : new CrudRepository<DATA_ITEM>(factory).GetByPage(search, "ID > 2");
                Assert.Equal(expected, string.Join(",", page.Select(x => x.ID)));
            }
            // With IsGetTotalCount set, the total is written back into the search object. QTY in
            // (1,2) together with ID > 2 leaves IDs 4, 5, 7, 8, 10 and 11, which is 6 rows.
            Assert.Equal(6, search.PageInfo.TotalCount);
        }

        /// <summary>
        /// PageSize &lt;= 1 on a [ViewOraModel] type counts on the model's table and returns no rows.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void GetByPageQuickCount(bool baseRepository)
        {
            DataTestTool.Reset(DataTestTool.Primary, 12);
            var search = new SearchParameters { PageInfo = new PageInfo { PageSize = 1 } };
            // Equal 0 on QTY, combined with "ID>3" below, matches IDs 6, 9 and 12.
            search.QueryModel.Items.Add(new EFEx.DynamicSearch.Model.ConditionItem("QTY", EFEx.DynamicSearch.Model.QueryMethod.Equal, 0));
            using (var factory = new DbContextFactory<ItemDb>())
            {
                var page = baseRepository ? new CrudRepositoryBase(factory).GetByPage<DATA_ITEM_VIEW>(search, "ID>3") : new CrudRepository<DATA_ITEM_VIEW>(factory).GetByPage(search, "ID>3");
                // With PageSize 1, no rows are read at all; only the count is taken.
                Assert.Empty(page);
            }
            // The quick count of 3 is IDs 6, 9 and 12 from the DATA_ITEM table, whose QTY is 0 and
            // ID above 3.
            Assert.Equal(3, search.PageInfo.TotalCount);
        }

        [Fact]
        public void ExecuteSqlCommandPastCapRollsBack()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            using (var factory = new DbContextFactory<ItemDb>())
            {
                // The first statement changes 1 row, but the second changes all 3 rows. That is
                // past the cap of 2, so the batch throws.
                var ex = Assert.Throws<BusinessException>(() => new CrudRepositoryBase(factory).ExecuteSqlCommandControlAffectRows(
                    new[] { "UPDATE DATA_ITEM SET NAME = 'x' WHERE ID = 1", "UPDATE DATA_ITEM SET QTY = QTY + 1" }, 2));
                // The message states the cap of 2.
                Assert.Equal("禁止使用更新影响行数大于2的SQL", ex.Message);
            }
            // Row 1 still has N1, so the first statement was rolled back together with the failing
            // one.
            Assert.Equal(new[] { "N1|1" }, DataTestTool.Rows(DataTestTool.Primary, "SELECT NAME, QTY FROM DATA_ITEM WHERE ID = 1"));
        }

        /// <summary>
        /// One transaction: the second insert breaks the unique key, the message names the value, the first insert is gone.
        /// </summary>
        [Fact]
        public void CommitMapsDuplicateKeyAndRollsBack()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            using (var factory = new DbContextFactory<ItemDb>())
            {
                var repo = new CrudRepository<DATA_ITEM>(factory);
                repo.Insert(new DATA_ITEM { ID = 8, CODE = "C8", NAME = "N8" });
                // CODE C2 already belongs to row 2, so this insert breaks the unique key when
                // committed.
                repo.Insert(new DATA_ITEM { ID = 9, CODE = "C2", NAME = "N9" });
                var ex = Assert.Throws<BusinessException>(() => new UnitOfWork<ItemDb>(factory).Commit());
                Assert.Equal("C2数据重复", ex.Message);
            }
            // The count is still 3, so the valid C8 insert was rolled back with the failing one.
            Assert.Equal(new[] { "3" }, DataTestTool.Rows(DataTestTool.Primary, "SELECT COUNT(*) FROM DATA_ITEM"));
        }

        /// <summary>
        /// Rules seeded under the key Audit.Tool reads (TTID.db.ip.AuditConfigResult): the commit writes a header and a line
        /// per audited change, ExecuteSqlCommand an IsSql row; a batch that fails on the cap takes its audit row back with it.
        /// </summary>
        [Fact]
        public void CommitAndSqlWriteAudit()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            // Audit lines are deleted before their headers, because the lines are found by joining
            // to the header rows.
            DataTestTool.Exec(DataTestTool.Primary, "DELETE l FROM AuditDataLine l JOIN AuditData d ON d.AuditId = l.AuditId WHERE d.Ttid = 'audited'; DELETE FROM AuditData WHERE Ttid = 'audited'");
            // NAME is the audited field and ID gives the primary key shown in each audit header.
            var rules = new List<AuditConfigResult>
            {
                new AuditConfigResult { SysId = "demo", DbName = "allevik", TableName = "data_item", FieldName = "name", IsAudit = 1 },
                new AuditConfigResult { SysId = "demo", DbName = "allevik", TableName = "data_item", FieldName = "id", IsPrimaryKey = 1 }
            };
            CacheManager.GetCache().Set("audited.allevik.127.0.0.1.AuditConfigResult", new CacheClass<List<AuditConfigResult>>(rules));
            DataTestTool.Login(new DTO_LOGIN_USER_INFO { TTID = "audited", UserID = "clerk" });
            try
            {
                using (var factory = new DbContextFactory<ItemDb>())
                {
                    var repo = new CrudRepository<DATA_ITEM>(factory);
                    repo.GetByID(1).NAME = "M1";
                    repo.Delete(2);
                    // The rename of row 1 and the delete of row 2 give two audit headers, each
                    // with a NAME line.
                    new UnitOfWork<ItemDb>(factory).Commit();
                    // A raw SQL update is audited as an IsSql header without lines.
                    repo.ExecuteSqlCommand("UPDATE DATA_ITEM SET NAME = 'S3' WHERE ID = 3");
                    // With a cap of 1, the second statement (3 rows) fails. Its audit row is
                    // rolled back along with the update, so no second IsSql row appears.
                    Assert.Throws<BusinessException>(() => repo.ExecuteSqlCommandControlAffectRows(new[] { "UPDATE DATA_ITEM SET NAME = 'X' WHERE ID = 3", "UPDATE DATA_ITEM SET QTY = 5" }, 1));
                }
            }
            finally
            {
                DataTestTool.Login(null);
            }
            // Rows are ordered by IsSql, then StateName, so EntityDeleted comes before
            // EntityModified. The deleted row has old value N2 and an empty new value. For the SQL
            // row, the LEFT JOIN gives nulls, which read back as empty strings.
            Assert.Equal(new[] { "DATA_ITEM|EntityDeleted|2|0|NAME|N2|", "DATA_ITEM|EntityModified|1|0|NAME|N1|M1", "DATA_ITEM||3|1|||" },
                DataTestTool.Rows(DataTestTool.Primary, "SELECT d.TableName, d.StateName, d.PrimaryKey, d.IsSql, l.PropertyName, l.OldValueFormatted, l.NewValueFormatted"
                    + " FROM AuditData d LEFT JOIN AuditDataLine l ON l.AuditId = d.AuditId WHERE d.Ttid = 'audited' ORDER BY d.IsSql, d.StateName"));
        }
    }
}
