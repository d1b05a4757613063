using System;
using System.IO;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    /// <summary>
    /// The order of arguments differs: UpLoad takes the name before the folder, while DownLoad and
    /// Delete take the folder first. Implementations are IDisposable and hold the connection that
    /// IsConnected reports on.
    /// </summary>
    internal interface IAllevikFileClient : IDisposable
    {
        /// <summary>
        /// 上传文件,源文件路径存在本机
        /// </summary>
        bool UpLoad(string localFilePath, string remoteName, string remoteFolder);
        /// <summary>
        /// 上传文件流
        /// </summary>
        bool UpLoad(Stream fileStream, string remoteName, string remoteFolder);
        /// <summary>
        /// 下载文件,目标文件不存在本机,存在其他服务器
        /// </summary>
        bool DownLoad(string remoteFolder, string remoteName, string localFolder);
        /// <summary>
        /// 下载文件
        /// </summary>
        Stream DownLoad(string remoteFolder,  string remoteName);
        /// <summary>
        /// 删除文件夹或者文件
        /// </summary>
        bool Delete(string remoteFolder, string fileName);
        /// <summary>
        /// 获取文件目录
        /// </summary>
        FileStruct[] GetFiles(string dir);
        /// <summary>
        /// 判断文件夹是否存在
        /// </summary>
        bool DirectoryExists(string dir);
        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        bool FileExists(string filePath);
        /// <summary>
        /// 创建文件夹
        /// </summary>
        bool CreateFolder(string path);
        /// <summary>
        /// 数据通信通道是否已连接
        /// </summary>
        bool IsConnected();
    }
}
