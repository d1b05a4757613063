/*
 * Records one Type, OraModel, given to the constructor and kept as a settable property.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public class ViewOraModelAttribute : Attribute
    {
        public ViewOraModelAttribute(Type oraModel)
        {
            OraModel = oraModel;
        }
        public Type OraModel { get; set; }
    }
}
