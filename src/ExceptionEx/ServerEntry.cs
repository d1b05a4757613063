/*
 * Data record of one server snapshot, filled by ExceptionTool.GettServerErrorEntry. It holds State
 * 1 and Error text on failure, and State 0 otherwise.
 */
using System;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    public class ServerEntry
    {
        public string MachineName { get; set; }
        public string HostName { get; set; }
        public string AppNamespace { get; set; }
        public string Error { get; set; }
        public string CurrentDirectory { get; set; }
        public int State { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
