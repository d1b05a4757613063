/*
 * Base button job: Excute throws NotSupportedException unless a subclass overrides it, and
 * DeleteFileAsyn removes a file after a delay through a one-shot timer that carries the path to
 * its Elapsed handler.
 */
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class CommonUdfButtonJob : IUdfButtonJob
    {
        public virtual string Excute(List<string> listObject, string buttonId)
        {
            throw new NotSupportedException();
        }

        public void DeleteFileAsyn(double delaySencods, string fileFullPath)
        {
            //创建一个定时器  
            MyTimer t = new MyTimer(delaySencods * 1000, DeleteFileDelegate);
            t.filePath = fileFullPath;
            //开启定时器  
            t.Start();
        }

        private void DeleteFileDelegate(Object sender, System.Timers.ElapsedEventArgs e)
        {
            MyTimer myTimer = (MyTimer)sender;
            // A path that is not a local file is tried as a delete through the default FTP
            // settings; any exception there is caught and dropped.
            if (System.IO.File.Exists(myTimer.filePath))
            {
                System.IO.File.Delete(myTimer.filePath);
            }
            else
            {
                try
                {
                    FileEx.FtpInfo ftpInfo = FileEx.FtpInfo.GetDefault();
                    AllevikFtp.StaticDelete(ftpInfo, myTimer.filePath);
                }
                catch
                {

                }
            }
        }

        public class MyTimer : System.Timers.Timer
        {
            public MyTimer(double interval, System.Timers.ElapsedEventHandler handler) : base(interval)
            {
                this.Elapsed += handler;
                // AutoReset false makes Elapsed fire once, so each call triggers at most one
                // delete.
                this.AutoReset = false;
            }

            public string filePath { get; set; }
        }
    }
}
