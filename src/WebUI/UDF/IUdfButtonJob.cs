/*
 * Runs a button job over a list of strings and returns a string.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public interface IUdfButtonJob
    {
        String Excute(List<string> listObject, String buttonId);
    }
}
