/*
 * Works with files on an SFTP server through SSH.NET. The constructor rejects port 0, and rejects
 * a key login that has no key file, then connects with either the private key or a password. Paths
 * are rooted under RootFoler with CombineFtpPath, and CreateFolder and stream uploads build every
 * missing directory level through createDirectories. Failures are wrapped for the log, set IsError
 * and rethrow the caught exception. Errors that SSH.NET raises outside a call also set IsError
 * through SftpClient_ErrorOccurred.
 */
using System;
using System.IO;

using System.Linq;
using Allevik.FrameWorkCore.Log;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class QtSftpClient : AllevikFileClientBase, IAllevikFileClient, IDisposable
    {
        /// <summary>
        /// A new client is built on each Connect, carrying the encoding and the interval settings
        /// from ClientInfo.
        /// </summary>
        private Renci.SshNet.SftpClient sftpClient;

        public QtSftpClient(ClientInfo client) : base(client)
        {
            if (client.Port==0)
            {
                string error = "sftp Port 为0，请检查sftp的配置";
                LogEx.LogInfo(error);
                throw new Exception(error);
            }
            // Checked before connecting, since Connect would otherwise pass an empty key path to
            // PrivateKeyFile.
            if (this.ClientInfo.IsPrivateKeyValid && string.IsNullOrEmpty(this.ClientInfo.PrivateKeyFile))
            {
                string error = "指定了sftp,并且指定了IsPrivateKeyValid = true，但是没有设置PrivateKeyFile";
                LogEx.LogError(error);
                throw new Exception(error);
            }
            Connect(false);
        }

        protected override System.Text.Encoding Charset
        {
            get
            {
                // Connect applies this encoding to the SSH connection info.
                return System.Text.Encoding.UTF8;
            }
        }
        public bool CreateFolder(string path)
        {
            try
            {
                string tem = CombineFtpPath(this.ClientInfo.RootFoler, path);
                // Creates every missing level of the path, not just the last one.
                createDirectories(tem);
                return true;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.CreateFolder.Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }

        /// <summary>
        /// Creates each missing level of path, as FTP and OSS do.
        /// </summary>
        private void createDirectories(string path)
        {
            string[] names = path.Split('/');
            // Splitting "/data/in" gives "", "data" and "in", so the loop builds the prefixes "",
            // "/data" and "/data/in". It skips the empty prefix and creates each one that Exists
            // reports missing; a relative "a/b" gives "a" and then "a/b".
            for (int i = 1; i <= names.Length; i++)
            {
                string level = string.Join("/", names, 0, i);
                if (level.Length > 0 && !sftpClient.Exists(level)) sftpClient.CreateDirectory(level);
            }
        }

        public bool Delete(string remoteFolder, string fileName)
        {
            try
            {
                string tem = CombineFtpPath(CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder), fileName);
                // A missing file is reported as an exception with its rooted path, then logged and
                // rethrown.
                if (!sftpClient.Exists(tem))
                {
                    throw new Exception(string.Format("文件{0}不存在", tem));
                }
                sftpClient.DeleteFile(tem);
                return true;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.Delete.Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }

        public Stream DownLoad(string remoteFolder, string remoteName)
        {
            try
            {
                string tem = CombineFtpPath(CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder), remoteName);

                // The whole file is buffered in memory and rewound; the caller owns the returned
                // stream.
                Stream stream = new MemoryStream();
                sftpClient.DownloadFile(tem, stream);
                stream.Position = 0L; 
                return stream;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.DownLoad(string remoteFilePath).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }

     

        public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            try
            {
                string tem = CombineFtpPath(CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder), remoteName);
                // FileMode.Create replaces any local file with the same name; the local name is
                // remoteName inside localFolder.
                using (FileStream fs = new FileStream(CombineLocalPath(localFolder, remoteName), FileMode.Create, FileAccess.ReadWrite))
                {
                    sftpClient.DownloadFile(tem, fs);
                    return true;
                }
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.DownLoad(string remoteFilePath, string localPath).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }


        public FileStruct[] GetFiles(string dir)
        {
            try
            {
                string tem = CombineFtpPath(this.ClientInfo.RootFoler, dir);
                if (!sftpClient.Exists(tem)) { throw new Exception(string.Format("路径:{0}不存在", dir)); }

                // The Where and Select below are lazy, so they run at ToArray, still inside this
                // try.
                var files = sftpClient.ListDirectory(tem);
                if (files != null)
                {
                    // Symbolic links, special files and the "." and ".." entries are dropped.
                    files = files.Where(a => (a.IsDirectory || a.IsRegularFile) && a.Name != "." && a.Name != "..");
                    // Group and Owner are numeric ids as text, and CreateTime is the last access
                    // time, not the modify time. An empty directory gives an empty array here,
                    // where the FTP client gives null.
                    if (files != null) { return files != null ? files.Select(x => new FileStruct()
                    {
                        Name = x.Name.Trim(),
                        IsDirectory = x.IsDirectory,
                        Group = x.GroupId.ToString(),
                        Owner = x.UserId.ToString(),
                        CreateTime = x.LastAccessTime

                    }).ToArray() : null; }
                }
                return null;

            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.GetFiles.Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }


        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            try
            {
                string tem = CombineFtpPath(this.ClientInfo.RootFoler, remoteFolder);
                // Missing folder levels are created before the upload; UploadFile's true argument
                // allows an existing file to be overwritten.
                createDirectories(tem);
                sftpClient.UploadFile(fileStream, CombineFtpPath(tem, remoteName),true);
                return true;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.UpLoad(Stream fileStream, string remotePath).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }

        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder)
        {
            try
            {
                // Checked first so a missing local file gets a clear message before it is opened.
                if (!File.Exists(localFilePath)) { throw new Exception("要上传的文件不存在:" + localFilePath); }
                using (var fStream = File.OpenRead(localFilePath))
                {
                    // Delegates to the stream overload so folders are created the same way; a
                    // failure there is logged by both catch blocks.
                    return UpLoad(fStream, remoteName, remoteFolder);
                }
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.UpLoad(string localFilePath, string remotePath).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }


        protected override void Connect(bool isReConnection)
        {
            Renci.SshNet.ConnectionInfo connectionInfo;
            // A key login opens PrivateKeyFile with PassWord as its passphrase; otherwise PassWord
            // is the login password.
            if (this.ClientInfo.IsPrivateKeyValid)
            {
                connectionInfo = new Renci.SshNet.PrivateKeyConnectionInfo(this.ClientInfo.Ip, this.ClientInfo.Port, this.ClientInfo.UserName, new Renci.SshNet.PrivateKeyFile(this.ClientInfo.PrivateKeyFile, this.ClientInfo.PassWord));
            }
            else
            {
                connectionInfo = new Renci.SshNet.PasswordConnectionInfo(this.ClientInfo.Ip, this.ClientInfo.Port, this.ClientInfo.UserName, this.ClientInfo.PassWord);
            }

            // Set before the client is built, so remote names are encoded as UTF-8.
            connectionInfo.Encoding = Charset;
            sftpClient = new Renci.SshNet.SftpClient(connectionInfo);
            // SocketPollInterval, in milliseconds, sets both the keep-alive interval and the
            // operation timeout, so 15000 gives 15 seconds for each.
            sftpClient.KeepAliveInterval = sftpClient.OperationTimeout = System.TimeSpan.FromMilliseconds(this.ClientInfo.SocketPollInterval);

            try
            {
                // Subscribed before Connect, so errors SSH.NET reports later on a live connection
                // also mark IsError.
                sftpClient.ErrorOccurred += new EventHandler<Renci.SshNet.Common.ExceptionEventArgs>(SftpClient_ErrorOccurred);
                sftpClient.Connect();
            }
            catch (Renci.SshNet.Common.SshAuthenticationException ex)
            {
                // Authentication, connection and other failures get different log text, and each
                // rethrows the SSH.NET exception itself.
                var ex1 = new Exception("QtSftpClient.Connect,授权失败（authentication fails）", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
            catch (Renci.SshNet.Common.SshConnectionException ex)
            {
                var ex1 = new Exception("QtSftpClient.Connect,连接超时（connection was terminated）", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.Connect,连接异常", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }

        private void SftpClient_ErrorOccurred(object sender, Renci.SshNet.Common.ExceptionEventArgs e)
        {
            // Only flags the error; nothing is logged here.
            IsError = true;
        }


        protected override void Disconnect()
        {
            try
            {
                // Errors are logged and swallowed, so closing a broken session does not throw.
                sftpClient.Disconnect();
                sftpClient.Dispose();
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("QtSftpClient.Connect,Disconnect异常", ex);
                IsError = true;
                LogEx.LogError(ex1);
            }
        }

        protected override bool KeepAlive()
        {
            // Applies both interval settings from ClientInfo again, then reports SSH.NET's
            // IsConnected flag without sending a request.
            sftpClient.KeepAliveInterval = sftpClient.OperationTimeout = System.TimeSpan.FromMilliseconds(this.ClientInfo.SocketPollInterval);
            return sftpClient.IsConnected;
        }

        public void Dispose()
        {
            RelaseDispose();
        }

        public bool IsConnected()
        {
            return KeepAlive();
        }

        public bool DirectoryExists(string dir)
        {
            string tem = CombineFtpPath(this.ClientInfo.RootFoler, dir);
            // Exists does not check the entry's type, so this is also true when a file sits at
            // dir.
            return sftpClient.Exists(tem);
        }

        public bool FileExists(string filePath)
        {
            string tem = CombineFtpPath(this.ClientInfo.RootFoler, filePath);
            // Exists does not check the entry's type, so this is also true when a directory sits
            // at filePath.
            return sftpClient.Exists(tem);
        }
    }
}
