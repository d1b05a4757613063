/*
 * Lists the kinds of configuration source, with Unknown as the zero default value.
 */
using Newtonsoft.Json;
using System.Text.Unicode;
using System.Text.Encodings.Web;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 静态枚举。
    /// </summary>
    internal enum ConfigType
    {
        Unknown = 0,
        Default,
        LocalPath,
        HttpFile
    }
}
