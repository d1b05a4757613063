/*
 * Shared file types. FileListStyle tells Unix-style from Windows-style listings. FileStruct
 * describes one listing entry by its flags, owner, group, creation time, name and directory flag.
 * OperationType chooses export or import.
 */
using System;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// Window类型或者Unix类型
    /// </summary>
    public enum FileListStyle
    {
        UnixStyle,
        WindowsStyle,
        Unknown
    }

    /// <summary>
    /// 文件或者文件夹结构体
    /// </summary>
    public struct FileStruct
    {
        public string Flags;
        public string Owner;
        public string Group;
        public DateTime CreateTime;
        public string Name;
        public bool IsDirectory;
    }

    public enum OperationType
    {
        Export,
        Import
    }
}
