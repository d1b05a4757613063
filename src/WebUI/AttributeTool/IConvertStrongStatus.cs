/*
 * Builds strong status-bar parameters for a status type from any number of key values.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public interface IConvertStrongStatus
    {
        List<QtBar.StrongStatusBarPara> GetStrongStatusBarParas(String statusType, params object[] keyValue);
    }
}
