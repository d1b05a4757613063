/*
 * Returns a string-to-string conversion map for a given parameter.
 */
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public interface IConvertValue
    {
        Dictionary<string,string> GetConvertDictionary(string param);
    }
}
