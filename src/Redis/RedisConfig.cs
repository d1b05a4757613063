/*
 * Loads the named Redis server groups from the framework config XML once and keeps them in a
 * static dictionary keyed by Node name. Initlize builds the whole dictionary under a lock before
 * publishing it. GetNode calls Initlize first, so callers need no separate setup, and the config
 * is not read again after the first load.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Allevik.FrameWorkCore.Redis
{
    /// <summary>
    /// 读取Allevik.FrameWorkCore.Config中的RedisConfig节点：
    /// &lt;RedisConfig&gt;&lt;Node Name="default"&gt;&lt;Server Server="127.0.0.1" Port="6379" Pwd="" DbIndex="0" Pool="1"/&gt;&lt;/Node&gt;&lt;/RedisConfig&gt;
    /// </summary>
    public static class RedisConfig
    {
        private static readonly object lockObj = new object();
        /// <summary>
        /// Stays null until loading finishes; once it is non-null it holds the complete dictionary.
        /// </summary>
        private static Dictionary<string, RedisNode> _nodes;

        /// <summary>
        /// 初始化redis配置（只读取一次）
        /// </summary>
        public static void Initlize()
        {
            if (_nodes != null)
            {
                return;
            }
            lock (lockObj)
            {
                // Checked again inside the lock because another thread may have finished loading
                // while this one waited.
                if (_nodes != null)
                {
                    return;
                }
                var nodes = new Dictionary<string, RedisNode>();
                var root = AllevikFrameWorkCoreConfig.GetConfigXElement().Element("RedisConfig");
                if (root != null)
                {
                    foreach (var nodeEle in root.Elements("Node"))
                    {
                        var node = new RedisNode() { Name = (string)nodeEle.Attribute("Name"), Servers = new List<RedisServer>() };
                        foreach (var ele in nodeEle.Elements("Server"))
                        {
                            // Missing attributes take the defaults below; an attribute whose text
                            // doesn't parse as int or bool makes the cast throw FormatException.
                            node.Servers.Add(new RedisServer()
                            {
                                Node = node,
                                Server = (string)ele.Attribute("Server"),
                                Port = (int?)ele.Attribute("Port") ?? 6379,
                                Pwd = (string)ele.Attribute("Pwd"),
                                DbIndex = (int?)ele.Attribute("DbIndex") ?? 0,
                                IsMaster = (bool?)ele.Attribute("IsMaster") ?? true,
                                Pool = (int?)ele.Attribute("Pool") ?? 1,
                                AllowAdmin = (bool?)ele.Attribute("AllowAdmin") ?? false,
                                ConnectTimeout = (int?)ele.Attribute("ConnectTimeout") ?? 5000,
                                Ssl = (bool?)ele.Attribute("Ssl") ?? false
                            });
                        }
                        // A repeated Name replaces the earlier node.
                        nodes[node.Name] = node;
                    }
                }
                _nodes = nodes;
            }
        }

        /// <summary>
        /// 按名称取节点，未配置则抛出异常
        /// </summary>
        internal static RedisNode GetNode(string nodeName)
        {
            Initlize();
            RedisNode node;
            // A node with no Server elements counts as unconfigured, so callers can rely on
            // Servers[0] existing.
            if (!_nodes.TryGetValue(nodeName, out node) || node.Servers.Count == 0)
            {
                throw new Exception("RedisConfig中未配置节点:" + nodeName);
            }
            return node;
        }
    }
}
