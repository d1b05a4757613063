/*
 * Returns a string-to-string map for a parameter, optionally given a Unity container.
 */
using System.Collections.Generic;
using Unity;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public interface IConvertWMSValue
    {
        Dictionary<string, string> GetConvertDictionary(string param, UnityContainer unity = null);
    }
}
