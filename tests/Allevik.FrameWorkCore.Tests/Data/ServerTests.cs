/*
 * Tests read/write routing between the primary and the replica, using different row counts (3 and
 * 5) so each count shows which server answered. A SlaveDbScope sends plain reads to the replica,
 * while writes, commits and reads inside a transaction stay on the primary. The file also fills
 * DataSets from a script and from a stored procedure, and creates, grants and deletes a MySQL
 * account. It shares the "data" collection so it never runs in parallel with the repository tests.
 */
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
    [Collection("data")]
    public class ServerTests
    {
        [Fact]
        public void SlaveScopeReadsReplicaWritesPrimary()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            // The replica gets 5 rows against the primary's 3, so every count below shows which
            // server served the read.
            DataTestTool.Reset(DataTestTool.Replica, 5);
            using (var factory = new DbContextFactory<ItemDb>())
            {
                var repo = new CrudRepository<DATA_ITEM>(factory);
                using (new SlaveDbScope())
                {
                    // Repeated GetAll calls and a queryable count all return 5, so every read
                    // inside the scope goes to the replica.
                    Assert.Equal(new[] { 5, 5, 5 }, new[] { repo.GetAll().Count, repo.GetAll().Count, repo.GetQueryableByQuery(x => true).Count() });
                    // The context's current connection reports the replica's host.
                    Assert.Equal("127.0.0.2", factory.GetDBContext().Database.GetDbConnection().DataSource);
                    // a failing second statement after a replica read rolls back the first, on the primary
                    Assert.ThrowsAny<System.Exception>(() => repo.ExecuteSqlCommand(new[] { "UPDATE DATA_ITEM SET NAME = 'X' WHERE ID = 1", "INSERT INTO DATA_ITEM VALUES (1, 'C1', 'N', 0)" }));
                    // Row 1 on the primary still has N1, so the first statement of the batch was
                    // rolled back.
                    Assert.Equal(new[] { "N1" }, DataTestTool.Rows(DataTestTool.Primary, "SELECT NAME FROM DATA_ITEM WHERE ID = 1"));
                    repo.Insert(new DATA_ITEM { ID = 7, CODE = "C7", NAME = "N7" });
                    // The commit inside the scope still writes to the primary.
                    new UnitOfWork<ItemDb>(factory).Commit();
                }
                // Once the scope is disposed, reads return to the primary, which now has 3 + 1 = 4
                // rows.
                Assert.Equal(4, repo.GetQueryableByQuery(x => true).Count());
            }
            Assert.Equal(new[] { "4" }, DataTestTool.Rows(DataTestTool.Primary, "SELECT COUNT(*) FROM DATA_ITEM"));
            // The replica still has 5 rows, so the insert did not land there.
            Assert.Equal(new[] { "5" }, DataTestTool.Rows(DataTestTool.Replica, "SELECT COUNT(*) FROM DATA_ITEM"));
        }

        /// <summary>
        /// A read inside a transaction stays on the primary even in a slave scope.
        /// </summary>
        [Fact]
        public void SlaveScopeLeavesTransactionOnPrimary()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            DataTestTool.Reset(DataTestTool.Replica, 5);
            using (new SlaveDbScope())
            using (var db = new ItemDb())
            using (db.Database.BeginTransaction())
            {
                // Reading 3 rows, not 5, shows that the transaction kept the read on the primary.
                Assert.Equal(3, db.Items.Count());
            }
        }

        [Fact]
        public void ScriptAndProcedureToDataSet()
        {
            DataTestTool.Reset(DataTestTool.Primary, 3);
            // CREATE OR REPLACE lets reruns redefine the procedure. It returns the codes whose QTY
            // equals the parameter.
            DataTestTool.Exec(DataTestTool.Primary, "CREATE OR REPLACE PROCEDURE DATA_ITEM_PROC(IN p_qty int) SELECT CODE FROM DATA_ITEM WHERE QTY = p_qty ORDER BY ID");
            // The provider is named by its invariant name. The two statements fill two tables,
            // named Table1 and Table2.
            var ds = CommonSQLHelper.GetDataSetBySQL(DataTestTool.Primary, "MySql.Data.MySqlClient", "SELECT CODE FROM DATA_ITEM ORDER BY ID; SELECT 1, 2;");
            Assert.Equal(new[] { "Table1", "Table2" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new object[] { "C1", "C2", "C3" }, ds.Tables["Table1"].Rows.Cast<DataRow>().Select(r => r[0]));
            var proc = CommonSQLHelper.GetDataSetByProduce("127.0.0.1", "allevik", "allevik", "allevik", "MYSQL", "DATA_ITEM_PROC",
                new List<ProcessParameter> { new ProcessParameter { PName = "p_qty", PValue = "1" } });
            // With p_qty "1", only ID 1 has QTY 1 (1 % 3), so C1 is the single row.
            Assert.Equal("C1", proc.Tables["Table1"].Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void MySqlAccountCreateGrantDelete()
        {
            var manager = new AccountManagerFactory().GetAccountManager("127.0.0.1", "allevik", "allevik", DataBaseType.MySQL);
            // The account is deleted first, so a leftover from an earlier run does not stop the
            // create.
            manager.DeleteDbAccount("data_reader");
            manager.CreateDbAccount("data_reader", "reader_pwd");
            Assert.True(manager.IsExsitDbAccount("data_reader"));
            manager.GivenRole("data_reader", new List<string> { "allevik" }, false);
            // Connecting as the new account and counting DATA_ITEM shows the grant on the allevik
            // database works.
            Assert.Single(DataTestTool.Rows("Server=127.0.0.1;Port=3306;Database=allevik;Uid=data_reader;Pwd=reader_pwd", "SELECT COUNT(*) FROM DATA_ITEM"));
            manager.DeleteDbAccount("data_reader");
            // After the delete, the account no longer exists.
            Assert.False(manager.IsExsitDbAccount("data_reader"));
        }
    }
}
