/*
 * Holds one configured Node: its Name and the RedisServer entries built from its Server elements.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Redis
{
    /// <summary>
    /// 一组Redis服务器（配置中的一个Node），按名称（NodeName）取用
    /// </summary>
    public class RedisNode
    {
        public string Name { set; get; }
        public List<RedisServer> Servers { set; get; }
    }
}
