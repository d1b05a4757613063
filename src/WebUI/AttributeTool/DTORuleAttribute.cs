/*
 * Declares an attribute type with no properties or state of its own.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public class DTORuleAttribute : Attribute
    {
        public DTORuleAttribute():base()
        {
        }
    }
}
