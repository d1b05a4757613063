/*
 * Rewrites outgoing SELECT text on SQL Server connections so each bracketed table reference with
 * an alias gets WITH (NOLOCK) before the reader or scalar command runs. All four overrides route
 * through AddNoLock and return the incoming result untouched, so execution continues normally.
 */
using System;
using System.Data.Common;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Allevik.FrameWorkCore.EFEx
{
    /// <summary>
    /// SQL Server 查询加 WITH (NOLOCK)：SELECT 中每个 "FROM/JOIN [表] AS [别名]" 之后加上；其他数据库不变
    /// </summary>
    public class SQLServerNoLockInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// Matches "FROM [dbo].[Orders] AS [o]" or "JOIN [Orders] AS [o]"; the negative lookahead
        /// skips references already followed by WITH (NOLOCK), so running the same text twice adds
        /// no second hint.
        /// </summary>
        private static readonly Regex TableAliasRegex = new Regex(@"(?<tableAlias>(FROM|JOIN)\s+\[[^\]]+\](\.\[[^\]]+\])?\s+AS\s+\[[^\]]+\])(?!\s*WITH \(NOLOCK\))",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        private static void AddNoLock(DbCommand command)
        {
            // Commands starting with anything but SELECT, such as UPDATE or a leading WITH, are
            // left as they are.
            if (DatabaseTool.IsSqlServerDb(command.Connection) && command.CommandText.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
            {
                command.CommandText = TableAliasRegex.Replace(command.CommandText, "${tableAlias} WITH (NOLOCK)");
            }
        }

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            AddNoLock(command);
            return result;
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default(CancellationToken))
        {
            AddNoLock(command);
            return new ValueTask<InterceptionResult<DbDataReader>>(result);
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            AddNoLock(command);
            return result;
        }

        public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default(CancellationToken))
        {
            AddNoLock(command);
            return new ValueTask<InterceptionResult<object>>(result);
        }
    }
}
