/*
 * Prepares MySQL/MariaDB change tracking for BaseCache's dependencies. For each configured
 * connection it ensures the change table, one row per watched table, and three triggers per table
 * that increment changeId. Every statement is if-not-exists or insert ignore, so rerunning leaves
 * existing rows, counters and triggers unchanged.
 */
using Dapper;
using Allevik.FrameWorkCore.EFEx;
using System.Data.Common;

namespace Allevik.FrameWorkCore.Cache
{
    public partial class BaseCache
    {
        /// <summary>
        /// 为配置的每个连接准备变更表AspNet_SqlCacheTablesForChangeNotification（每个监听表一行），
        /// 并在监听表上建立INSERT/UPDATE/DELETE触发器使changeId加1（MariaDB/MySQL）
        /// </summary>
        protected void EnableSqlNotifications()
        {
            foreach (var sqlConfigItem in _listDepency)
            {
                // Each connection is opened per configuration item and disposed after its tables
                // are prepared.
                using (DbConnection conn = new ConnectionManager().CreateConection(sqlConfigItem.ConnectionName))
                {
                    conn.Execute("create table if not exists AspNet_SqlCacheTablesForChangeNotification (tableName varchar(255) not null primary key, notificationCreated datetime not null default current_timestamp, changeId int not null default 0)");
                    foreach (var table in sqlConfigItem.Tables)
                    {
                        conn.Execute("insert ignore into AspNet_SqlCacheTablesForChangeNotification (tableName) values (@tableName)", new { tableName = table });
                        foreach (var action in new[] { "insert", "update", "delete" })
                        {
                            // 触发器体内的表名只能写成字面量
                            conn.Execute("create trigger if not exists `" + table + "_AspNet_" + action + "` after " + action + " on `" + table + "` for each row"
                                + " update AspNet_SqlCacheTablesForChangeNotification set changeId = changeId + 1 where tableName = '" + table.Replace("'", "''") + "'");
                        }
                    }
                }
            }
        }
    }
}
