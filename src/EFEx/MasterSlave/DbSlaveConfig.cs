/*
 * Holds one master database entry from the read/write split settings, together with its replica
 * addresses and their up/down flags, which MasterSlaveDBManager reads and updates.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    public class DbSlaveConfig
    {
        public DbSlaveConfig()
        {
            Slaves = new List<DbSlave>();
        }

        //指定SlaveConn后，为该类实例指定的db名称
        public string DbName { get; set; }

        //指定数据库类型
        public string DbType { get; set; }

        //指定为Master指定的链接
        public string ConnectionString { get; set; }
        /// <summary>
        /// Compared with DbConnection.DataSource to find this entry, and replaced by a replica
        /// address inside the connection string.
        /// </summary>
        public string MasterIP { get; set; }
        public List<DbSlave> Slaves { get; set; }
    }

    public class DbSlave
    {
        public string SlaveIP { get; set; }
        /// <summary>
        /// Cleared when opening the replica fails, and set again by the timer probe.
        /// </summary>
        public bool IsUP { get; set; }
    }
}
