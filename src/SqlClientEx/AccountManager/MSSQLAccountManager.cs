/*
 * Checks, creates and drops SQL Server logins and maps them into databases with roles, each public
 * call opening its own connection to master. Lookups bind the name as the @name parameter, while
 * DDL text carries names and passwords through QuoteIdentifier and QuoteLiteral, since identifiers
 * cannot be bound as parameters. Create and delete first test for the login on the same
 * connection, so creating an existing login or dropping a missing one changes nothing.
 */
using Allevik.FrameWorkCore.EFEx;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Allevik.FrameWorkCore.SqlClientEx.AccountManager
{
    /// <summary>
    /// Manages SQL Server logins by connecting to the master database with the admin credentials.
    /// </summary>
    public class MSSQLAccountManager : DbAccountManager, IAccountOperation
    {
        public MSSQLAccountManager(string sysUser, string sysUserPwd, string ip) : base(sysUser, sysUserPwd, ip) { }

        public bool IsExsitDbAccount(string newAccountName)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "master", _sysUser, _sysUserPwd, "MSSQL"))
            {
                return IsExsitDbAccount(newAccountName, conn);
            }
        }
        /// <summary>
        /// Takes the caller's connection so the check and the DDL that follows run in one session
        /// without reconnecting.
        /// </summary>
        private bool IsExsitDbAccount(string newAccountName, DbConnection conn)
        {
            // COUNT(*) comes back from ExecuteScalar as a number, so any match gives a value above
            // zero.
            return Convert.ToInt32(Execute(conn, "SELECT COUNT(*) FROM sys.server_principals WHERE name = @name", newAccountName)) > 0;
        }

        public void CreateDbAccount(string newAccountName, string newAccountPwd)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "master", _sysUser, _sysUserPwd, "MSSQL"))
            {
                // An existing login is left as it is, and its password is not changed to
                // newAccountPwd.
                if (!IsExsitDbAccount(newAccountName, conn))
                    Execute(conn, "CREATE LOGIN " + QuoteIdentifier(newAccountName) + " WITH PASSWORD = " + QuoteLiteral(newAccountPwd));
            }
        }

        public void DeleteDbAccount(string accountName)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "master", _sysUser, _sysUserPwd, "MSSQL"))
            {
                if (IsExsitDbAccount(accountName, conn))
                    Execute(conn, "DROP LOGIN " + QuoteIdentifier(accountName));
            }
        }

        /// <summary>
        /// Per database: the user for the login, made when missing, joins db_datareader, and with isWrite
        /// also db_datawriter with EXECUTE.
        /// </summary>
        public void GivenRole(string accountName, List<string> databaseName, bool isWrite)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(_ip, "master", _sysUser, _sysUserPwd, "MSSQL"))
            {
                string user = QuoteIdentifier(accountName);
                foreach (var databaseitem in databaseName)
                {
                    // USE switches the shared connection to each database in turn, so every batch
                    // acts in its own database; @name carries the raw account name, which matches
                    // the database user that CREATE USER names after the login.
                    Execute(conn, "USE " + QuoteIdentifier(databaseitem) + "; IF NOT EXISTS (SELECT 1 FROM sys.database_principals WHERE name = @name) CREATE USER " + user + " FOR LOGIN " + user
                        + "; ALTER ROLE db_datareader ADD MEMBER " + user + ";"
                        + (isWrite ? " ALTER ROLE db_datawriter ADD MEMBER " + user + "; GRANT EXECUTE TO " + user + ";" : ""), accountName);
                }
            }
        }

        /// <summary>
        /// Runs the statement with name as its parameter @name; gives the first column of the first row.
        /// </summary>
        private static object Execute(DbConnection conn, string sql, string name = null)
        {
            // Opens only when needed, so several calls can reuse one connection inside a caller's
            // using block.
            if (conn.State != ConnectionState.Open)
                conn.Open();
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@name";
                // The @name parameter is always added, even to statements that never refer to it;
                // a null name becomes DBNull.
                p.Value = (object)name ?? DBNull.Value;
                cmd.Parameters.Add(p);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Doubles quotes: O'Brien becomes N'O''Brien'. Null becomes N''.
        /// </summary>
        private static string QuoteLiteral(string value)
        {
            return "N'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Doubles closing brackets: a]b becomes [a]]b].
        /// </summary>
        private static string QuoteIdentifier(string value)
        {
            return "[" + (value ?? string.Empty).Replace("]", "]]") + "]";
        }
    }
}
