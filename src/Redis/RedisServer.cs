/*
 * Holds the connection settings for one Redis server as plain get-set properties, with no defaults
 * or validation of its own.
 */
namespace Allevik.FrameWorkCore.Redis
{
    public class RedisServer
    {
        public RedisNode Node { set;get; }
        public int Pool { set;get; }
        public int DbIndex { set; get; }
        public bool IsMaster { set; get; }
        public string Server { set; get; }
        public int Port { set; get; }
        public bool AllowAdmin { set; get; }
        public int ConnectTimeout { set; get; }
        public bool Ssl { set; get; }
        public string Pwd { set; get; }
    }
}
