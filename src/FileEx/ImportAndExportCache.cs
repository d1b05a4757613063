/*
 * Caches TemplateSet objects under keys made of a ttid plus the template's SYS_NAME,
 * SYS_MODULE_VALUE, DOMAIN_NAME and TYPE_PSC, in the cache from CacheManager.GetCache. Set and
 * Clear take the ttid as an argument and use the template's own TYPE_PSC. The getter takes the
 * ttid from the logged-in user and tries fixed type_psc values instead, so it only finds templates
 * stored with "30", "10" or "20".
 */
using System.Collections.Generic;
using Cache_ICache = Allevik.FrameWorkCore.Cache.Interface.ICache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.FileEx
{


    public class ImportAndExportCache
    {
        public static string GetCacheKey(string ttid, string sys_name, string sys_mdule_value, string domain_name, string type_psc)
        {
            // For ("t1", "S", "M", "D", "30") the key is "t1_S_M_D_30"; a null part becomes an
            // empty segment, because string concatenation treats null as empty.
            return ttid + "_" + sys_name + "_" + sys_mdule_value + "_" + domain_name + "_" + type_psc;

        }

        public static void SetExportAndImportCache(string ttid, TemplateSet templateSet)
        {
            Cache_ICache Caches = Allevik.FrameWorkCore.Cache.CacheManager.GetCache();
            Caches.Set(GetCacheKey(ttid, templateSet.SYS_NAME, templateSet.SYS_MODULE_VALUE, templateSet.DOMAIN_NAME, templateSet.TYPE_PSC), templateSet, System.DateTime.Now.Add(Allevik.FrameWorkCore.Cache.CacheManager.LongTimeSpan));
        }
        public static void ClearExportAndImportCache(string ttid, TemplateSet templateSet)
        {
            Cache_ICache Caches = Allevik.FrameWorkCore.Cache.CacheManager.GetCache();
            Caches.Remove(GetCacheKey(ttid, templateSet.SYS_NAME, templateSet.SYS_MODULE_VALUE, templateSet.DOMAIN_NAME, templateSet.TYPE_PSC));
        }

        public static TemplateSet GetExportAndImportCache(string sys_name, string sys_module_value, string domain_name, OperationType type)
        {
            DTO_LOGIN_USER_INFO user = UserContext.GetLoginUser();
            // With no logged-in user there is no TTID to build a key, so nothing is looked up.
            if (user == null)
                return null;
            Cache_ICache Caches = Allevik.FrameWorkCore.Cache.CacheManager.GetCache();
            // A "30" entry wins for both operation types. Only on a miss does Import fall back to
            // "10", and any other OperationType to "20".
            TemplateSet templateSet = Caches.Get<TemplateSet>(GetCacheKey(user.TTID, sys_name, sys_module_value, domain_name, "30"));
            if (templateSet != null)
                return templateSet;
            if (type == OperationType.Import)
                return Caches.Get<TemplateSet>(GetCacheKey(user.TTID, sys_name, sys_module_value, domain_name, "10"));
            else
                return Caches.Get<TemplateSet>(GetCacheKey(user.TTID, sys_name, sys_module_value, domain_name, "20"));
        }
    }
}
