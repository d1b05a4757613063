/*
 * Stores and fetches files in Aliyun OSS through the Aliyun.OSS SDK. ClientInfo.RootFoler is the
 * bucket name, and Ip, UserName and PassWord are the endpoint, access key id and secret. Each
 * public call builds a key from a folder and a name with CombineAliyunOssPath, then passes it
 * through getPath, which lower-cases it and rejoins its parts with '/'. The constructor creates
 * the SDK client once, and Disconnect only drops that reference. Folder creation, folder checks
 * and keep-alive make no request and report true, while other failures are wrapped for the log,
 * set IsError and rethrow the caught exception.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

using Aliyun.OSS;
using Aliyun.OSS.Common;

using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;


namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    /// <summary>
    ///阿里云OSS,根目录是bucket
    /// </summary>
    internal class AliyunOssClient : AllevikFileClientBase, IAllevikFileClient, IDisposable
    {

        /// <summary>
        /// Created by Connect; every request goes through it with RootFoler as the bucket argument.
        /// </summary>
        private IOss ossClient;

        public AliyunOssClient(ClientInfo client) : base(client)
        {
            // Connects at construction so the SDK client exists before any call; this class's
            // Connect does not read isReConnection.
            Connect(false);
        }


        /// <summary>
        /// Fixed to UTF-8, whereas the FTP client picks its encoding from the server's advertised
        /// features.
        /// </summary>
        protected override Encoding Charset
        {
            get { return Encoding.UTF8; }
        }

        /// <summary>
        /// An OSS key carries its folder path within it, so nothing has to exist first; no request
        /// is made and the result is always true.
        /// </summary>
        public bool CreateFolder(string path)
        {
            return true;
        }

        public bool Delete(string remoteFolder, string fileName)
        {
            try
            {
                string tem = CombineAliyunOssPath(remoteFolder, fileName);
                // Normalized the same way as on upload, so a key that differs only in letter case
                // or separators still matches the stored object.
                tem = getPath(tem);
                // A missing object is reported as an exception rather than false; the catch below
                // logs it, sets IsError and rethrows it.
                if (!FileExists(tem))
                {
                    throw new Exception(string.Format("文件{0}不存在", tem));
                }
                ossClient.DeleteObject(this.ClientInfo.RootFoler, tem);
                return true;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("AliyunOssClient.CreateFolder.Delete", ex);
                LogEx.LogError(ex1);
                IsError = true;
                // The caught exception is rethrown; ex1 only wraps it for the log.
                throw ex;
            }
        }

        public Stream DownLoad(string remoteFolder, string remoteName)
        {
            try
            {
                string tem = CombineAliyunOssPath(remoteFolder, remoteName);
                tem = getPath(tem);
                if (!FileExists(tem))
                {
                    throw new Exception(string.Format("文件{0}不存在", tem));
                }

                // The whole object is buffered in memory; the caller owns the returned stream and
                // must dispose it.
                var stream = new MemoryStream();
                ossClient.GetObject(new GetObjectRequest(this.ClientInfo.RootFoler, tem), stream);
                // Rewound so the caller reads from the first byte.
                stream.Position = 0;
                return stream;
            }
            catch (OssException oEx)
            {
                var ex1 = new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName).Error.OssException", oEx);
                LogEx.LogError(ex1);
                IsError = true;
                throw oEx;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }

        public bool DownLoad(string remoteFolder, string remoteName, string localFolder)
        {
            try
            {
                // Reuses the buffered download, so the whole object is held in memory before it is
                // written to disk.
                using (var stream = DownLoad(remoteFolder, remoteName))
                {
                    // FileMode.Create replaces any existing local file named remoteName in
                    // localFolder.
                    using (var localFileStream = System.IO.File.Open(CombineLocalPath(localFolder, remoteName), System.IO.FileMode.Create))
                    {
                        int bufferSize = 4096;
                        byte[] buffer = new byte[bufferSize];
                        do
                        {
                            // bufferSize becomes the count just read; the final pass reads 0,
                            // writes nothing and ends the loop.
                            bufferSize = stream.Read(buffer, 0, bufferSize);

                            localFileStream.Write(buffer, 0, bufferSize);
                        } while (bufferSize != 0);
                    }
                }
                return true;
            }
            catch (OssException oEx)
            {
                var ex1 = new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName, string localPath).Error.OssException", oEx);
                LogEx.LogError(ex1);
                IsError = true;
                throw oEx;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("AliyunOssClient.DownLoad(string remoteFolder, string remoteName, string localPath).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }

        }

        public FileStruct[] GetFiles(string dir)
        {
            try
            {
                var folders = new System.Collections.Generic.List<FileStruct>();
                ObjectListing result = null;
                // No Delimiter is set, so the listing returns every key beneath the prefix,
                // including keys in deeper levels, not just direct children.
                var prefix = getPath(dir);
                // An empty dir lists the whole bucket. Otherwise the trailing '/' stops "docs"
                // from also matching keys under "docs2/". Each page holds at most 1000 keys.
                var request = new ListObjectsRequest(this.ClientInfo.RootFoler)
                {
                    Prefix = prefix.Length == 0 ? string.Empty : prefix + "/",
                    MaxKeys = 1000
                };
                // Pages are fetched until IsTruncated is false, and each request resumes at the
                // previous page's NextMarker.
                do
                {
                    result = ossClient.ListObjects(request);

                    foreach (var folder in result.ObjectSummaries)
                    {
                        // Key "docs/a.txt" gives Name "a.txt" with IsDirectory false; "docs/sub/"
                        // gives IsDirectory true with the whole key as Name.
                        var isDirTuple = isDir(folder.Key.Trim());
                        folders.Add(new FileStruct()
                        {
                            Name = isDirTuple.v2,
                            IsDirectory = isDirTuple.v1,
                            Owner = folder.Owner.DisplayName.Trim(),
                            CreateTime = folder.LastModified
                        });
                    }
                    request.Marker = result.NextMarker;
                } while (result.IsTruncated);
                return folders.ToArray();
            }
            catch (OssException oEx)
            {
                var ex = new Exception("AliyunOssClient.GetFiles.OssException.Error", oEx);
                LogEx.LogError(ex);
                IsError = true;
                throw oEx;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("AliyunOssClient.GetFiles.Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }


        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder)
        {
            try
            {
                using (var memStream = new MemoryStream())
                {
                    // The input is copied from its current position into memory and uploaded from
                    // that copy; fileStream itself is not disposed here.
                    fileStream.CopyTo(memStream);
                    memStream.Position = 0;
                    string tem = CombineAliyunOssPath(remoteFolder, remoteName);
                    tem = getPath(tem);
                    var result = ossClient.PutObject(this.ClientInfo.RootFoler, tem, memStream);
                    // A status other than 200 that comes back without an exception gives false.
                    return result.HttpStatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("AliyunOssClient.UpLoad(Stream fileStream, string remoteName, string remoteFolder).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }

        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder)
        {
            try
            {
                string tem = CombineAliyunOssPath(remoteFolder, remoteName);
                tem = getPath(tem);
                // The SDK reads the local file by path, and no local existence check is made here,
                // unlike the FTP and SFTP clients.
                var result = ossClient.PutObject(this.ClientInfo.RootFoler, tem, localFilePath);
                return result.HttpStatusCode == HttpStatusCode.OK;
            }
            catch (Exception ex)
            {
                var ex1 = new Exception("AliyunOssClient.UpLoad(string localFilePath, string remoteName, string remoteFolder).Error", ex);
                LogEx.LogError(ex1);
                IsError = true;
                throw ex;
            }
        }


        protected override void Connect(bool isReConnection)
        {
            // Ip is the endpoint, UserName the access key id and PassWord the access key secret.
            ossClient = new OssClient(this.ClientInfo.Ip, this.ClientInfo.UserName, this.ClientInfo.PassWord);
        }

        protected override void Disconnect()
        {
            // Only drops the reference; nothing is closed or disposed.
            ossClient = null;
        }

        public void Dispose()
        {
            RelaseDispose();
        }

        public bool IsConnected()
        {
            return KeepAlive();
        }

        protected override bool KeepAlive()
        {
            // No request is made, so a wrong endpoint or key only shows up at the next real call.
            return true;
        }

        public bool DirectoryExists(string dir)
        {
            // Always true without a request, matching CreateFolder.
            return true;
        }

        public bool FileExists(string filePath)
        {
            // Normalized again, so callers may pass a raw or an already normalized path; applying
            // getPath twice gives the same key.
            filePath = getPath(filePath);
            return ossClient.DoesObjectExist(this.ClientInfo.RootFoler, filePath);
        }


        /// <summary>
        /// Lower-cases the path, splits it on '\' and '/', drops empty parts and rejoins them with
        /// '/'. For example, "\Docs//Report.PDF" becomes "docs/report.pdf", and a path made only of
        /// separators becomes "". A null path throws at ToLower.
        /// </summary>
        private string getPath(string fullPath)
        {
            string[] dirs = fullPath.ToLower().Split("\\/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            return string.Join("/", dirs);
        }

        /// <summary>
        /// v1 tells whether the entry is a directory and v2 gives its name. A last segment with a
        /// '.' after its first character is a file, returned lower-cased as that segment alone, so
        /// "Docs/A.TXT" gives (false, "a.txt"). Anything else is a directory returned as the whole
        /// unchanged input, and ".hidden" counts as one because its dot is at index 0.
        /// </summary>
        private ComboxClass<bool, string> isDir(string fullPath)
        {
            string[] dirs = fullPath.ToLower().Split("\\/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            //目录名含有.句号为文件
            if (dirs != null && dirs.Length > 0)
            {
                string tem = dirs[dirs.Length - 1];
                if (tem.LastIndexOf(".") > 0)
                {
                    return new ComboxClass<bool, string>()
                    {
                        v1 = false,
                        v2 = tem,
                    };
                }

            }
            return new ComboxClass<bool, string>()
            {
                v1 = true,
                v2 = fullPath,
            };
        }


    }
}
