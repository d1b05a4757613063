using System.Collections.Generic;
using System.Data;
using System.Linq;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using Allevik.FrameWorkCore.SqlClientEx;
using Allevik.FrameWorkCore.SqlClientEx.AccountManager;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    /// <summary>
    /// Read/write split over the primary (127.0.0.1, 3 rows) and the replica (127.0.0.2, 5 rows), DataSets, accounts.
    /// </summary>
    [Collection("t4data")]
    public class ServerTests
    {
        [Fact]
        public void SlaveScopeReadsReplicaWritesPrimary()
        {
            T4.Reset(T4.Primary, 3);
            T4.Reset(T4.Replica, 5);
            using (var factory = new DbContextFactory<T4Db>())
            {
                var repo = new CrudRepository<T4_ITEM>(factory);
                using (new SlaveDbScope())
                {
                    Assert.Equal(new[] { 5, 5, 5 }, new[] { repo.GetAll().Count, repo.GetAll().Count, repo.GetQueryableByQuery(x => true).Count() });
                    Assert.Equal("127.0.0.2", factory.GetDBContext().Database.GetDbConnection().DataSource);
                    // a failing second statement after a replica read rolls back the first, on the primary
                    Assert.ThrowsAny<System.Exception>(() => repo.ExecuteSqlCommand(new[] { "UPDATE T4_ITEM SET NAME = 'X' WHERE ID = 1", "INSERT INTO T4_ITEM VALUES (1, 'C1', 'N', 0)" }));
                    Assert.Equal(new[] { "N1" }, T4.Rows(T4.Primary, "SELECT NAME FROM T4_ITEM WHERE ID = 1"));
                    repo.Insert(new T4_ITEM { ID = 7, CODE = "C7", NAME = "N7" });
                    new UnitOfWork<T4Db>(factory).Commit();
                }
                Assert.Equal(4, repo.GetQueryableByQuery(x => true).Count());
            }
            Assert.Equal(new[] { "4" }, T4.Rows(T4.Primary, "SELECT COUNT(*) FROM T4_ITEM"));
            Assert.Equal(new[] { "5" }, T4.Rows(T4.Replica, "SELECT COUNT(*) FROM T4_ITEM"));
        }

        /// <summary>
        /// A read inside a transaction stays on the primary even in a slave scope.
        /// </summary>
        [Fact]
        public void SlaveScopeLeavesTransactionOnPrimary()
        {
            T4.Reset(T4.Primary, 3);
            T4.Reset(T4.Replica, 5);
            using (new SlaveDbScope())
            using (var db = new T4Db())
            using (db.Database.BeginTransaction())
            {
                Assert.Equal(3, db.Items.Count());
            }
        }

        [Fact]
        public void ScriptAndProcedureToDataSet()
        {
            T4.Reset(T4.Primary, 3);
            T4.Exec(T4.Primary, "CREATE OR REPLACE PROCEDURE T4_PROC(IN p_qty int) SELECT CODE FROM T4_ITEM WHERE QTY = p_qty ORDER BY ID");
            var ds = CommonSQLHelper.GetDataSetBySQL(T4.Primary, "MySql.Data.MySqlClient", "SELECT CODE FROM T4_ITEM ORDER BY ID; SELECT 1, 2;");
            Assert.Equal(new[] { "Table1", "Table2" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new object[] { "C1", "C2", "C3" }, ds.Tables["Table1"].Rows.Cast<DataRow>().Select(r => r[0]));
            var proc = CommonSQLHelper.GetDataSetByProduce("127.0.0.1", "allevik", "allevik", "allevik", "MYSQL", "T4_PROC",
                new List<ProcessParameter> { new ProcessParameter { PName = "p_qty", PValue = "1" } });
            Assert.Equal("C1", proc.Tables["Table1"].Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void MySqlAccountCreateGrantDelete()
        {
            var manager = new AccountManagerFactory().GetAccountManager("127.0.0.1", "allevik", "allevik", DataBaseType.MySQL);
            manager.DeleteDbAccount("t4_acc");
            manager.CreateDbAccount("t4_acc", "t4_pwd");
            Assert.True(manager.IsExsitDbAccount("t4_acc"));
            manager.GivenRole("t4_acc", new List<string> { "allevik" }, false);
            Assert.Single(T4.Rows("Server=127.0.0.1;Port=3306;Database=allevik;Uid=t4_acc;Pwd=t4_pwd", "SELECT COUNT(*) FROM T4_ITEM"));
            manager.DeleteDbAccount("t4_acc");
            Assert.False(manager.IsExsitDbAccount("t4_acc"));
        }
    }
}
