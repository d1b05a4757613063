/*
 * Keeps cached table data fresh by polling configured database connections for per-table change
 * counters and passing a key to a caller-supplied eviction delegate when a counter moves; it also
 * loads whole tables through Dapper. StartDepencyCache must run first: it stores the delegate,
 * loads the dependency list, takes one synchronous poll to record baseline versions, then
 * schedules further polls on a timer. Each poll compares the change table with the versions kept
 * on each config item and then replaces them, so the config items carry state between ticks.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.Redis;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Timers;

namespace Allevik.FrameWorkCore.Cache
{
    public partial class BaseCache
    {
        /// <summary>
        /// Receives the key of a cached table whose data changed; the caller decides how to evict
        /// it.
        /// </summary>
        public delegate void RemoveCache(string key);

        #region SQL Dependency

        private RemoveCache _remove;
        /// <summary>
        /// Static, so every instance shares one list; each StartDepencyCache call replaces it with
        /// the configured entries.
        /// </summary>
        private static List<SqlDepencyConfig> _listDepency = new List<SqlDepencyConfig>();

        /// <summary>
        /// Evicted keys have the form connection name, underscore, table name, the key under
        /// which GetDepencyData stores the rows.
        /// </summary>
        private const string DepencyCachePrifix = "DepencyCachePrifix";
        public void StartDepencyCache(RemoveCache removeCacheDelegate)
        {
            _remove = removeCacheDelegate;

            _listDepency = MemcacheConfig.GetSqlDepencyConfig();

            if (_listDepency.Count > 0)
            {
                EnableSqlNotifications();

                // The first pass runs before the timer exists; since an item without stored
                // versions evicts nothing, this pass only records the baseline.
                ListenersSqlChange(null, null);
                int interval = MemcacheConfig.GetPollTime();
                Timer tmrSqlChange = new Timer(interval) { Enabled = true, AutoReset = true };
                tmrSqlChange.Elapsed += ListenersSqlChange;
                tmrSqlChange.Start();

                GC.KeepAlive(tmrSqlChange);
            }
        }

        public static List<T> GetFromDB<T>(string tableName, string connectionName)
        {
            using (DbConnection conn = new ConnectionManager().CreateConection(connectionName))
            {
               return GetFromDB<T>(tableName, conn);
            }
        }

        public static List<T> GetFromDB<T>(string tableName, DbConnection dbConn)
        {
           
            string sql = "";
            // Oracle gets the name in double quotes, which makes it case-sensitive there; other
            // databases get it as written.
            if (DatabaseTool.IsOracleDb(dbConn))
            {
                sql = "select * from  \"" + tableName + "\"";
            }
            else
            {
                sql = "select * from " + tableName;
            }
            var lstFromDB = dbConn.Query<T>(sql).ToList();
            return lstFromDB;
        }

        public static List<T> GetFromDB<T>(string tableName, DbContext dbContext)
        {
            return GetFromDB<T>(tableName, dbContext?.Database?.GetDbConnection());
        }

        protected void ListenersSqlChange(object sender,
            ElapsedEventArgs e)
        {
            foreach (var sqlConfigItem in _listDepency)
            {
                using (DbConnection conn = new ConnectionManager().CreateConection(sqlConfigItem.ConnectionName))
                {
                    var listVersion = conn.Query<TableVersion>("select tableName,changeId from AspNet_SqlCacheTablesForChangeNotification").ToList();
                    if (listVersion.Count > 0)
                    {
                        if (sqlConfigItem.TableVersions != null && sqlConfigItem.TableVersions.Count > 0)
                        {
                            foreach (var table in sqlConfigItem.Tables)
                            {
                                var localChangeId = sqlConfigItem.TableVersions.Find(a => a.tableName == table).changeId;
                                var remoteChangeId = listVersion.Find(a => a.tableName == table).changeId;
                                // For example, if table Orders on connection Main was stored with
                                // changeId 3 and the database now reports 4, the key Main_Orders
                                // goes to the delegate.
                                if (localChangeId != remoteChangeId)
                                {
                                    _remove(sqlConfigItem.ConnectionName + "_" + table);
                                }
                            }
                        }
                        // Stored after the comparison so the next tick compares against this read.
                        sqlConfigItem.TableVersions = listVersion; 
                    }
                }
            }
        }

        #endregion
    }

}
