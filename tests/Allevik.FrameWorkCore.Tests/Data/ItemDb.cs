using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Common;
using System.IO;
using System.Linq;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Microsoft.EntityFrameworkCore;
using MySql.Data.MySqlClient;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Data
{
    /// <summary>
    /// The tests' database as a host writes one: Global, ConnectionStrings "ItemDb" of appsettings.json.
    /// </summary>
    public class ItemDb : AllevikDbContext
    {
        public ItemDb() { }

        public ItemDb(DbConnection connection) : base(connection) { }

        protected override DeploymentType DeploymentType => DeploymentType.Global;

        public virtual DbSet<DATA_ITEM> Items { get; set; }
    }

    /// <summary>
    /// Pool: the connection comes from the logged-in user's ListApps entry for this SysId.
    /// </summary>
    public class ItemPoolDb : AllevikDbContext
    {
        protected override DeploymentType DeploymentType => DeploymentType.Pool;

        public virtual DbSet<DATA_ITEM> Items { get; set; }
    }

    /// <summary>
    /// Named as its table: the audit rules match the entity's class name.
    /// </summary>
    [Table("DATA_ITEM")]
    public class DATA_ITEM
    {
        [Key]
        public int ID { get; set; }
        public string CODE { get; set; }
        public string NAME { get; set; }
        public int QTY { get; set; }
    }

    /// <summary>
    /// A view model whose counts may be taken on DATA_ITEM (the quick count).
    /// </summary>
    [ViewOraModel(typeof(DATA_ITEM))]
    public class DATA_ITEM_VIEW
    {
        public int ID { get; set; }
    }

    [CollectionDefinition("data")]
    public class DataCollection { }

    /// <summary>
    /// Table setup and checks with plain MySql.Data, on the primary (127.0.0.1) or the replica (127.0.0.2).
    /// </summary>
    public static class DataTestTool
    {
        public const string Primary = "Server=127.0.0.1;Port=3306;Database=allevik;Uid=allevik;Pwd=allevik";
        public const string Replica = "Server=127.0.0.2;Port=3306;Database=allevik;Uid=allevik;Pwd=allevik";

        static DataTestTool()
        {
            _ = ExampleHost.App;
            const string table = "CREATE TABLE IF NOT EXISTS DATA_ITEM (ID int NOT NULL AUTO_INCREMENT PRIMARY KEY, CODE varchar(20) NOT NULL,"
                + " NAME varchar(50), QTY int NOT NULL, UNIQUE KEY UX_DATA_ITEM_CODE (CODE))";
            Exec(Replica, table);
            Exec(Primary, table);
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src", "Audit", "AuditTables.mysql.sql")))
                dir = dir.Parent;
            Exec(Primary, File.ReadAllText(Path.Combine(dir.FullName, "src", "Audit", "AuditTables.mysql.sql")));
        }

        /// <summary>
        /// Rows 1..n: CODE "C"+id, NAME "N"+id, QTY id % 3.
        /// </summary>
        public static void Reset(string cs, int n)
        {
            Exec(cs, "DELETE FROM DATA_ITEM; " + string.Concat(Enumerable.Range(1, n).Select(i => $"INSERT INTO DATA_ITEM VALUES ({i}, 'C{i}', 'N{i}', {i % 3});")));
        }

        public static void Exec(string cs, string sql)
        {
            using (var conn = new MySqlConnection(cs))
            {
                conn.Open();
                new MySqlCommand(sql, conn).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Each row as its columns joined by '|'.
        /// </summary>
        public static List<string> Rows(string cs, string sql)
        {
            var rows = new List<string>();
            using (var conn = new MySqlConnection(cs))
            {
                conn.Open();
                using (var reader = new MySqlCommand(sql, conn).ExecuteReader())
                {
                    while (reader.Read())
                        rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => reader[i].ToString())));
                }
            }
            return rows;
        }

        public static void Login(DTO_LOGIN_USER_INFO user)
        {
            UserContext.SetLogicalLoginUser(user);
        }
    }
}
