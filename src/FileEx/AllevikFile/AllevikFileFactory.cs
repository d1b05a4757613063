/*
 * Hands out file clients by ClientType and reuses pooled idle ones when UseConnectPool is set;
 * DisposeClient returns a client to the pool bucket for the same ClientInfo. Both paths go through
 * getBag, so the bucket key has to match between taking a client and returning it.
 */
using System;
using System.Collections.Concurrent;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    /// <summary>
    /// 按ClientType创建文件客户端；UseConnectPool时先从连接池取仍连接着的空闲客户端，释放时放回连接池
    /// </summary>
    internal static class AllevikFileFactory
    {
        /// <summary>
        /// Idle clients per ClientInfo.Key, with Ip less the ":port" the client strips, + RootFoler (Key leaves the root folder out).
        /// </summary>
        private static readonly ConcurrentDictionary<string, ConcurrentBag<IAllevikFileClient>> pool = new ConcurrentDictionary<string, ConcurrentBag<IAllevikFileClient>>();

        public static IAllevikFileClient GetFtpClient(ClientInfo info)
        {
            if (info.UseConnectPool)
            {
                IAllevikFileClient client;
                var bag = getBag(info);
                // Keeps taking until a connected client turns up or the bag is empty; an empty bag
                // falls through to creating a new client.
                while (bag.TryTake(out client))
                {
                    if (client.IsConnected())
                        return client;
                    // A dropped connection is closed, not reused.
                    client.Dispose();
                }
            }
            switch (info.ClientType)
            {
                case FileClientType.Ftp:
                case FileClientType.Ftps:
                    return new QtFtpClient(info);
                case FileClientType.Sftp:
                    return new QtSftpClient(info);
                case FileClientType.AliyunOss:
                    return new AliyunOssClient(info);
                // LocalDir, and any value outside the enum, ends here and throws.
                default:
                    throw new NotSupportedException("不支持的文件客户端类型:" + info.ClientType);
            }
        }

        /// <summary>
        /// 把客户端放回连接池
        /// </summary>
        public static void DisposeClient(IAllevikFileClient client, ClientInfo info)
        {
            getBag(info).Add(client);
        }

        private static ConcurrentBag<IAllevikFileClient> getBag(ClientInfo info)
        {
            // Example: Ip "host:22" is replaced by "host" inside Key, and RootFoler is appended;
            // splitting an Ip with no colon keeps it whole.
            return pool.GetOrAdd(info.Key.Replace(info.Ip, info.Ip.Split(':')[0]) + info.RootFoler, k => new ConcurrentBag<IAllevikFileClient>());
        }
    }
}
