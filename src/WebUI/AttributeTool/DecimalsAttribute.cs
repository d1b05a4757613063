using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 小数位数配置，DTOEditAttribute的Decimals属性
    /// </summary>
    
    public class DecimalsAttribute : Attribute
    {
        /// <summary>
        ///  小数位数配置
        /// </summary>
        public DecimalsAttribute()
        {
        }
    }
}
