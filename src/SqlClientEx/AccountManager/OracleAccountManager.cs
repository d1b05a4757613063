/*
 * Checks, creates and drops Oracle users and grants table rights, each public call opening its own
 * connection with an empty database name. Names are looked up through Query with a bound :name
 * parameter and written into DDL text through QuoteIdentifier. Create and delete first test
 * ALL_USERS on the same connection, so an existing user is not recreated and a missing one is not
 * dropped.
 */
using Allevik.FrameWorkCore.EFEx;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// Manages Oracle users with the admin credentials; names are kept in upper case, as Oracle keeps them.
    /// </summary>
    public class OracleAccountManager : DbAccountManager, IAccountOperation
    {
        public OracleAccountManager(string sysUser, string sysUserPwd, string ip) : base(sysUser, sysUserPwd, ip) { }

        public bool IsExsitDbAccount(string newAccountName)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "", _sysUser, _sysUserPwd, "ORACLE"))
            {
                return IsExsitDbAccount(newAccountName, conn);
            }
        }
        private bool IsExsitDbAccount(string newAccountName, DbConnection conn)
        {
            // Query upper-cases the bound name, so scott is matched as SCOTT.
            return Query(conn, "SELECT USERNAME FROM ALL_USERS WHERE USERNAME = :name", newAccountName).Count > 0;
        }

        public void CreateDbAccount(string newAccountName, string newAccountPwd)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "", _sysUser, _sysUserPwd, "ORACLE"))
            {
                if (!IsExsitDbAccount(newAccountName, conn))
                {
                    // The password keeps its case but loses every double quote, so pa"ss is set as
                    // "pass".
                    Execute(conn, "CREATE USER " + QuoteIdentifier(newAccountName) + " IDENTIFIED BY \"" + (newAccountPwd ?? string.Empty).Replace("\"", "") + "\"");
                    // Without CREATE SESSION the new user could not log in.
                    Execute(conn, "GRANT CREATE SESSION TO " + QuoteIdentifier(newAccountName));
                }
            }
        }

        public void DeleteDbAccount(string accountName)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "", _sysUser, _sysUserPwd, "ORACLE"))
            {
                // CASCADE on the drop below also removes every object the user owns.
                if (IsExsitDbAccount(accountName, conn))
                    Execute(conn, "DROP USER " + QuoteIdentifier(accountName) + " CASCADE");
            }
        }

        /// <summary>
        /// SELECT, and with isWrite also INSERT, UPDATE and DELETE, on each table of each named schema.
        /// </summary>
        public void GivenRole(string accountName, List<string> databaseName, bool isWrite)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "", _sysUser, _sysUserPwd, "ORACLE"))
            {
                foreach (var databaseitem in databaseName)
                {
                    // Query reads all table names into a list and closes its reader before any
                    // GRANT runs on this connection; a schema with no tables visible to the admin
                    // gets no grants.
                    foreach (var table in Query(conn, "SELECT TABLE_NAME FROM ALL_TABLES WHERE OWNER = :name", databaseitem))
                    {
                        // Schema and account are upper-cased but table names are quoted as stored:
                        // for hr, ORDERS and scott without isWrite this runs GRANT SELECT ON
                        // "HR"."ORDERS" TO "SCOTT".
                        Execute(conn, "GRANT " + (isWrite ? "SELECT, INSERT, UPDATE, DELETE" : "SELECT") + " ON " + QuoteIdentifier(databaseitem) + ".\"" + table.Replace("\"", "") + "\" TO " + QuoteIdentifier(accountName));
                    }
                }
            }
        }

        /// <summary>
        /// The first column of each row, for a query with the one parameter :name given in upper case.
        /// </summary>
        private static List<string> Query(DbConnection conn, string sql, string name)
        {
            if (conn.State != ConnectionState.Open)
                conn.Open();
            var rows = new List<string>();
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                DbParameter p = cmd.CreateParameter();
                // The name has no colon here; the SQL text refers to it as :name.
                p.ParameterName = "name";
                p.Value = (name ?? string.Empty).ToUpper();
                cmd.Parameters.Add(p);
                using (DbDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                        rows.Add(dr.GetString(0));
                }
            }
            return rows;
        }

        private static void Execute(DbConnection conn, string sql)
        {
            // Opens only when needed, so one connection serves the whole check-then-act sequence.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Upper case in double quotes, which an identifier cannot hold: a"b becomes "AB".
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return "\"" + (value ?? string.Empty).ToUpper().Replace("\"", "") + "\"";
        }
    }
}
