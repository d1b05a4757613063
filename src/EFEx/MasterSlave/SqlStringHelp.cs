/*
 * Classifies SQL text by its first keyword; the routing code uses this to keep writes on the
 * master.
 */
using System;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    public static class SqlStringHelp
    {
        /// <summary>
        /// Prefix match that ignores case but does not trim. Text starting with insert, delete or
        /// update is a write; anything else counts as a read, including text that begins with
        /// spaces, a comment or a WITH clause. Null input throws.
        /// </summary>
        public static bool IsDMLSql(string sql)
        {
            if (sql.StartsWith("insert", StringComparison.InvariantCultureIgnoreCase)
                || sql.StartsWith("delete", StringComparison.InvariantCultureIgnoreCase)
                || sql.StartsWith("update", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Extension form that applies the same prefix rule to update or delete only.
        /// </summary>
        public static bool IsUpdateDeleteSql(this string sql)
        {
            if (IsUpdateSql(sql) || IsDeleteSql(sql))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsUpdateSql(this string sql)
        {
            if (sql.StartsWith("update", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsDeleteSql(this string sql)
        {
            if (sql.StartsWith("delete", StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
