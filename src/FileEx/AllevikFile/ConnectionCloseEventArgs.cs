/*
 * Event data holding a message, an exception and the file client it concerns.
 */
using System;


namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
    internal class ConnectionCloseEventArgs : EventArgs
    {
        public string Message { get; set; }

        public Exception Ex { get; set; }

        public AllevikFileClientBase Client { get;  set; }
    }
}
