/*
 * Records two Type values, OraModel and DbContext, given to the constructor; both stay settable
 * through public properties.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public class OraModelAttribute : Attribute
    {
        public OraModelAttribute(Type oraModel, Type dbContext)
        {
            OraModel = oraModel;
            DbContext = dbContext;
        }
        public Type OraModel { get; set; }

        public Type DbContext { get; set; }
    }
}
