/*
 * Turns a user agent string into a UserAgent and memoizes the result in a static MemoryCache keyed
 * by the trimmed, length-capped string. Empty input and any failure both yield null.
 */
using Microsoft.Extensions.Caching.Memory;
using Allevik.FrameWorkCore.ExceptionEx;
using System;

namespace Allevik.FrameWorkCore.BaseClass.Browser
{
    internal static class UserAgentParse
    {
        private static MemoryCacheOptions cacheOptions;
        private static IMemoryCache cache;
        static UserAgentParse()
        {
            cacheOptions = new MemoryCacheOptions();
            cache = new MemoryCache(cacheOptions);
            cacheOptions.SizeLimit = 100_000;
        }

        public static UserAgent Parse(string userAgentString)
        {
            if (string.IsNullOrEmpty(userAgentString))
                return null;

            try
            {
                // A 600-character string is trimmed and then cut to its first 512 characters,
                // which bounds the length of cache keys.
                userAgentString = (userAgentString.Length > 512) ? userAgentString.Trim().Substring(0, 512) : userAgentString.Trim();

                return cache.GetOrCreate(userAgentString, entry =>
                {
                    // An entry that goes unused for a day is dropped, and each entry counts as
                    // size 1.
                    entry.SlidingExpiration = TimeSpan.FromDays(1);
                    entry.Size = 1;
                    //依次为 浏览器信息，系统或处理器信息，加载引擎信息.
                    //详见: http://zh.wikipedia.org/wiki/ %E7%94%A8%E6%88%B7%E4%BB%A3%E7%90%86
                    return new UserAgent(userAgentString);
                });
            }
            catch (Exception ex)
            {
                var ca = new FrameException(null, $"解析 {userAgentString} 失败!", ex, ErrorCode.Default);
                // Any exception during parsing is swallowed, so the caller sees the same null as
                // for empty input.
                return null;
            }
        }


    }
}
