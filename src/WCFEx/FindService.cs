/*
 * Holds a process-wide default service timeout and a pool of returned open services keyed by their
 * address.
 */
using System;
using System.Collections.Concurrent;

namespace Allevik.FrameWorkCore.WCFEx
{
    /// <summary>
    /// 服务查找：超时时间由AllevikServices的Timeout配置，交回的已打开服务按地址保存
    /// </summary>
    public static class FindService
    {
        /// <summary>
        /// 服务超时时间，默认1分钟
        /// </summary>
        public static TimeSpan timeout = TimeSpan.FromMinutes(1);

        private static readonly ConcurrentDictionary<string, IServiceInfo> services = new ConcurrentDictionary<string, IServiceInfo>();

        /// <summary>
        /// 交回一个仍打开的服务，按地址保存
        /// </summary>
        public static void Release(IServiceInfo serviceInfo, string url)
        {
            // The indexer set overwrites, so a second release for the same url replaces the
            // earlier entry.
            services[url] = serviceInfo;
        }
    }
}
