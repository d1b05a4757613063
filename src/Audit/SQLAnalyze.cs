/*
 * Records an audit entry when an UPDATE or DELETE statement touches a table that the logged-in
 * user's audit configuration marks for auditing. AuditSql caps the statement length and checks
 * login and Tool.CanAudit. It then loads the configuration for the connection's database and data
 * source. GetTableNameBySql and GetPrimaryKeyValue pull the table name and key values out of the
 * statement text with regular expressions, and one AuditData row is saved.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.Audit.Model;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;


namespace Allevik.FrameWorkCore.Audit
{
    public class SQLAnalyze
    {
        public static void AuditSql(string sql, DatabaseFacade database, params object[] parameters)
        {
            // Statements over 2048 characters keep only their first 2020 characters plus a marker,
            // so a 3000-character statement is stored as 2020 characters followed by the marker.
            // The table and key parsing below then sees only that prefix.
            if (sql != null && sql.Length > 2048)
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(sql.Substring(0, 2020));
                sb.Append("[sql超长]");
                sql = sb.ToString();
            }

            if (sql.IsUpdateDeleteSql() && UserContext.IsLogin())
            {
                if (Tool.CanAudit(database, UserContext.GetLoginUser()))
                {
                    var loginUser = UserContext.GetLoginUser();
                    var tableName = GetTableNameBySql(sql);
                    // Configuration is looked up by the connection's database name and data
                    // source, not by the table the statement names.
                    var result = Tool.GetAuditConfig(loginUser, database.GetDbConnection().Database,
                        database.GetDbConnection().DataSource);
                    // An update matches when some audited entry's field name and table name both
                    // occur in the text, compared case-insensitively; a delete needs only the
                    // table name. IndexOf > 0 ignores a hit at position 0, where the statement
                    // keyword sits.
                    if ((sql.IsUpdateSql()
                        && result.Any(a => sql.IndexOf(a.FieldName, StringComparison.OrdinalIgnoreCase) > 0 && sql.IndexOf(a.TableName, StringComparison.OrdinalIgnoreCase) > 0 && a.IsAudit == 1))
                        || (sql.IsDeleteSql() && result.Any(a => sql.IndexOf(a.TableName, StringComparison.OrdinalIgnoreCase) > 0 && a.IsAudit == 1))
                        )
                    {
                        // Key values are read for every primary-key entry in the whole
                        // configuration list, not only for entries of the matched table.
                        var primarkKey = GetPrimaryKeyValue(sql, result);
                        //确保此表开启了审计，然后保存哪条被修改了，但没有详细数据
                        Tool.SaveAuditData(database, new List<AuditData>() { new AuditData()
                        {
                            // The N format gives 32 hex digits without hyphens. SysId below comes
                            // from the first configuration entry, whichever table that entry
                            // belongs to.
                            AuditId = Guid.NewGuid().ToString("N"),
                      CreatedDate =DateTime.Now,
                      IsSql=true,
                      TransactionId=LogEx.GetTransactionId(),
                      PrimarkKey=primarkKey,
                      SysId=result[0].SysId,
                      TableName=tableName,
                      Sql=sql,
                      Ttid=loginUser.TTID,
                      UserId=loginUser.UserID,
                        } });
                    }

                }

            }
        }

        /// <summary>
        /// Builds a comma-separated list of key values by finding, for each entry with IsPrimaryKey
        /// 1, the first field = value after WHERE in an update or delete statement. For "update t
        /// set a=1 where id = '42' and code=abc" with key entries id and code, the result is
        /// "42,abc". Keys with no match are skipped, and an empty list or any other statement kind
        /// gives "".
        /// </summary>
        public static string GetPrimaryKeyValue(string sql, List<AuditConfigResult> list)
        {
          
            var primaryKeys = list.Where(a => a.IsPrimaryKey == 1);

            var  result = new List<string>();

            foreach (var key in primaryKeys)
            {
                if (sql.StartsWith("update",StringComparison.OrdinalIgnoreCase))
                {
                    // The field name is placed into the pattern as is, and the lazy gap after
                    // WHERE stops at the first place the name occurs. Quotes before the value are
                    // skipped and only word characters are captured, so a value written 'a-b'
                    // yields a.
                    var r1 = Regex.Matches(sql, "where[\\S\\s]*?" + key.FieldName + @"\s*?=\s*?[']*(\w+)\s*", RegexOptions.IgnoreCase);
                    if (r1.Count > 0 && r1[0].Groups.Count > 1)
                    {
                        result.Add(r1[0].Groups[1].Value);
                        continue;
                    }
                }
                if (sql.StartsWith("delete", StringComparison.OrdinalIgnoreCase))
                {
                    var r1 = Regex.Matches(sql, "where[\\S\\s]*?" + key.FieldName + @"\s*?=\s*?[']*(\w+)\s*", RegexOptions.IgnoreCase);
                    if (r1.Count > 0 && r1[0].Groups.Count > 1)
                    {
                        result.Add(r1[0].Groups[1].Value);
                        continue;
                    }
                }
            }

            var resultStr = String.Join(",", result);

            return resultStr;

        }


        /// <summary>
        /// 根据一条dml语句读出所操作的表名
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static string GetTableNameBySql(string sql)
        {
            // The statement must begin with the keyword itself; leading whitespace or any other
            // statement kind falls through to the empty string.
            if (sql.StartsWith("update", StringComparison.OrdinalIgnoreCase))//update的情况
            {
                // After the keyword, optional whitespace and any run of backquote, bracket, double
                // quote, parenthesis or pipe characters are skipped, and the following word
                // characters are taken, so "UPDATE `orders` SET" gives orders.
                var r1 = Regex.Matches(sql, @"UPDATE\s*?[`|\[|\""|\(]*(\w+)\s*", RegexOptions.IgnoreCase);
                if (r1.Count > 0 && r1[0].Groups.Count > 1)
                {
                    return r1[0].Groups[1].Value;
                }

            }
            if (sql.StartsWith("insert", StringComparison.OrdinalIgnoreCase))//insert的情况
            {
                // The insert and delete patterns need exactly one space between INSERT and INTO
                // and between DELETE and FROM, so "delete orders" finds no name.
                var r1 = Regex.Matches(sql, @"INSERT into\s*?[`|\[|\""|\(]*(\w+)\s*", RegexOptions.IgnoreCase);
                if (r1.Count > 0 && r1[0].Groups.Count > 1)
                {
                    return r1[0].Groups[1].Value;
                }
            }
            if (sql.StartsWith("delete", StringComparison.OrdinalIgnoreCase))//DELETE的情况
            {
                var r1 = Regex.Matches(sql, @"delete from\s*?[`|\[|\""|\(]*(\w+)\s*", RegexOptions.IgnoreCase);
                if (r1.Count > 0 && r1[0].Groups.Count > 1)
                {
                    return r1[0].Groups[1].Value;
                }
            }
            return "";
        }





    }
}
