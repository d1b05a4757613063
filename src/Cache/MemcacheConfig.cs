/*
 * Reads cache settings from the framework's XML configuration element: the server list, connection
 * pool parameters, table dependency lists and a poll interval. Each method walks the children of
 * the MemcacheConfig element. When the sections are absent, the results are an empty list, a
 * default CacheParameters, or 10000.
 */
using System.Collections.Generic;
using System.Linq;

namespace Allevik.FrameWorkCore.Cache
{
    public class MemcacheConfig
    {
        /// <summary>
        /// 取Memcache服务器列表
        /// </summary>
        /// <returns>Memcache服务器列表</returns>
        public static List<string> GetServerList()
        {
            // Filled from the CacheServer children of CacheServerList; stays empty when that
            // section is missing.
            List<string> serverString = new List<string>();
            var doc = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (doc != null && doc.Element("MemcacheConfig") != null &&
                doc.Element("MemcacheConfig").Element("CacheServerList") != null &&
                doc.Element("MemcacheConfig").Element("CacheServerList").Elements("CacheServer") != null)
            {
                var eles =
                    from ele in
                        doc.Element("MemcacheConfig").Element("CacheServerList").Elements("CacheServer")
                    select ele;
                foreach (var ele in eles)
                {
                    // Each entry is ip + ":" + port. Both attributes are required, because reading
                    // .Value on a missing attribute throws NullReferenceException.
                    serverString.Add(ele.Attribute("ip").Value + ":" + ele.Attribute("port").Value);
                }
            }
            return serverString;
        }

        internal static CacheParameters GetCacheParameters()
        {
            // The attributes are read from CacheServerList itself; any attribute that is absent
            // leaves the CacheParameters default unchanged.
            CacheParameters parameters = new CacheParameters();
            var doc = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (doc != null && doc.Element("MemcacheConfig") != null &&
                doc.Element("MemcacheConfig").Element("CacheServerList") != null &&
                doc.Element("MemcacheConfig").Element("CacheServerList").Elements("CacheServer") != null)
            {
                var ele = doc.Element("MemcacheConfig").Element("CacheServerList");
                if (ele.Attribute("InitConnections") != null)
                {
                    // Convert.ToInt32 throws FormatException when the attribute text is not an
                    // integer.
                    parameters.InitConnections = System.Convert.ToInt32(ele.Attribute("InitConnections").Value);
                }
                if (ele.Attribute("MinConnections") != null)
                {
                    parameters.MinConnections = System.Convert.ToInt32(ele.Attribute("MinConnections").Value);
                }
                if (ele.Attribute("MaxConnections") != null)
                {
                    parameters.MaxConnections = System.Convert.ToInt32(ele.Attribute("MaxConnections").Value);
                }
                if (ele.Attribute("SocketConnectTimeout") != null)
                {
                    parameters.SocketConnectTimeout = System.Convert.ToInt32(ele.Attribute("SocketConnectTimeout").Value);
                }
                if (ele.Attribute("SocketTimeout") != null)
                {
                    parameters.SocketTimeout = System.Convert.ToInt32(ele.Attribute("SocketTimeout").Value);
                }
                if (ele.Attribute("MaintenanceSleep") != null)
                {
                    parameters.MaintenanceSleep = System.Convert.ToInt32(ele.Attribute("MaintenanceSleep").Value);
                }
                if (ele.Attribute("Failover") != null)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case; other text
                    // throws FormatException.
                    parameters.Failover = System.Convert.ToBoolean(ele.Attribute("Failover").Value);
                }
                if (ele.Attribute("Nagle") != null)
                {
                    parameters.Nagle = System.Convert.ToBoolean(ele.Attribute("Nagle").Value);
                }
            }
            return parameters;
        }

        internal static List<SqlDepencyConfig> GetSqlDepencyConfig()
        {
            // Each Depency element gives one entry with a ConnectionName and the values of its
            // Table children.
            List<SqlDepencyConfig> dcList = new List<SqlDepencyConfig>();
            var doc = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (doc.Element("MemcacheConfig") != null && doc.Element("MemcacheConfig").Element("DepencyList") != null && doc.Element("MemcacheConfig").Element("DepencyList").Elements("Depency") != null)
            {
                var eles =
                    from ele in
                        doc.Element("MemcacheConfig").Element("DepencyList").Elements("Depency")
                    select ele;
                foreach (var ele in eles)
                {
                    SqlDepencyConfig tmpDepency = new SqlDepencyConfig();
                    // Every Depency must contain ConnectionName and Tables elements, because
                    // .Value or .Elements on a missing element throws NullReferenceException.
                    tmpDepency.ConnectionName = ele.Element("ConnectionName").Value;
                    tmpDepency.Tables = new List<string>();
                    var tmpEle = from el in ele.Element("Tables").Elements("Table")
                                 select el;
                    foreach (var el in tmpEle)
                    {
                        tmpDepency.Tables.Add(el.Value);
                    }
                    dcList.Add(tmpDepency);
                }
            }
            return dcList;
        }

        /// <summary>
        /// 获取缓存轮询时间
        /// MemcacheConfig-DepencyList节点中的属性pollTime
        /// </summary>
        /// <returns></returns>
        public static int GetPollTime()
        {
            var doc = AllevikFrameWorkCoreConfig.GetConfigXElement();
            // Reads the pollTime attribute of DepencyList as an integer; when the attribute is
            // absent, 10000 is returned.
            if (doc.Element("MemcacheConfig") != null && doc.Element("MemcacheConfig").Element("DepencyList") != null && doc.Element("MemcacheConfig").Element("DepencyList").Attribute("pollTime") != null)
            {
                string tmpTime = doc.Element("MemcacheConfig").Element("DepencyList").Attribute("pollTime").Value;
                return System.Convert.ToInt32(tmpTime);
            }
            return 10000;
        }

    }
}
