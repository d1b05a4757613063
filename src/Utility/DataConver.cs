/*
 * Converts loosely typed values to primitives without throwing, in two patterns. The Get methods
 * pass any object to System.Convert and turn any exception into a fixed fallback: "", null or 0.
 * The Try methods take strings, skip null or empty input, and return the caller's default on
 * failure. String parsing follows Convert's rules, so it uses the current culture.
 */
using System;

namespace Allevik.FrameWorkCore.Utility
{
    public class DataConver
    {
        public static string GetString(object obj)
        {
            try
            {
                return Convert.ToString(obj);
            }
            catch
            {
                return "";
            }

        }
        public static DateTime? GetDateTime(object obj)
        {
            try
            {
                // Only a failed conversion yields null. Convert.ToDateTime(null) returns
                // DateTime.MinValue, so a null argument comes back as MinValue.
                return Convert.ToDateTime(obj);
            }
            catch
            {
                return null;
            }
        }
        public static int GetInt(object obj)
        {
            try
            {
                // A non-numeric or out-of-range string such as "abc" or "3000000000" gives 0,
                // which looks the same as a real zero. Doubles are rounded by Convert, so 2.6
                // gives 3.
                return Convert.ToInt32(obj);
            }
            catch
            {
                return 0;
            }
        }
        public static decimal GetDecimal(object obj)
        {
            try
            {
                return Convert.ToDecimal(obj);
            }
            catch
            {
                return 0;
            }
        }
        public static double GetDouble(object obj)
        {
            try
            {
                return Convert.ToDouble(obj);
            }
            catch
            {
                return 0;
            }
        }

        public static decimal TryDecimal(string s, decimal def = 0)
        {
            if (!string.IsNullOrEmpty(s))
                try
                {
                    return Convert.ToDecimal(s);
                }
                catch
                {
                }

            return def;
        }

        public static int TryInt32(string s, int def = 0)
        {
            // For example, TryInt32("", 7) and TryInt32("x", 7) both return 7, while
            // TryInt32("42") returns 42.
            if (!string.IsNullOrEmpty(s))
                try
                {
                    return Convert.ToInt32(s);
                }
                catch
                {

                }

            return def;
        }

        public static long TryInt64(string s, long def = 0)
        {
            if (!string.IsNullOrEmpty(s))
                try
                {
                    return Convert.ToInt64(s);
                }
                catch
                {
                }

            return def;
        }

        public static double TryDouble(string s, double def = 0)
        {
            if (!string.IsNullOrEmpty(s))
                try
                {
                    return Convert.ToDouble(s);
                }
                catch
                {
                }

            return def;
        }

        /// <summary>
        /// There is no default parameter here, so every caller must supply the fallback date.
        /// </summary>
        public static DateTime TryDateTime(string s, DateTime def)
        {
            if (!string.IsNullOrEmpty(s))
                try
                {
                    return Convert.ToDateTime(s);
                }
                catch
                {
                }

            return def;
        }
    }


}
