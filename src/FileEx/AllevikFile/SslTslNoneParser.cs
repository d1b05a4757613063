/*
 * Parses configuration text into SslTslNone by enum name; null, empty or unrecognised text yields
 * None.
 */
using System;

namespace Allevik.FrameWorkCore.FileEx.AllevikFile
{
   public class SslTslNoneParser
    {
        public static SslTslNone Parser(string s)
        {
            if(string.IsNullOrEmpty(s))
                return SslTslNone.None;
            SslTslNone r = SslTslNone.None;
            System.Enum.TryParse(s, out r);
            return r;
        }
    }
}
