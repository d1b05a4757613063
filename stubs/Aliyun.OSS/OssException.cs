// Stand-in for the Aliyun OSS SDK (Aliyun.OSS.Common), which is not served here: the exception the OSS stand-in throws
// (e.g. "NoSuchKey" for a missing object), caught in src/FileEx/AllevikFile/AliyunOssClient.cs.
using System;

namespace Aliyun.OSS.Common
{
    public class OssException : Exception
    {
        public OssException(string message) : base(message)
        {
        }
    }
}
