/*
 * Names the log categories. Each member's Description attribute repeats its own name, so the text
 * can be read back through reflection.
 */
using System.ComponentModel;

namespace Allevik.FrameWorkCore.Log
{
    public enum AllevikLogType
    {
        [Description("Localfile")]
        Localfile,
        [Description("Default")]
        Default,
        [Description("Business")]
        Business,
        [Description("Request")]
        Request,
        [Description("WCF")]
        WCF
    }
}
