/*
 * Holds database connection entries read from the ConnectionStrings section and looks them up by
 * name, ignoring case.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 数据库相关配置
    /// </summary>
    public class DbInfo
    {
        public String Name { get; set; }

        public String ConnectionString { get; set; }

        public String ProviderName { get; set; }


    }

    /// <summary>
    /// 帮助初始化
    /// </summary>
    public class DbInfos
    {

        /// <summary>
        /// 赋值
        /// </summary>
        private static Dictionary<string, DbInfo> dbInfos = null;

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="config"></param>
        internal DbInfos(ConfigurationExtension config)
        {
            // The dictionary is static, so each new DbInfos replaces the entries seen by every
            // instance; names are lower-cased as keys, and two entries whose names differ only in
            // case make Add throw.
            dbInfos = new Dictionary<string, DbInfo>();
            var infs = config.GetConfigSession<List<DbInfo>>("ConnectionStrings");
            infs?.ForEach(c =>
            {
                dbInfos.Add(c.Name.ToLower(), c);
            });
        }


        public DbInfo this[string name]
        {
            get
            {
                // Lookup lower-cases too, so "Main" finds an entry named "MAIN"; an unknown name
                // returns null.
                if (dbInfos.ContainsKey(name.ToLower()))
                    return dbInfos[name.ToLower()];
                return null;
            }
        }

    }
}
