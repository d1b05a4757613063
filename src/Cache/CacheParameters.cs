/*
 * Holds connection-pool, socket timeout and maintenance settings for a cache client. Each setting
 * has a default assigned in the constructor.
 */
namespace Allevik.FrameWorkCore.Cache
{
    public class CacheParameters
    {
        /// <summary>
        /// By default the pool starts with 3 connections, with a minimum of 3 and a maximum of 5,
        /// failover turned on and Nagle turned off.
        /// </summary>
        public CacheParameters()
        {
            this.InitConnections = 3;
            this.MinConnections = 3;
            this.MaxConnections = 5;
            this.SocketConnectTimeout = 1;
            this.SocketTimeout = 1;
            this.MaintenanceSleep = 30;
            this.Failover = true;
            this.Nagle = false;
        }
        public int InitConnections { get; set; }
        public int MinConnections { get; set; }
        public int MaxConnections { get; set; }

        public int SocketConnectTimeout { get; set; }

        public int SocketTimeout { get; set; }

        public int MaintenanceSleep { get; set; }

        public bool Failover { get; set; }

        public bool Nagle { get; set; }



    }
}
