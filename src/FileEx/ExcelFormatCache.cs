/*
 * Stores and reads an Excel format string per ttid and userid in the cache returned by
 * CacheManager.GetCache, under a key built by GetCacheKey and kept until CacheManager.LongTimeSpan
 * after the moment of writing.
 */
using Cache_ICache = Allevik.FrameWorkCore.Cache.Interface.ICache;

namespace Allevik.FrameWorkCore.FileEx
{
    public class ExcelFormatCache
    {
        public static string GetCacheKey(string ttid, string userid)
        {
            // There is no separator before the suffix, so ("t1", "u1") gives "t1_u1ExcelFormat".
            return ttid + "_" + userid + "ExcelFormat";

        }

        public static void SetExcelFormatCache(string ttid, string userid, string excelForamt)
        {
            Cache_ICache Caches = Allevik.FrameWorkCore.Cache.CacheManager.GetCache();
            Caches.Set(GetCacheKey(ttid, userid), excelForamt, System.DateTime.Now.Add(Allevik.FrameWorkCore.Cache.CacheManager.LongTimeSpan));

        }

        public static string GetExcelFormatCache(string ttid, string userid)
        {
            Cache_ICache Caches = Allevik.FrameWorkCore.Cache.CacheManager.GetCache();
            return Caches.Get<string>(GetCacheKey(ttid, userid));

        }
    }
}
