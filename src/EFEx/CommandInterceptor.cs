/*
 * Intercepts EF Core non-query, scalar and reader commands just before they execute and writes a
 * debug log entry for each one, leaving execution itself unchanged. Each of the three overrides
 * calls the logging helper and then returns the base result. The helper builds readable SQL by
 * putting each parameter's value in place of its placeholder. It then adds a USE line naming the
 * connection's database before the SQL.
 */
using System;
using System.Text;
using Microsoft.EntityFrameworkCore.Diagnostics;
using System.Text.RegularExpressions;
using System.Data.Common;
using System.Data;
using Allevik.FrameWorkCore.Log;

namespace Allevik.FrameWorkCore.EFEx
{
    public class CommandInterceptor : DbCommandInterceptor
    {
        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            WrileLogger(command);
            return base.NonQueryExecuting(command, eventData, result);
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            WrileLogger(command);
            return base.ScalarExecuting(command, eventData, result);
        }

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> interceptionContext)
        {
            WrileLogger(command);
            return base.ReaderExecuting(command, eventData, interceptionContext);
        }

        private void WrileLogger(DbCommand command)
        {
            // Only CRLF pairs become spaces, so the logged SQL sits on one line; a lone "\n" stays
            // as it is.
            var regexReplacedSql = command.CommandText.Replace("\r\n", " ");
            foreach (DbParameter p in command.Parameters)
            {
                string parameterName = p.ParameterName;
                // The placeholder in the SQL text carries the "@" prefix, so a bare name such as
                // "p0" is matched as "@p0".
                if (!p.ParameterName.StartsWith("@"))
                    parameterName = "@" + p.ParameterName;

                switch (p.DbType)
                {
                    case System.Data.DbType.Date:
                    case System.Data.DbType.DateTime:
                    case System.Data.DbType.Guid:
                    case System.Data.DbType.String:
                    case System.Data.DbType.DateTime2:
                        // The trailing \b boundary stops "@p1" from also matching the start of
                        // "@p10". Values of these types are wrapped in single quotes, and a null
                        // value becomes ''.
                        regexReplacedSql = Regex.Replace(regexReplacedSql, $"{parameterName}\\b", "'" + p.Value?.ToString() + "'", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        break;
                    default:
                        // Other types are inserted bare, so "@p2" with value 5 becomes 5, and a
                        // null value leaves nothing in its place.
                        regexReplacedSql = Regex.Replace(regexReplacedSql, $"{parameterName}\\b", p.Value?.ToString() ?? "", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                        break;
                }
            }
            var logBuilder = new StringBuilder();
            logBuilder.Append("TRACKSQL:\r\n");
            // Reads command.Connection, so the command must have a connection attached when it is
            // logged.
            logBuilder.AppendFormat("USE {0};\r\n", command.Connection.Database);
            logBuilder.Append(regexReplacedSql);
            logBuilder.Append("\r\n");

            LogEx.LogDebug(logBuilder.ToString());
        }
    }
}
