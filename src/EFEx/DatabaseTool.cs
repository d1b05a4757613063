/*
 * Tells Oracle, MySQL and SQL Server connections apart by the short name of the connection's
 * runtime type, and builds the prefix that raw SQL puts before table names.
 */
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// 数据库类型判断（按连接的类型名：MySql.Data 与 MySqlConnector、Devart 与 ODP.NET 均可）
    /// </summary>
    public static class DatabaseTool
    {
        public static bool IsOracleDb(DbConnection connection)
        {
            return connection.GetType().Name == "OracleConnection";
        }

        public static bool IsMySqlDb(DbConnection connection)
        {
            return connection.GetType().Name == "MySqlConnection";
        }

        public static bool IsSqlServerDb(DbConnection connection)
        {
            return connection.GetType().Name == "SqlConnection";
        }

        /// <summary>
        /// 原生 SQL 中限定表名的前缀："db."（MySQL），"db.dbo."（SQL Server），""（Oracle）
        /// </summary>
        public static string GetDbPrefix(DbContext context)
        {
            var connection = context.Database.GetDbConnection();
            if (IsOracleDb(connection))
            {
                return string.Empty;
            }
            if (IsSqlServerDb(connection))
            {
                // Example: database Sales gives "Sales.dbo.".
                return connection.Database + ".dbo.";
            }
            // Any connection that is neither Oracle nor SQL Server, including an unknown provider,
            // gets the MySQL form; database shop gives "shop.".
            return connection.Database + ".";
        }
    }
}
