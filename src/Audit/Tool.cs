/*
 * Reads audit configuration and writes audit rows. CanAudit takes the connection's database name
 * and data source, and FindSysIdByDb maps them to a system id. GetAuditConfig then asks
 * ToolTest.GetAuditConfigTest for the rows and never returns null. SaveAuditData inserts headers
 * and lines through the caller's DatabaseFacade, so it shares that facade's connection and any
 * transaction the caller opened. GetObjectProperty is a standalone reflection helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Allevik.FrameWorkCore.Audit.Model;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.Audit
{
    /// <summary>
    /// 审计工具：审计配置的读取（经 Qt2Api 从 OMS 取，按租户.库.IP 缓存）与审计数据的保存
    /// </summary>
    public static class Tool
    {
        /// <summary>
        /// 审计配置：ToolTest.GetAuditConfigTest 的流程，系统号由 FindSysIdByDb 按库名和 IP 得出
        /// </summary>
        /// <param name="user">userInfo</param>
        /// <param name="dbName">master database name</param>
        /// <param name="dbIp">master database ip</param>
        public static List<AuditConfigResult> GetAuditConfig(DTO_LOGIN_USER_INFO user, string dbName, string dbIp)
        {
            // The out value is discarded; a null answer becomes an empty list so callers such as
            // CanAudit can call Any directly.
            return ToolTest.GetAuditConfigTest(user, dbName, dbIp, out _, FindSysIdByDb(dbName, dbIp)) ?? new List<AuditConfigResult>();
        }

        /// <summary>
        /// 登录用户的应用列表中库名和 IP 都相符的那个系统号，否则本服务的 SysId
        /// </summary>
        public static string FindSysIdByDb(string dbName, string dbIp)
        {
            // Only a logged-in user's app list is searched; a null ListApps or no match gives
            // null. Matching ignores case, so dbName "wms" finds an app whose DBName is "WMS".
            var app = UserContext.IsLogin() ? UserContext.GetLoginUser().ListApps?.FirstOrDefault(a =>
                string.Equals(a.DBName, dbName, StringComparison.OrdinalIgnoreCase) && string.Equals(a.DBIP, dbIp, StringComparison.OrdinalIgnoreCase)) : null;
            return app?.SysID ?? ServerSetting.Current.SysId;
        }

        /// <summary>
        /// 当前连接的库（Database/DataSource）有 IsAudit==1 的配置时才审计
        /// </summary>
        public static bool CanAudit(DatabaseFacade database, DTO_LOGIN_USER_INFO user)
        {
            var conn = database.GetDbConnection();
            // True only when at least one row has IsAudit 1; an empty configuration disables
            // auditing.
            return GetAuditConfig(user, conn.Database, conn.DataSource).Any(x => x.IsAudit == 1);
        }

        /// <summary>
        /// 按属性名（忽略大小写）取值
        /// </summary>
        public static object GetObjectProperty(object obj, string propertyName)
        {
            // A null obj or an unknown name gives null. With IgnoreCase, "name" finds NAME; two
            // public properties differing only in case make reflection throw
            // AmbiguousMatchException.
            var prop = obj?.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
            return prop?.GetValue(obj);
        }

        /// <summary>
        /// 经同一个 DatabaseFacade（同一连接、同一事务）写入审计头和审计行，值以参数传入
        /// </summary>
        public static void SaveAuditData(DatabaseFacade database, List<AuditData> auditData)
        {
            // Sql is a reserved word in MySQL.
            var sqlColumn = DatabaseTool.IsMySqlDb(database.GetDbConnection()) ? "`Sql`" : "Sql";
            // Each header is inserted before its lines, in list order; an empty list executes
            // nothing.
            foreach (var data in auditData)
            {
                // The {n} placeholders become DbParameters in ExecuteSqlRaw; only the fixed column
                // name sqlColumn is concatenated into the text.
                database.ExecuteSqlRaw("INSERT INTO AuditData (AuditId, Ttid, SysId, TableName, PrimaryKey, TransactionId, StateName, IsSql, " + sqlColumn + ", UserId, CreatedDate) VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10})",
                    data.AuditId, data.Ttid, data.SysId, data.TableName, data.PrimarkKey, data.TransactionId, data.StateName, data.IsSql ? 1 : 0, data.Sql, data.UserId, data.CreatedDate);
                foreach (var line in data.Properties)
                {
                    // Each line's own AuditId is written, not the header's, so the caller must
                    // fill it to link the line to its header.
                    database.ExecuteSqlRaw("INSERT INTO AuditDataLine (AuditId, PropertyName, NewValueFormatted, OldValueFormatted) VALUES ({0}, {1}, {2}, {3})",
                        line.AuditId, line.PropertyName, line.NewValueFormatted, line.OldValueFormatted);
                }
            }
        }
    }
}
