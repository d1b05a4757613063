/*
 * Works with files on an FTP or FTPS server through FluentFTP. The constructor rejects port 0 and
 * connects at once. Connect builds a fresh FtpClient from ClientInfo each time it runs, so
 * encryption, timeouts, certificates and the validation handler are applied again. Each operation
 * roots its path under RootFoler with CombineFtpPath, and each failure is wrapped for the log,
 * sets IsError and rethrows the caught exception. Uploads create a missing target folder first and
 * overwrite an existing file.
 */
using System;
using System.Net;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Security.Authentication;


using Allevik.FrameWorkCore.Log;


namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class QtFtpClient : AllevikFileClientBase, IAllevikFileClient,IDisposable
    {
        private FluentFTP.FtpClient ftpClient;
        /// <summary>
        /// An empty collection created in the constructor; Connect adds it to every new FluentFTP
        /// client, so it must exist before the first Connect.
        /// </summary>
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2Collection _certificates ;

        public QtFtpClient(ClientInfo client) : base(client)
        {
            // Port 0 is refused before any connection attempt; the message is logged at info level
            // and thrown.
            if (client.Port == 0)
            {
                string error = "ftp Port 为0，请检查ftp的配置";
                LogEx.LogInfo(error);
                throw new Exception(error);
            }
            _certificates = new System.Security.Cryptography.X509Certificates.X509Certificate2Collection();
            Connect(false);
        }
        protected override System.Text.Encoding Charset
        {
            get
            {
                // UTF-8 is used when the FluentFTP client lists the UTF8 capability, and the
                // platform default encoding otherwise. Connect reads this after assigning
                // ftpClient but before calling ftpClient.Connect().
                return this.ftpClient.HasFeature(FluentFTP.FtpCapability.UTF8) ? System.Text.Encoding.UTF8 : System.Text.Encoding.Default;
            }
        }

        public bool CreateFolder(string dir)
        {
            try
            {
                // The folder is rooted under RootFoler, the same way as every other path in this
                // class.
                string tem = CombineFtpPath(this.ClientInfo.RootFoler, dir);
                ftpClient.CreateDirectory(tem);
                return true;
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("QtFtpClient.CreateFolder.Error", ex));
                IsError = true;
                throw ex;
            }
        }

        public bool Delete(string remoteFolder, string fileName)
        {
            try
            {
                string tem = CombineFtpPath(CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder), fileName);
                // A missing file is reported as an exception with its rooted path, then logged and
                // rethrown by the catch below.
                if (!ftpClient.FileExists(tem))
                {
                    throw new Exception(string.Format("文件{0}不存在", tem));
                }
                ftpClient.DeleteFile(tem);
                return true;
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("QtFtpClient.Delete.Error", ex));
                IsError = true;
                throw ex;
            }
        }

        public Stream DownLoad(string remoteFolder, string remoteName)
        {
            try
            {
                string tem = CombineFtpPath(CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder), remoteName);
                var stream =  new MemoryStream();
                // A failed transfer that does not throw returns null instead of a stream, so
                // callers must check for null; on success the buffer is rewound to the start.
                if (ftpClient.Download(stream, tem))
                {
                    stream.Position=0;
                    return stream;                
                }
                return null;
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("QtFtpClient.DownLoad.Error", ex));
                IsError = true;
                throw ex;
            }
        }

        public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            try
            {
                string tem = CombineFtpPath(CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder), remoteName);
                // The local file takes remoteName inside localFolder; only FtpStatus.Success
                // counts as true, so Skipped or Failed give false.
                return ftpClient.DownloadFile(CombineLocalPath(localFolder, remoteName),tem) == FluentFTP.FtpStatus.Success;
            }
            catch (Exception ex)
            {
                // An exception whose message contains "Transfer OK" is treated as success and is
                // neither logged nor flagged in IsError.
                if (ex.Message.IndexOf("Transfer OK") > -1)
                {
                    return true;
                }
                LogEx.LogError(new Exception("QtFtpClient.DownLoad.Error", ex));
                IsError = true;
                throw ex;
            }
        }



        public FileStruct[] GetFiles(string dir)
        {
            try
            {
                string tem = CombineFtpPath(this.ClientInfo.RootFoler, dir);
                // The message names dir as given, not the rooted path.
                if (!ftpClient.DirectoryExists(tem)) { throw new Exception(string.Format("路径:{0}不存在",dir)); }

                // The full listing gives each entry's type and modify time along with its name.
                var items = ftpClient.GetListing(tem);
                // A null or empty listing gives null rather than an empty array; links and other
                // entry types are dropped before each item is mapped.
                return items == null || items.Length < 1 ? null : items.Where(a => a.Type == FluentFTP.FtpFileSystemObjectType.Directory || a.Type == FluentFTP.FtpFileSystemObjectType.File).Select(x => getFileStruct(x)).ToArray();

            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("QtFtpClient.GetFiles.Error", ex));
                IsError = true;
                throw ex;
            }

        }

        private FileStruct getFileStruct(FluentFTP.FtpListItem item)
        {
            // A Name holding MLSD-style facts joined by ';', e.g. "type=file;modify=20230115083000;
            // a.txt", is parsed; a plain name, which may hold ';', is kept whole.
            string[] facts = item.Name.IndexOf('=') < 0 ? new string[0] : item.Name.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            // The listing item's own fields come first; any facts parsed below replace
            // IsDirectory, CreateTime and Name.
            var fileStruct = new FileStruct()
            {
                Name = item.Name,
                CreateTime = item.Modified,
                IsDirectory = item.Type == FluentFTP.FtpFileSystemObjectType.Directory,
                Group = item.RawGroup,
                Owner = item.RawOwner
            };
            foreach (string fact in facts)
            {
                string tem = fact.Trim();
                if (tem.StartsWith("type="))
                {
                    // Only "dir" counts as a directory, so other type values such as "cdir" or
                    // "pdir" give false.
                    fileStruct.IsDirectory = tem.Replace("type=", "") == "dir";
                }
                else if (tem.StartsWith("modify="))
                {
                    string modify = tem.Replace("modify=", "");
                    // Inserts are applied from the right so earlier indices stay valid:
                    // "YYYYMMDDhhmmss" becomes "YYYY-MM-DD hh:mm:ss". A value shorter than 12
                    // characters makes Insert throw, and GetFiles logs and rethrows that.
                    modify = modify.Insert(12, ":").Insert(10, ":").Insert(8, " ").Insert(6, "-").Insert(4, "-");
                    // DateTime.TryParse overwrites CreateTime even on failure, leaving
                    // DateTime.MinValue in place of the listing's time.
                    DateTime.TryParse(modify, out fileStruct.CreateTime);
                }
                else if (tem.IndexOf("=") < 0)
                {
                    // A fact with no '=' is the entry's name, already trimmed.
                    fileStruct.Name = tem;
                }
            }
            return fileStruct;
        }


        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            try
            {
                string rFolder = CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder);
                // The target folder is created if missing. The final true lets FluentFTP create
                // remote directories itself, and Overwrite replaces an existing file; only Success
                // counts as true.
                if (!ftpClient.DirectoryExists(rFolder)) ftpClient.CreateDirectory(rFolder);
                return ftpClient.Upload(fileStream, CombineFtpPath(rFolder, remoteName), FluentFTP.FtpRemoteExists.Overwrite, true) == FluentFTP.FtpStatus.Success;
                 
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("QtFtpClient.UpLoad(Stream fileStream, string remotePath).Error", ex));
                IsError = true;
                throw ex;
            }
        }

        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder)
        {
            try
            {
                // The local file is checked first so a missing one gets a clear message.
                if (!File.Exists(localFilePath)) { throw new Exception("要上传的文件不存在:" + localFilePath); }
                string rFolder = CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder);
                if (!ftpClient.DirectoryExists(rFolder)) ftpClient.CreateDirectory(rFolder);
                // UploadFile's status is not checked, so any call that does not throw returns
                // true.
                ftpClient.UploadFile(localFilePath, CombineFtpPath(rFolder, remoteName), FluentFTP.FtpRemoteExists.Overwrite, true);
                return true;
            }
            catch (Exception ex)
            {
                LogEx.LogError(new Exception("QtFtpClient.UpLoad.Error", ex));
                IsError = true;
                throw ex;
            }
        }



        protected override void Connect(bool isReConnection)
        {
            var credential = new NetworkCredential(this.ClientInfo.UserName, this.ClientInfo.PassWord);


            ftpClient = new FluentFTP.FtpClient(this.ClientInfo.Ip, this.ClientInfo.Port, credential);

            ftpClient.ClientCertificates.AddRange(_certificates);
            if (this.ClientInfo.ClientType == FileClientType.Ftps)
            {
                // Only Ftps gets these protocols and the certificate check; plain Ftp gets
                // neither.
                ftpClient.SslProtocols = SslProtocols.Default | SslProtocols.Tls11 | SslProtocols.Tls12;
                ftpClient.ValidateCertificate += FtpClient_ValidateCertificate;
            }

            // EncryptionMode comes from the SslTslNone setting for every client type, not only
            // Ftps.
            ftpClient.EncryptionMode = Allevik.FrameWorkCore.FileEx.AllevikFile.FtpEncryptionModeParser.Parser(this.ClientInfo.SslTslNone);

            // Data connection mode, poll interval and every timeout are copied from ClientInfo
            // each time the client is rebuilt.
            ftpClient.DataConnectionType = this.ClientInfo.ConnectionType;
            ftpClient.SocketPollInterval = this.ClientInfo.SocketPollInterval;
            ftpClient.ConnectTimeout = this.ClientInfo.ConnectTimeout;
            ftpClient.ReadTimeout = this.ClientInfo.ReadTimeout;
            ftpClient.DataConnectionConnectTimeout = this.ClientInfo.DataConnectionConnectTimeout;
            ftpClient.DataConnectionReadTimeout = this.ClientInfo.DataConnectionReadTimeout;

            ftpClient.Encoding = Charset;


        

            try
            {
                ftpClient.Connect();
            }
            catch (AuthenticationException aEx) when (aEx.Message.StartsWith("The remote certificate is invalid"))
            {
                IsError = true;
                throw new Exception(aEx.Message, aEx);
            }
            catch (FluentFTP.FtpCommandException ftpEx)
            {
                IsError = true;
                // A server command failure becomes an AuthenticationException whose inner
                // exception is ftpEx's own inner exception, not ftpEx itself.
                throw new AuthenticationException(ftpEx.Message, ftpEx.InnerException);
            }
            catch (Exception ex)
            {
                IsError = true;
                throw ex;
            }
        }

        private void FtpClient_ValidateCertificate(FluentFTP.FtpClient control, FluentFTP.FtpSslValidationEventArgs e)
        {
            // The certificate is accepted only when SslPolicyErrors is None.
            if (e.PolicyErrors == System.Net.Security.SslPolicyErrors.None)
                e.Accept = true;
            else
                e.Accept = false;
        }

        protected override void Disconnect()
        {
            try
            {
                // Errors are logged and swallowed here, so closing a broken connection does not
                // throw.
                ftpClient.Disconnect();
                ftpClient.Dispose();
            }
            catch (Exception ex)
            {
                IsError = true;
                LogEx.LogError(new Exception("QtFtpClient.Disconnect.Error", ex));
            }
        }

        public bool IsConnected()
        {
            return KeepAlive();
        }

        public void Dispose()
        {
            RelaseDispose();

        }

        protected override bool KeepAlive()
        {
            try
            {
                // A NOOP round trip shows whether the control connection still answers; any
                // exception, such as a dropped socket, counts as not connected.
                var result = ftpClient.Execute("NOOP");
                return result.Success;

            }
            catch
            {
                return false;
            }

        }


        public bool DirectoryExists(string dir)
        {
            string tem = CombineFtpPath(this.ClientInfo.RootFoler, dir);
            // The directory is rooted under RootFoler like every other path.
            return ftpClient.DirectoryExists(tem);
        }

        public bool FileExists(string filePath)
        {
            string tem = CombineFtpPath(this.ClientInfo.RootFoler, filePath);
            return ftpClient.FileExists(tem);
        }


    }
}
