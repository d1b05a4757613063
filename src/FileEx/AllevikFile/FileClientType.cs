namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    /// <summary>
    /// 文件客户端类型
    /// </summary>
    public enum FileClientType
    {
        /// <summary>
        /// Ftp is 0, so an unset or unparsable type means Ftp (see FielClientTypeParser).
        /// </summary>
        Ftp = 0,
        Ftps,
        Sftp,
        AliyunOss,
        LocalDir
    }
}
