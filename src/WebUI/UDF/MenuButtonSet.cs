/*
 * Keeps a user's menu button order in the shared cache, keyed by the logged-in user's TTID with
 * the system id and grid id; without a login, SetMenuButtonCache stores nothing and
 * GetMenuButtonCache returns null. MenuButtonSort pairs a button name with its old and new sort
 * values and an IsTop flag.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class MenuButtonSet
    {
        public static string GetCacheKey(string ttid, string sys_id, string gridId)
        {
            // E.g. ("T1", "S2", "grid1") gives "T1_S2_grid1".
            return ttid + "_" + sys_id + "_" + gridId;
        }

        public static void SetMenuButtonCache(string sys_id, string gridId,List<MenuButtonSort> dic)
        {
            if (UserContext.IsLogin())
            {
                var cache = CacheManager.GetCache();
                // The entry expires CacheManager.LongTimeSpan after it is set.
                cache.Set<List<MenuButtonSort>>(
                    GetCacheKey(UserContext.GetLoginUser().TTID, sys_id, gridId), dic, DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
        }

        public static List<MenuButtonSort> GetMenuButtonCache(string sys_id, string gridId)
        {
            if (UserContext.IsLogin())
            {
                string cacheKey = GetCacheKey(UserContext.GetLoginUser().TTID, sys_id, gridId);

                var cache = CacheManager.GetCache();
                return cache.Get<List<MenuButtonSort>>(cacheKey);
            }
            return null;
        }
    }

    public class MenuButtonSort
    {
        public int OldSort { get; set; }
        public string Name { get; set; }
        public int NewSort { get; set; }
        public bool IsTop { get; set; }
    }
}
