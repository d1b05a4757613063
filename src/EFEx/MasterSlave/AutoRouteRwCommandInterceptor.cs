/*
 * Routes each EF Core command between a master database and its replicas by rewriting the address
 * inside the command's live connection just before it runs. Every reader, scalar and non-query
 * hook first calls ProcessCommand, which patches Oracle ROWNUM paging text and, when enabled, logs
 * the SQL with parameter values inlined. Reader and scalar hooks then route through ChangeToSlave,
 * while non-query hooks always route through ChangeToMaster. The routing decisions and the
 * connection swap itself come from MasterSlaveDBManager, whose static replica map and up/down
 * flags are shared by all instances.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;

using Microsoft.EntityFrameworkCore.Diagnostics;

using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    public class AutoRouteRwCommandInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// Read once when the type is first used. SQL tracing in WrileLogger runs only when this
        /// setting equals "true" in any letter case; a missing setting leaves it null, and tracing
        /// stays off.
        /// </summary>
        private static string trackSQL = System.Configuration.ConfigurationManager.AppSettings["TrackSQL"];
        /// <summary>
        /// 切到从库
        /// 修改：忽略事物内的SQL读写
        /// 修改：屏蔽非select语句
        /// </summary>
        /// <param name="command"></param>
        private void ChangeToSlave(DbCommand command)
        {
            //SELECT语句切换到从库
            if (!SqlStringHelp.IsDMLSql(command.CommandText.ToLower()))
            {
                //判断是否允许切换到从库
                var onMaster = MasterSlaveDBManager.IsMaster(command.Connection.DataSource);
                // IsAllowToSlave is keyed by master address, so a connection already on a replica
                // is first mapped back to its master. IsMaster returning false means the address
                // is a configured replica, so GetMasterIP finds it here. When switching is not
                // allowed (scope flag off, no entry for the master, or no replica marked up), the
                // else branch pulls the connection back to the master.
                if (MasterSlaveDBManager.IsAllowToSlave(onMaster ? command.Connection.DataSource : MasterSlaveDBManager.GetMasterIP(command.Connection)))
                {
                    // check is true while an ambient System.Transactions transaction exists and
                    // has not committed. In that case nothing is switched, not even back to the
                    // master.
                    var check = System.Transactions.Transaction.Current != null
                               && System.Transactions.Transaction.Current.TransactionInformation.Status !=
                               System.Transactions.TransactionStatus.Committed;

                    //事务进行中，走Master
                    if (!check)
                    {
                        // A DbTransaction is bound to this connection, and switching would close
                        // the connection under it; a connection already on a replica stays there.
                        if (command.Transaction == null && onMaster)
                        {
                            // isOuterInvoke is left false, so SwitchToSlaveConn skips its own
                            // permission checks, which were already made above.
                            MasterSlaveDBManager.SwitchToSlaveConn(command);
                        }
                    }
                }
                else
                {
                    ChangeToMaster(command);
                }
            }
            else
            {
                // Text whose lower-cased form starts with insert, update or delete counts as a
                // write and is sent to the master.
                ChangeToMaster(command);
            }
        }
        /// <summary>
        /// 将连接强切到主库
        /// </summary>
        /// <param name="command"></param>
        private void ChangeToMaster(DbCommand command)
        {
            // SwitchToMasterConn closes, retargets and reopens the connection. Calling it only
            // when the address is not a master also keeps GetMasterIP from throwing for an address
            // that is no replica.
            if (!MasterSlaveDBManager.IsMaster(command.Connection.DataSource))
            {
                //切换IP
                MasterSlaveDBManager.SwitchToMasterConn(command);
            }
        }
        /// <summary>
        /// Rewrites SQL that has more WHERE keywords than FROM keywords by turning the last WHERE
        /// into AND. Example: "SELECT * FROM t WHERE a=1 WHERE ROWNUM &lt;= 10" has 2 WHERE and 1
        /// FROM, so it becomes "SELECT * FROM t WHERE a=1 AND ROWNUM &lt;= 10". Null or empty input
        /// is returned unchanged.
        /// </summary>
        public string ProcessSQL(string sql)
        {
            if (string.IsNullOrEmpty(sql))
                return sql;
            // "WHERE(" and line breaks are normalised before counting. LastIndexOf and Replace
            // below match only upper-case WHERE.
            sql = sql.Replace("WHERE(", "WHERE (");
            sql = sql.Replace("\r\n", " ");

            int whereCount = StringUtil.GetEchoNum(sql, "WHERE");
            int fromCount = StringUtil.GetEchoNum(sql, "FROM");

            int index = sql.LastIndexOf("WHERE");
            if (whereCount > fromCount)
            {
                string head = sql.Substring(0, index);
                // last starts at the final WHERE, so Replace turns just that one keyword into AND
                // and leaves head untouched.
                string last = sql.Substring(index);
                LogEx.LogDebug("处理前：" + sql);
                sql = head + last.Replace("WHERE", "AND");
                LogEx.LogDebug("处理后：" + sql);
            }
            return sql;
        }
        /// <summary>
        /// 检测命令
        /// </summary>
        /// <param name="command"></param>
        private void ProcessCommand(DbCommand command)
        {
            // 解决EntityFramework6 使用ROWNUM 分页（Windows）而Linux 操作Oracle报OracleSQLException：00933. 00000 -  "SQL command not properly ended 的问题
            if (DatabaseTool.IsOracleDb(command.Connection))
            {
                // Only Oracle commands whose text contains upper-case ROWNUM are rewritten; every
                // other command keeps its text.
                if (!string.IsNullOrEmpty(command.CommandText) && command.CommandText.Contains("ROWNUM"))
                {
                    command.CommandText = ProcessSQL(command.CommandText);
                }
            }
            // Logging runs after the rewrite and before routing. The log therefore shows the
            // rewritten SQL and the database name of the connection as it stood before any switch.
            WrileLogger(command); //记录Log
        }

        #region AutoRouteRwCommandInterceptor 实例成员

        /// <summary>
        /// Non async
        /// </summary>
        /// <param name="command"></param>
        /// <param name="eventData"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            // Reader commands may be served by a replica; ChangeToSlave decides from the command
            // text and the transaction state. Returning result unchanged lets EF Core run the
            // command as usual.
            ProcessCommand(command);
            ChangeToSlave(command);

            return result;
        }
        /// <summary>
        ///  Async
        /// </summary>
        /// <param name="command"></param>
        /// <param name="eventData"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override System.Threading.Tasks.ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // All the work here runs synchronously. The completed ValueTask carries the unchanged
            // result, and the cancellation token is not consulted.
            ProcessCommand(command);
            ChangeToSlave(command);

            return new System.Threading.Tasks.ValueTask<InterceptionResult<DbDataReader>>(result);
        }

        /// <summary>
        /// Non async
        /// </summary>
        /// <param name="command"></param>
        /// <param name="eventData"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            // Scalar queries are routed like readers, so single-value reads can also land on a
            // replica.
            ProcessCommand(command);
            ChangeToSlave(command);

            return result;
        }
        /// <summary>
        ///  Async
        /// </summary>
        /// <param name="command"></param>
        /// <param name="eventData"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override System.Threading.Tasks.ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            ProcessCommand(command);
            ChangeToSlave(command);

            return new System.Threading.Tasks.ValueTask<InterceptionResult<object>>(result);
        }

        /// <summary>
        /// Non async
        /// </summary>
        /// <param name="command"></param>
        /// <param name="eventData"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            // Non-query commands go to the master whatever their text, so anything run through
            // ExecuteNonQuery stays on the master.
            ProcessCommand(command);

            ChangeToMaster(command);

            return result;
        }

        /// <summary>
        ///  Async
        /// </summary>
        /// <param name="command"></param>
        /// <param name="eventData"></param>
        /// <param name="result"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public override System.Threading.Tasks.ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            ProcessCommand(command);

            ChangeToMaster(command);

            return new System.Threading.Tasks.ValueTask<InterceptionResult<int>>(result);
        }
        #endregion

        /// <summary>
        /// Builds a readable copy of the SQL with parameter values inlined and logs it at info
        /// level. Only the local string is changed, not CommandText.
        /// </summary>
        private void WrileLogger(DbCommand command)
        {
            if (trackSQL != null && trackSQL.ToLower() == "true")
            {
                // Oracle placeholders use a colon and other providers use @. A parameter name
                // without the prefix gets it, so it matches the placeholder in the text.
                var paramsChar = "@";
                if (DatabaseTool.IsOracleDb(command.Connection))
                {
                    paramsChar = ":";
                }
                
                var sqlStr = command.CommandText.Replace("\r\n", " ");

                foreach (var parameter in command.Parameters)
                {
                    DbParameter param = (DbParameter)parameter;

                    string paraName = param.ParameterName;
                    if (!param.ParameterName.StartsWith(paramsChar))
                        paraName = paramsChar + param.ParameterName;

                    switch (param.DbType)
                    {
                        case DbType.Date:
                        case DbType.DateTime:
                        case DbType.Guid:
                        case DbType.Object:
                        case DbType.String:
                        case DbType.StringFixedLength:
                        case DbType.DateTime2:
                            // \b stops a short name from matching inside a longer one: with @p1
                            // and @p10 present, the pattern @p1\b skips @p10 because 0 is a word
                            // character. Text, date, Guid and object values are quoted, and a null
                            // value becomes ''.
                            sqlStr = Regex.Replace(sqlStr, $@"{paraName}\b", "'" + param.Value?.ToString() + "'", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                            break;
                        default:
                            // Values of other types are inlined raw, and a null value becomes an
                            // empty string.
                            sqlStr = Regex.Replace(sqlStr, $@"{paraName}\b", param.Value?.ToString() + string.Empty, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                            break;
                    }
                }


                var sb = new StringBuilder();
                sb.Append("TRACKSQL:\r\n");
                // The USE line names the connection's database, so the logged script shows where
                // it ran.
                sb.AppendFormat("USE {0};\r\n", command.Connection.Database);
                sb.Append(sqlStr);
                sb.Append("\r\n");

                LogEx.LogInfo(sb.ToString());
            }

        }
    }
}
