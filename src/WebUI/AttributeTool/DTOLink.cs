/*
 * Attribute that only carries four settable values (SysID, an int Type, ID and Relation) and has
 * no behavior of its own.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    ///  关联链接模式
    /// </summary>
    public class DTOLink : Attribute
    {
        public string SysID
        {
            get;
            set;
        }
        public int Type
        {
            get;
            set;
        }
        public string ID
        {
            get;
            set;
        }
        public string Relation
        {
            get;
            set;
        }
    }
}
