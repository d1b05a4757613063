/*
 * High-level file client over an IAllevikFileClient obtained from AllevikFileFactory, adding
 * retries, path splitting, extension filtering and optional thumbnails. Remote calls go through
 * ReTryTools.ReTry with a count of 3. Full remote paths are split into folder and file name before
 * they reach the underlying client. The static helpers create an instance, run one operation and
 * dispose it. MoveFile chains a download to a local temp file, an upload, a delete of the source
 * and removal of the temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Allevik.FrameWorkCore.Utility;
namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    /// <summary>
    /// 基于ftp权限的操作文件客户端，若要使用默认的ftp客户端，应该引用这个
    /// 但是ftp不能传ftp的权限信息
    /// </summary>
    public class AllevikFtp:IDisposable
    {
        public static readonly string TempFilePath = "Temp";
        private IAllevikFileClient ftpClient;
        private ClientInfo _ftpInfo;
        /// <summary>
        /// Allowed extensions without the dot, loaded at construction; checkAllow compares them
        /// against the lower-cased extension, so only lower-case entries can match.
        /// </summary>
        private List<string> _fileFilter;
        public AllevikFtp(ClientInfo ftpInfo )
        {
      
            // The port is read from an "ip:port" string only when none was set; int.Parse throws
            // on a non-numeric part, and the Ip keeps its suffix here.
            if (ftpInfo.Port < 1)
            {
                if (ftpInfo.Ip.IndexOf(":") > -1)
                {
                    string[] ip = ftpInfo.Ip.Split(":".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    ftpInfo.Port = int.Parse(ip[1]);
                }
            }
            // Port 2048 or an Ip containing "aliyun" forces AliyunOss before the factory is asked
            // for a client; the forced type also drives path joining in the four-argument
            // DownLoad.
            if (ftpInfo.Port == 2048||ftpInfo.Ip.IndexOf("aliyun")>-1)
                ftpInfo.ClientType = FileClientType.AliyunOss;
 
            _fileFilter = Allevik.FrameWorkCore.AllevikFrameWorkCoreConfig.GetFtpFileFilter();
            _ftpInfo = ftpInfo;
            ftpClient = AllevikFileFactory.GetFtpClient(ftpInfo);
        }

        public bool CreateFolder(string path)
        {
              return ReTryTools.ReTry(ftpClient.CreateFolder, path,3);
        }

        public bool Delete(string remoteFolder,string fileName)
        {
            return ReTryTools.ReTry(ftpClient.Delete, remoteFolder,fileName,3);
        }
        public bool Delete(string remoteFullPath)
        {
            // "a/b/c.txt" is split into folder "a/b" and name "c.txt" before the retried delete.
            var folder = getRemoteFolderByFullPath(remoteFullPath);
            return Delete(folder.Item1,folder.Item2);
        }

        public void Dispose()
        {
            ftpClient.Dispose();
        }

        public Stream DownLoad(string remoteFullPath)
        {
            var folder = getRemoteFolderByFullPath(remoteFullPath);
            Stream stream = ReTryTools.ReTry(ftpClient.DownLoad, folder.Item1, folder.Item2, 3);
            // Reset so callers read from the start; the caller owns the returned stream and must
            // dispose it.
            stream.Position = 0;
            return stream;
        }
        public byte[] DownLoadBytes(string remoteFullPath)
        {
            var folder = getRemoteFolderByFullPath(remoteFullPath);
            using (Stream stream = ReTryTools.ReTry(ftpClient.DownLoad, folder.Item1, folder.Item2, 3))
            {
                return ConvertToByte(stream);
            }
        }

        /// <summary>
        /// The array is sized from stream.Length, so the stream must support Length and seeking; a
        /// null stream gives an empty array.
        /// </summary>
        public byte[] ConvertToByte(Stream stream)
        {
            if (stream == null)
            {
                return new byte[0];
            }
            byte[] bytes = new byte[stream.Length];

            stream.Position = 0;
            stream.Read(bytes, 0, bytes.Length);
            return bytes;
        }

        public static void StaticDelete(ClientInfo ftpInfo,string remoteFullPath)
        {
            if(!string.IsNullOrEmpty(remoteFullPath))
            {
                // Existence is checked first, so a missing file is skipped without calling Delete.
                using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
                {
                    if (ftp.FileExists(remoteFullPath))
                    {
                        ftp.Delete(remoteFullPath);
                    }
                }
            }
        }

        public static void StaticUpload(ClientInfo ftpInfo, Stream fileStream, string remoteName, string remoteFolder,bool isCreateThumbnail=true)
        {
            using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
            {
                ftp.UpLoad(fileStream, remoteName, remoteFolder, isCreateThumbnail);
            }
        }

        public static void StaticUpload(ClientInfo ftpInfo, string localFilePath, string remoteName, string remoteFolder,bool isCreateThumbnail=true)
        {
            using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
            {
                ftp.UpLoad(localFilePath, remoteName, remoteFolder,isCreateThumbnail);
            }
        }

        public static Stream StaticDownLoadStream(ClientInfo ftpInfo, string remoteFullPath)
        {
            if(!string.IsNullOrEmpty(remoteFullPath))
            {
                using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
                {
                    // The returned stream outlives the disposed temporary instance; an empty path
                    // returns null.
                    return ftp.DownLoad(remoteFullPath);
                }
            }

            return null;
        }
        public static byte[] StaticDownLoadBytes(ClientInfo ftpInfo, string remoteFullPath)
        {
            if (!string.IsNullOrEmpty(remoteFullPath))
            {
                using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
                {
                    return ftp.ConvertToByte( ftp.DownLoad(remoteFullPath));
                }
            }

            // An empty path gives an empty array instead of null.
            return new byte[0];
        }


        /// <summary>
        /// 静态移动文件
        ///通过先下载，然后上传，最后删除的方法移动文件
        /// </summary>
        /// <param name="ftpInfo">ftp配置信息</param>
        /// <param name="srcFilePath">源文件路径(带文件名)</param>
        /// <param name="destFilePath">目标文件路径(带文件名)</param>
        /// <returns></returns>
        public static bool MoveFile(ClientInfo ftpInfo, string srcFilePath, string destFilePath)
        {
            if (string.IsNullOrEmpty(srcFilePath))
                throw new Exception("要移动的源文件路径不能为空");
            if (string.IsNullOrEmpty(destFilePath))
                throw new Exception("要移动到的目标路径不能为空");
            bool isMove = false;
            string tempPath = "";
            using (AllevikFtp ftp = new AllevikFtp(ftpInfo))
            {
                // The temp copy is written to the application base directory under the source
                // name, e.g. "/in/a.jpg" gives BaseDirectory + "\\a.jpg".
                tempPath = AppDomain.CurrentDomain.BaseDirectory +"\\"+ ftp.getRemoteFolderByFullPath(srcFilePath).Item2;
                //下载文件到服务器目录下
                if(ftp.DownLoad(srcFilePath, tempPath))
                {
                    //上传文件到目标服务器
                    var destPath = ftp.getRemoteFolderByFullPath(destFilePath);

                    // Passing true means image files also get a thumbnail in the destination
                    // folder.
                    if (ftp.UpLoad(tempPath, destPath.Item2, destPath.Item1, true))
                    {
                        //删除原文件
                        try
                        {
                            // A failed source delete is swallowed, so a true result can leave the
                            // file in both places.
                            ftp.Delete(srcFilePath);
                        }
                        catch
                        {

                        }
                        isMove = true;
                    }
                }
            }
            //删除临时文件
            if (isMove)
            {
                try
                {
                    System.IO.File.Delete(tempPath);
                }
                catch
                {

                }
            }
            return isMove;
        }

        public bool DownLoad(string remoteFolder,string remoteName,string localFolder)
        {
            return ReTryTools.ReTry(ftpClient.DownLoad, remoteFolder,remoteName,localFolder, 3);
        }

        public bool DownLoad(string remoteFolder, string remoteName, string localFolder,string localName)
        {
            // The local folder is created first. The remote path is joined with this instance's
            // client type, so Ftp gets a leading "/" and AliyunOss does not.
            if(!Directory.Exists(localFolder))
            {
                Directory.CreateDirectory(localFolder);
            }
            string remote = AllevikFileClientBase.CombineBasePath(remoteFolder, remoteName, _ftpInfo.ClientType);
            using (var stream = DownLoad(remote))
            {
                stream.Position = 0;
                string local = AllevikFileClientBase.CombineBasePath( localFolder, localName,FileClientType.LocalDir);
                using (FileStream fs = System.IO.File.Open(local, FileMode.Create))
                {
                    // Copies in 4096-byte chunks until Read returns 0; FileMode.Create overwrites
                    // any existing local file.
                    int size = 4096;
                    byte[] bytes = new byte[size];
                    do
                    {
                        size = stream.Read(bytes, 0, size);
                        fs.Write(bytes,0,size);
                    } while (size != 0);

                }
            }
         
            // Returns true once the copy finishes; any failure surfaces as an exception instead.
            return true;
        }


        /// <summary>
        /// The remote path is split on "/" and the local path by Path.GetDirectoryName / GetFileName.
        /// </summary>
        public bool DownLoad(string remoteFullName,string localFullName)
        {
            var remote = getRemoteFolderByFullPath(remoteFullName);
            var local = getLocalFolderByFullPath(localFullName);
           return DownLoad(remote.Item1, remote.Item2, local.Item1,local.Item2);
        }

        public FileStruct[] GetFiles(string dir)
        {
            return ReTryTools.ReTry(ftpClient.GetFiles,dir,3);
        }
        
        /// <summary>
        /// 上传文件到指定目录
        /// </summary>
        /// <param name="fileStream">文件流</param>
        /// <param name="remoteName">远程ftp文件名</param>
        /// <param name="remoteFolder">远程ftp文文件件夹</param>
        /// <returns></returns>
        public bool UpLoad(Stream fileStream, string remoteName, string remoteFolder,bool isCreateThumbnail=true)
        {
            // The extension check runs before any transfer, so a rejected name throws without
            // calling the client.
            checkAllow(remoteName);
            // The same stream is read again later to build the thumbnail.
            fileStream.Position= 0;
            bool result = ReTryTools.ReTry(ftpClient.UpLoad, fileStream, remoteName, remoteFolder,3);
            // For an image name, the result is the thumbnail upload's, not the main upload's. A
            // failed main upload returns false and skips the thumbnail.
            if (result &isCreateThumbnail)
            {
                string imageFormat;

                string fileNameNoEx;

                if(OperImage.IsImage(remoteName, out imageFormat,out fileNameNoEx))
                {
                    var thumbnailStream = OperImage.CreateThumbnail(imageFormat,fileStream);
                    // The thumbnail name is the extension-less name plus "_t" plus the format
                    // string from IsImage, placed in the same remote folder.
                    string thumbnailName = fileNameNoEx+"_t"+ imageFormat;
                    return ReTryTools.ReTry(ftpClient.UpLoad, thumbnailStream, thumbnailName, remoteFolder, 3);
                }
                else
                    return true;
            }
            return result;
        }

        /// <summary>
        /// 上传到文件夹
        /// </summary>
        /// <param name="localFilePath">本机文件</param>
        /// <param name="remoteName">远程文件名</param>
        /// <param name="remoteFolder">远程文件夹</param>
        /// <returns></returns>
        public bool UpLoad(string localFilePath, string remoteName, string remoteFolder,bool isCreateThumbnail=true)
        {
            // A missing local file throws up front; the opened stream is disposed after both the
            // upload and the thumbnail.
            if (!File.Exists(localFilePath))
                throw new Exception("要上传的文件不存在:" + localFilePath);
            using (Stream stream = File.OpenRead(localFilePath))
            {
                return UpLoad(stream, remoteName, remoteFolder,isCreateThumbnail);
            }
        }

        public bool DirectoryExists(string dir)
        {
            return ReTryTools.ReTry(ftpClient.DirectoryExists, dir,3);
        }

        public bool FileExists(string filePath)
        {
            return ReTryTools.ReTry(ftpClient.FileExists,filePath,3);
        }

        /// <summary>
        /// Empty entries are dropped, so "/a//b/c.txt" gives ("a/b", "c.txt"). A single segment
        /// returns the input untouched as the name, so "/c.txt" gives ("", "/c.txt").
        /// </summary>
        private Tuple<string,string> getFolderByFullPath(string fullPath,string splitChar)
        {
            if (string.IsNullOrEmpty(fullPath))
                return new Tuple<string, string>("", "");
            var folder = fullPath.Split(splitChar.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (folder == null || folder.Length == 1)
                return new Tuple<string, string>("", fullPath);
            var ary = new string[folder.Length - 1];

           Array.Copy(folder, ary, ary.Length);

            string remoteFolder = string.Join( splitChar,ary);

            string remptFileName = folder[folder.Length - 1];
            return new Tuple<string, string>(remoteFolder, remptFileName);
        }

        public Tuple<string,string> getRemoteFolderByFullPath(string remoteFullPath)
        {
            return getFolderByFullPath(remoteFullPath, "/");
        }

        public Tuple<string, string> getLocalFolderByFullPath(string localFullPath)
        {
            // GetDirectoryName returns null for a root path, hence the fallback to an empty
            // folder.
            return new Tuple<string, string>(Path.GetDirectoryName(localFullPath) ?? "", Path.GetFileName(localFullPath));
        }

        /// <summary>
        /// The extension is the text after the last dot, lower-cased: "Photo.JPG" checks "jpg",
        /// "name." checks an empty extension, and a name without a dot throws.
        /// </summary>
        private void checkAllow(string fileName)
        {
            int index = fileName.LastIndexOf(".");
            if (index >= 0)
            {
                string extension = fileName.Substring(index + 1, fileName.Length - (index + 1));
                if (!_fileFilter.Contains(extension.ToLower())) throw new Exception("不允许上传格式为." + extension + "的文件");
            }
            else
            {
                throw new Exception("不允许上传无格式的文件");
            }
        }
    }
}
