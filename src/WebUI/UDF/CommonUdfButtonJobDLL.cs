/*
 * Template-driven button job: Excute asks the subclass for a custom template stream for the
 * button, falls back to the standard template when that is null, and hands the stream and selected
 * items to ExcuteDetail.
 */
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI.UDF;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public abstract class CommonUdfButtonJobDLL : IUdfButtonJob
    {
        public string Excute(List<string> listObject, string buttonId)
        {
            Stream stream = this.GetCustomTemplate(buttonId);
            if (stream == null)
                stream = this.GetStatandTemplate(buttonId);

            // If both template calls return null, ExcuteDetail receives a null stream.
            return this.ExcuteDetail(stream, listObject, buttonId);
        }

        public abstract string ExcuteDetail(Stream stream, List<string> listObject, string buttonId);

        public abstract Stream GetCustomTemplate(string buttonId);

        public abstract Stream GetStatandTemplate(string buttonId);
    }
}
