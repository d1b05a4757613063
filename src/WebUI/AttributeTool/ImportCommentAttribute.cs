/*
 * Holds one comment string, taken as C.R applied to the constructor argument.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public class ImportCommentAttribute : Attribute
    {
        public string Commont { get; set; }

        public ImportCommentAttribute(string comment)
        {
            Commont = C.R(comment);
        }
    }
}
