/*
 * Maps text to a FileClientType: null or empty gives Ftp, and other text goes through a
 * case-sensitive Enum.TryParse, which also accepts numbers.
 */
using System;
using System.IO.Compression;



namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    public class FielClientTypeParser
    {
        public static FileClientType Parser(string s)
        {
            if (string.IsNullOrEmpty(s)) return FileClientType.Ftp;
            var clientType = FileClientType.Ftp;
            Enum.TryParse<FileClientType>(s, out clientType);
            return clientType;
        }
    }
}
