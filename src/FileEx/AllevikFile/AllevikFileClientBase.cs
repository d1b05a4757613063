/*
 * Abstract base for file-storage clients that normalises connection settings and builds remote and
 * local paths. The constructor rejects an empty Ip and, for every type except AliyunOss, splits a
 * "host:port" string into Ip and Port before keeping the ClientInfo. Subclasses supply Connect,
 * Disconnect, KeepAlive and Charset. At the end of an operation, RelaseDispose uses them either to
 * hand the client back to AllevikFileFactory for pooling or to disconnect it.
 */
using System;
using System.IO;
using System.Text;
using Allevik.FrameWorkCore.Log;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    abstract class AllevikFileClientBase
    {
        private ClientInfo _clientInfo;
        private bool isError;
        protected abstract System.Text.Encoding Charset { get; }
        protected abstract void Connect(bool isReConnection);
        protected  abstract void Disconnect();
        protected abstract bool KeepAlive();
        protected ClientInfo ClientInfo
        {
            get
            {
                return _clientInfo;
            }
        }

        /// <summary>
        /// Public flag read by RelaseDispose; when true, the connection is closed instead of being
        /// returned to the pool.
        /// </summary>
        public bool IsError { get; set; }

        public AllevikFileClientBase(ClientInfo client)
        {
            // An empty Ip is logged and then thrown, so no client is built without an address.
            if (string.IsNullOrEmpty(client.Ip))
            {
                string errorMsg = "ftp Ip 为空，请检查ftp的配置";
                LogEx.LogInfo(errorMsg);
                throw new Exception(errorMsg);
            }

            if (client.ClientType != FileClientType.AliyunOss)
            {
                if (client.Ip.IndexOf(":") > -1)
                {
                    string[] ipAry = client.Ip.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    client.Ip = ipAry[0];
                    if(ipAry.Length>1)
                    {
                        int i = 0;
                        if (int.TryParse(ipAry[1],out i))
                            client.Port = i;
                    }
                }
            }
            _clientInfo = client;
        }

        /// <summary>
        /// The Ftp, Oss and local helpers only fix the client type passed to CombineBasePath.
        /// </summary>
        protected string CombineFtpPath(string forlder, string fileName)
        {
            return CombineBasePath(forlder, fileName, FileClientType.Ftp);
        }

        protected string CombineAliyunOssPath(string forlder, string fileName)
        {
            return CombineBasePath(forlder, fileName, FileClientType.AliyunOss);
        }
        /// <summary>
        /// LocalDir joins with the system separator and every other type with "/". An empty folder returns fileName
        /// alone, and both empty give "". Ftp also gets a leading separator: ("a", "/b.txt") gives
        /// "/a/b.txt" for Ftp and "a/b.txt" for Oss.
        /// </summary>
        public static string CombineBasePath(string forlder, string fileName, FileClientType clientType)
        {
            string splitChar = Path.DirectorySeparatorChar.ToString();
            if(clientType!=FileClientType.LocalDir)
                splitChar = "/";

            if (string.IsNullOrEmpty(forlder) && string.IsNullOrEmpty(fileName))
                return string.Empty;
            else if (string.IsNullOrEmpty(forlder))
                return fileName;
            else
            {
                if (!forlder.EndsWith(splitChar))
                    forlder += splitChar;
                if(clientType ==FileClientType.Ftp)
                {
                    if (!forlder.StartsWith(splitChar))
                        forlder = splitChar + forlder;
                }
                // Only one leading separator is stripped, so "//b.txt" with folder "a" gives
                // "a//b.txt" for Oss and "/a//b.txt" for Ftp.
                if (fileName.StartsWith(splitChar))
                    fileName = fileName.Substring(splitChar.Length, fileName.Length - splitChar.Length);
                return string.Format("{0}{1}", forlder, fileName);
            }
        }

        protected string CombineLocalPath(string folder, string fileName)
        {
            return CombineBasePath(folder, fileName, FileClientType.LocalDir);
        }




        /// <summary>
        /// With pooling on, a client that has not flagged IsError and still passes KeepAlive goes
        /// back to the factory for reuse. Otherwise, or with pooling off, it is disconnected, so
        /// setting IsError after a failure keeps a broken connection out of the pool.
        /// </summary>
        protected void RelaseDispose()
        {
            if(this.ClientInfo.UseConnectPool)
            {
                if (!IsError &&  KeepAlive())
                {
                    var client = this as IAllevikFileClient;
                    AllevikFileFactory.DisposeClient(client, this.ClientInfo);
                }
                else
                    Disconnect();
            }
            else
            {
                Disconnect();
            }
        }

    }
}
