/*
 * Wraps an SSH.NET SftpClient for one server and offers single-call operations: upload from a
 * file, bytes, a stream or a string, plus rename, delete, list, directory check and create, and
 * download. The constructor only configures the client. Each operation calls Connect, makes one
 * SFTP call and then calls Disconnect, so a successful operation leaves no session open. Failures
 * come back as a plain Exception whose message carries the inner message but not the inner
 * exception itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace Allevik.FrameWorkCore.FileEx
{
    public class SftpHelper
    {
        private SftpClient sftp;
        public bool Connected { get { return sftp.IsConnected; } }
        public SftpHelper(string host, string user, string pwd, string ppk = "")
        {
            // host is "name" or "name:port": "h:2222" gives port 2222 and a name with no colon
            // gives 22. A non-numeric port makes int.Parse throw FormatException.
            string[] hostinfo = host.Split(':');
            string hostname = hostinfo[0];
            int hostport = 22;
            if (hostinfo.Length > 1) hostport = int.Parse(hostinfo[1]);
            // With no key path the client uses password authentication only, and the keep-alive
            // and timeout settings below are not applied.
            if (String.IsNullOrEmpty(ppk))
            {
                this.sftp = new SftpClient(hostname, hostport, user, pwd);
            }
            else
            {
                List<AuthenticationMethod> authenList = new List<AuthenticationMethod>();
                // A non-empty password adds password and keyboard-interactive methods ahead of the
                // key. The keyboard-interactive handler answers only prompts whose text is
                // "Password: ", ignoring case, and leaves any others unanswered.
                if (!string.IsNullOrEmpty(pwd))
                {
                     var keybAuth = new KeyboardInteractiveAuthenticationMethod(pwd);
                    keybAuth.AuthenticationPrompt += delegate (object senderObject, AuthenticationPromptEventArgs eventArgs)
                    {
                        foreach (AuthenticationPrompt prompt in eventArgs.Prompts)
                        {
                            if (prompt.Request.Equals("Password: ", StringComparison.InvariantCultureIgnoreCase))
                            {
                                prompt.Response = pwd;
                            }
                        }
                    };
                    authenList.Add(new PasswordAuthenticationMethod(user, pwd));
               authenList.Add(keybAuth);
                }
          // The key file is read into memory and closed before the client is built, so it is not
          // held open for the client's lifetime. A missing key file throws here, from the
          // constructor.
          var fileStream = new FileStream(ppk, FileMode.Open, FileAccess.Read, FileShare.Read);
                var fileBytes = new byte[fileStream.Length];

           fileStream.Read(fileBytes, 0, fileBytes.Length);
                fileStream.Close();
                fileStream.Dispose();

                Stream stream = new MemoryStream(fileBytes);
                PrivateKeyFile privateFile = new PrivateKeyFile(stream);
                PrivateKeyFile[] keyFiles = new[] { privateFile };
                authenList.Add(new PrivateKeyAuthenticationMethod(user, keyFiles));
                var connectionInfo = new ConnectionInfo(hostname, hostport, user, authenList.ToArray());
                this.sftp = new SftpClient(connectionInfo);
                // Both intervals are 15 seconds and are set only on this key-based path.
                this.sftp.KeepAliveInterval = new TimeSpan(0, 0, 15);
                this.sftp.OperationTimeout = new TimeSpan(0, 0, 15);
            }
        }

        /// <summary>
        /// Connecting when already connected does nothing, so every operation can call this first.
        /// It returns true or throws, never false.
        /// </summary>
        public bool Connect()
        {
            try
            {
                if (!Connected)
                {
                    this.sftp.Connect();
                }

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("连接SFTP失败，原因：{0}", ex.Message));
            }
        }

        /// <summary>
        /// Does nothing when the session is not open, so calling it more than once is fine.
        /// </summary>
        public void Disconnect()
        {
            try
            {
                if (this.sftp != null && this.Connected)
                {
                    this.sftp.Disconnect();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("断开SFTP失败，原因：{0}", ex.Message));
            }
        }

        public bool Put(string localPath, string remotePath)
        {
            bool result = false;
            try
            {
                // The local file is opened before connecting, so a missing local file fails
                // without any network traffic. If the upload throws, Disconnect is skipped and the
                // session stays open until the next Connect finds it connected and reuses it.
                using (System.IO.FileStream fs = System.IO.File.OpenRead(localPath))
                {
                    Connect();
                    this.sftp.UploadFile(fs, remotePath);
                    Disconnect();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                     throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return result;
        }

        public bool Put(byte[] bytes, string remotePath, Encoding encoding = null)
        {
            bool result = false;
            try
            {
                // With no encoding the bytes are uploaded unchanged. With one, they are first
                // decoded as Encoding.Default text and then written in the given encoding, so the
                // remote file holds the same text re-encoded rather than the same bytes.
                if (encoding == null)
                {
                    Stream stream = new MemoryStream(bytes);
                    Connect();
                    this.sftp.UploadFile(stream, remotePath);
                    Disconnect();
                    result = true;
                }
                else
                {
                    string contents = Encoding.Default.GetString(bytes);
                    Connect();
                    this.sftp.WriteAllText(remotePath, contents, encoding ?? Encoding.Default);
                    Disconnect();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return result;
        }
        public bool PutStream(System.IO.Stream stream, string remotePath, Encoding encoding = null)
        {
            bool result = false;
            try
            {
                // Without an encoding the stream is uploaded as raw bytes from its current
                // position. With one, a StreamReader reads it as text, detecting a byte-order mark
                // and otherwise assuming UTF-8, and the text is written in the given encoding.
                if (encoding == null)
                {
                    Connect();
                    this.sftp.UploadFile(stream, remotePath);
                    Disconnect();
                    result = true;
                }
                else
                {
                    Connect();
                    System.IO.StreamReader sr = new StreamReader(stream);
                    var contents = sr.ReadToEnd();
                    this.sftp.WriteAllText(remotePath, contents, encoding ?? Encoding.Default);
                    Disconnect();
                    result = true;
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return result;
        }
        public bool PutContent(string contents, string remotePath, Encoding encoding = null)
        {
            bool result = false;
            try
            {
                Connect();
                // A null encoding falls back to Encoding.Default.
                this.sftp.WriteAllText(remotePath, contents, encoding ?? Encoding.Default);
                Disconnect();
                result = true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件上传失败，原因：{0}", ex.Message));
            }
            return result;
        }

        public bool Move(string oldRemotePath, string newRemotePath)
        {
            bool result = false;
            try
            {
                Connect();
                // Both paths are on the server, so this moves or renames a remote entry without
                // transferring data.
                this.sftp.RenameFile(oldRemotePath, newRemotePath);
                Disconnect();
                result = true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件移动失败，原因：{0}", ex.Message));
            }
            return result;
        }

        public bool Delete(string remoteFile)
        {
            bool result = false;
            try
            {
                Connect();
                this.sftp.Delete(remoteFile);
                Disconnect();
                result = true;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件删除失败，原因：{0}", ex.Message));
            }
            return result;
        }

        public ArrayList GetFileList(string remotePath, string fileSuffix)
        {
            try
            {
                Connect();
                var files = this.sftp.ListDirectory(remotePath);
                Disconnect();


                ArrayList fileArray = new ArrayList();
                foreach (var item in files)
                {
                    string name = item.Name;
                    // Keeps names that end with fileSuffix and are at least two characters longer
                    // than it, compared case-sensitively, and keeps matching directories as well
                    // as files. With "txt", "a.txt" is kept while ".txt" and "a.TXT" are not. Only
                    // bare names are returned.
                    if (name.Length > (fileSuffix.Length + 1) && fileSuffix == name.Substring(name.Length - fileSuffix.Length))
                    {
                        fileArray.Add(name);
                    }
                }


                return fileArray;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件列表获取失败，原因：{0}", ex.Message));
            }
        }
        public ArrayList GetFileList(string remotePath)
        {
            try
            {
                Connect();
                var files = this.sftp.ListDirectory(remotePath);
                Disconnect();


                ArrayList fileArray = new ArrayList();
                foreach (var item in files)
                {
                    string name = item.Name;
                    // Skips names with nothing before their first dot, that is names starting with
                    // a dot such as ".", ".." and ".env", and skips directories, while "a.b" is
                    // kept. Only bare names are returned, not full paths.
                    if (name.Contains("."))
                    {
                        var array = name.Split('.');
                        if (array[0].Length == 0)
                            continue;
                    }
                    if (item.IsDirectory)
                        continue;
                    fileArray.Add(name);
                }


                return fileArray;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件列表获取失败，原因：{0}", ex.Message));
            }
        }

        public bool DirExist(string dirName)
        {
            bool result = false;
            try
            {
                Connect();
                // Every leading slash is stripped and a single one added back, so "data/in" and
                // "//data/in" both become "/data/in".
                result = this.sftp.Exists($"/{dirName.TrimStart('/')}");
                Disconnect();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件移动失败，原因：{0}", ex.Message));
            }
            return result;
        }

        public void Mkdir(string dirName)
        {
            try
            {
                Connect();
                // Uses the same leading-slash handling as DirExist.
                this.sftp.CreateDirectory($"/{dirName.TrimStart('/')}");
                Disconnect();
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件目录创建失败，原因：{0}", ex.Message));
            }
        }

        public void Get(string remotePath, string localPath)
        {
            try
            {
                Connect();
                // The whole remote file is read into memory and the session closed before the
                // local write. A failure writing localPath is therefore reported with the same
                // download message.
                var result = this.sftp.ReadAllBytes(remotePath);
                Disconnect();
                System.IO.File.WriteAllBytes(localPath, result);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("SFTP文件获取失败，原因：{0}", ex.Message));
            }
        }
    }
}
