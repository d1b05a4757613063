/*
 * Keeps a process-wide map from each master database address to its replicas and switches a
 * DbConnection between them in place. GetDbSlaveConfig loads the map once from the XML settings
 * under lockObj and starts a one-minute timer. GetSlaveIP, IsMaster, IsAllowToSlave and
 * GetMasterIP answer routing questions from that map. The Switch methods close the connection,
 * swap the address inside its connection string and reopen it. A replica that fails to open is
 * marked down by SetBadConn and skipped until the timer probe opens it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Timers;

using Microsoft.EntityFrameworkCore;

using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    /// <summary>
    /// 单主多从管理类
    /// 按DB名称获取IP:sid和从库IP:sid,IP:sid@IP:sid
    /// SQL为select语句，switch到Slave上
    /// SQL为非Select语句，switch到Master上
    /// 单Slave检测宕机，Slave可以在线重启
    /// Master宕机则全面报错
    /// </summary>
    public class MasterSlaveDBManager
    {
        /// <summary>
        /// 初始化读写分离配置
        /// </summary>
        private static List<DbSlaveConfig> _slaveConn = null;
        /// <summary>
        /// Guards the one-time load and the IsUP writes made by SetBadConn and the timer probe;
        /// reads of IsUP take no lock.
        /// </summary>
        private static object lockObj = new object();
        private static string ConstTransactionId = "读写分离";
        /// <summary>
        /// Created once on the first load; it fires every 60 seconds to retry replicas marked down.
        /// </summary>
        private static System.Timers.Timer sysTimer = null;

        /// <summary>
        /// Probes each replica marked down by opening a fresh connection to it. Success marks it up
        /// again; failure is logged, and the replica stays down until the next tick. Entries with
        /// no stored connection string are skipped, because the probe builds its string by
        /// replacing MasterIP in that string, and only GetSlaveIP stores it.
        /// </summary>
        private static void sysTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (_slaveConn != null)
            {
                if (_slaveConn.Any(a => a.Slaves.Any(b => !b.IsUP)))
                {
                    foreach (DbSlaveConfig item in _slaveConn)
                    {
                        if (item.ConnectionString == null)
                        {
                            continue;
                        }
                        var badSlaveList = item.Slaves.Where(a => !a.IsUP);
                        foreach (var slave in badSlaveList)
                        {
                            //创建新的连接，检测是否可以正常连接 
                            ConnectionManager cm = new ConnectionManager();
                            //转化成从库连接串
                            DbConnection slaveConn = cm.CreateConection(item.ConnectionString.Replace(item.MasterIP, slave.SlaveIP), item.DbType);
                            try
                            {
                                //打开连接
                                slaveConn.Open();
                                //修改状态
                                lock (lockObj)
                                {
                                    slave.IsUP = true;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogEx.LogError(ex);
                            }
                            finally
                            {
                                // The probe connection is only a test and is closed whether or not
                                // Open succeeded.
                                slaveConn.Close();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 在从库集合中查找第一个可用的从库，并返回SlaveIP
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        public static string GetSlaveIP(DbConnection conn)
        {
            // Matches the entry whose MasterIP equals the current address, so an entry is found
            // only while the connection points at a master. _slaveConn must already be loaded.
            DbSlaveConfig config = _slaveConn.Find(b => b.MasterIP == conn.DataSource);
            if (config != null)
            {
                // Stores the live connection string for the timer probe, overwriting any earlier
                // one.
                config.ConnectionString = conn.ConnectionString;
                var slaveList = config.Slaves.Where(a => a.IsUP);
                if (slaveList.Count() > 0)
                {
                    DbSlave[] a1 = slaveList.ToArray();
                    // Chooses among the up replicas by the current millisecond. For example, with
                    // three up replicas at 742 ms, 742 % 3 = 1 selects the second one.
                    int i = DateTime.Now.Millisecond % a1.Length;
                    return a1[i].SlaveIP;
                }
            }
            // With no entry or no replica up, the connection's own address is returned, and
            // switching to it leaves the connection where it was.
            return conn.DataSource;
        }

        /// <summary>
        /// Moves an EF Core context's connection back to the master if it is on a replica. An open
        /// EF transaction does not block the switch; it is only reported through ExceptionTool.
        /// </summary>
        internal static void ForceSetMaster<T>(T dataContext) where T : DbContext
        {
            var conn = dataContext.Database.GetDbConnection();
            if (!IsMaster(conn.DataSource))
            {
                if (dataContext.Database.CurrentTransaction != null)
                {
                    //这边没法知道强制从从库切换回主库时发现事物已开启的具体业务,只能在所有调用量大的地方取打印错误日志了,
                    //业务层异常最后会在AOP层兜底获取到,而事物层没有统一的地方可以打印异常
                    ExceptionTool.SaveTTTTTTTTopBug(new BusinessException("强制从从库切换回主库时发现事物已开启,后续操作将不在事物中,暂不报错,请检查是否在写入数据前切到了从库上"), "系统运行风险");
                }

                //主库Connection强行切换IP
                SwitchToMasterConn(conn);
                LogEx.LogDebug("已强制从从库切换到了主库");
            }
            else
            {
                LogEx.LogDebug("不需要强制切换到主库");
            }
        }

        /// <summary>
        /// 根据从库IP，返回主库IP
        /// </summary>
        /// <param name="conn"></param>
        public static string GetMasterIP(DbConnection conn)
        {
            // Finds the entry that lists the connection's address as a replica. A master address
            // or an unknown address matches nothing and throws.
            var config = _slaveConn.Find(b => b.Slaves.Any(a => a.SlaveIP == conn.DataSource));

            if (config != null && !string.IsNullOrEmpty(config.MasterIP))
            {
                return config.MasterIP;
            }
            else
            {
                throw new BusinessException("can not find master database config");
            }
        }

        /// <summary>
        /// 指定的SlaveIP不可用，下次查找可用Slave已加入排除列表
        /// </summary>
        /// <param name="slave"></param>
        public static void SetBadConn(string slave)
        {
            // Marks the replica down in every entry that lists it, because one address may serve
            // several masters. An address that no entry lists changes nothing.
            var ls = _slaveConn.Where(b => b.Slaves.Any(a => a.SlaveIP == slave));
            lock (lockObj)
            {
                foreach (var item in ls)
                {
                    DbSlave DbSlave = item.Slaves.Find(a => a.SlaveIP == slave);
                    DbSlave.IsUP = false;
                }
            }
        }

        /// <summary>
        /// The check is made before and again after taking lockObj, so concurrent first callers
        /// build the list only once.
        /// </summary>
        public static List<DbSlaveConfig> GetDbSlaveConfig()
        {
            if (_slaveConn == null)
            {
                lock (lockObj)
                {
                    try
                    {
                        if (_slaveConn == null)
                        {
                            var dict = AllevikFrameWorkCoreConfig.GetDbSlaveConfigInXml();

                            LogEx.LogInfoByTransactionId("获取到从库信息：" + dict.ToJson(), ConstTransactionId);
                            var list = new List<DbSlaveConfig>();

                            foreach (KeyValuePair<string, List<string>> item in dict)
                            {
                                // Each settings key is read as "name,type,masterAddress". A key
                                // with fewer than three comma-separated parts throws here; the
                                // catch below logs that error and rethrows it.
                                string[] key = item.Key.Split(',');
                                DbSlaveConfig config = new DbSlaveConfig()
                                {
                                    DbName = key[0],
                                    DbType = key[1],
                                    MasterIP = key[2],
                                };

                                foreach (var slaveIP in item.Value)
                                {
                                    // Every replica starts out marked up.
                                    config.Slaves.Add(new DbSlave() { IsUP = true, SlaveIP = slaveIP.ToString() });
                                }
                                list.Add(config);
                            }

                            // The field is assigned only once the list is complete, so readers
                            // outside the lock never see a half-built list.
                            _slaveConn = list;
                            LogEx.LogInfoByTransactionId("初始化完成：" + _slaveConn.ToJson(), ConstTransactionId);

                            //每分钟检测宕机的从库队列，检测并从新加入可用连接
                            sysTimer = new System.Timers.Timer(60000)
                            {
                                Enabled = true,
                            };
                            sysTimer.Elapsed += sysTimer_Elapsed;
                            sysTimer.Start();
                        }

                    }
                    catch (Exception ex)
                    {
                        LogEx.LogError(ex);
                        LogEx.LogInfoByTransactionId("初始化报错：" + ex.Message + "详细信息见TransactionId:" + LogEx.GetTransactionId(), ConstTransactionId);
                        // After a failure _slaveConn stays null, so the next call tries the load
                        // again.
                        throw ex;
                    }
                    finally
                    {
                        LogEx.LogInfoByTransactionId("初始化读写分离配置完毕", ConstTransactionId);
                    }
                }
            }
            return _slaveConn;
        }

        public static void SetAllowToSlave()
        {
            SlaveDbScope.SetAllowToSlave();
        }

        /// <summary>
        /// True only when the current call context has allowed replicas through SlaveDbScope, the
        /// map has an entry for this master, and at least one of its replicas is up.
        /// GetDbSlaveConfig is called first so the map is loaded. Any exception, including a failed
        /// load, is logged and answered with false, which routes the command to the master.
        /// </summary>
        public static bool IsAllowToSlave(string master)
        {
            try
            {
                var _slaveConnTemp = GetDbSlaveConfig();
                /*静态属性 && 当前Master&slaveIP存在 && 当前斯雷夫UP状态为TRUE */
                return
                SlaveDbScope.IsAllowToSlave() &&
                _slaveConn != null &&
                _slaveConn.Count > 0 &&
                _slaveConn.Any(a => a.MasterIP == master) &&
                _slaveConn.Find(a => a.MasterIP == master).Slaves.Any(a => a.IsUP == true);
            }
            catch (Exception err)
            {
                LogEx.LogError(err);
                LogEx.LogError("IsAllowToSlave Check Error " + _slaveConn.ToJson());
                return false;
            }
        }

        /// <summary>
        /// True when the map is empty, when the address is a configured master, or when it is not
        /// any configured replica; only a known replica address gives false. Example: for master A
        /// with replica B, IsMaster(B) is false, while IsMaster(A) and IsMaster(C) are true. An
        /// error answers true, so callers leave the connection where it is.
        /// </summary>
        public static bool IsMaster(string ip)
        {
            try
            {
                var _slaveConnTemp = GetDbSlaveConfig();

                /*无从库配置 || 当前IP为MASTER || 当前IP不在从库中 */
                return !(_slaveConn.Any() && !_slaveConn.Any(a => a.MasterIP == ip))
                    || _slaveConn.All(a => a.Slaves.All(c => c.SlaveIP != ip));
            }
            catch (Exception err)
            {
                LogEx.LogError(err);
                LogEx.LogError("IsMaster Check Error " + _slaveConn.ToJson());
                return true;
            }
        }

        /// <summary>
        /// isOuterInvoke true is for callers outside the interceptor: the switch is refused unless
        /// replicas are allowed for this connection and the text is not insert, update or delete.
        /// The interceptor passes false because ChangeToSlave has already checked.
        /// </summary>
        public static void SwitchToSlaveConn(DbCommand command, bool isOuterInvoke = false)
        {
            // 如果是外部（即，非AOP）调用，且采用不安全方式切换，那么必须允许切换到从库；如果是内部（即，AOP）调用，将忽略以下判断
            if (isOuterInvoke)
            {
                //判断： 1. 允许切换到从库；2. 安全方式
                if (!MasterSlaveDBManager.IsAllowToSlave(command.Connection.DataSource) ||
                    (SqlStringHelp.IsDMLSql(command.CommandText.ToLower()))
                   )
                {
                    return;
                }
            }

            //获取数据上下文连接
            DbConnection cmdConn = command.Connection;
            //保存主库链接
            var masterConn = cmdConn.ConnectionString;

            //查询从库IP
            String slaveIP = MasterSlaveDBManager.GetSlaveIP(cmdConn);

            LogEx.LogDebug("切换连接, 关闭主库连接" + cmdConn.DataSource + ",切换到从库" + slaveIP + ",执行SQL:" + command.CommandText);

            //关闭当前的Master链接
            cmdConn.Close();
            //修改即将连接的IP地址，切换IP
            cmdConn.ConnectionString = cmdConn.ConnectionString.Replace(cmdConn.DataSource, slaveIP);

            // If the replica cannot be opened, it is marked down, the saved master connection
            // string is restored and the connection is reopened on the master, so the command
            // still runs. An error while reopening the master propagates to the caller.
            try
            {
                //打开连接
                cmdConn.Open();
            }
            catch (Exception ex)
            {
                //将从库IP,移出从库集合
                MasterSlaveDBManager.SetBadConn(slaveIP);
                //恢复主库
                cmdConn.ConnectionString = masterConn;
                //重连
                cmdConn.Open();
                LogEx.LogError(ex);
            }
        }

        internal static void SwitchToMasterConn(DbCommand command)
        {
            SwitchToMasterConn(command.Connection);
        }

        /// <summary>
        /// The connection ends up open on the master whether or not it was open on entry.
        /// GetMasterIP throws if the current address is not a configured replica.
        /// </summary>
        internal static void SwitchToMasterConn(DbConnection conn)
        {
            //如果连接已打开
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
            string masterIP = MasterSlaveDBManager.GetMasterIP(conn);
            // Replace swaps every occurrence of the current address text inside the connection
            // string.
            conn.ConnectionString = conn.ConnectionString.Replace(conn.DataSource, masterIP);
            conn.Open();
        }
    }
}
