/*
 * A role-scoped set of edit-form settings for one TTID and type name, holding field settings and
 * sub-module visibility. Sets are cached in groups under "UDF_EDIT_" keys; a lookup uses the
 * logged-in user's TTID and picks a set by GUID, then by default role, then by a "*" in ROLE_IDS,
 * else returns an empty set. GetUdfSubModuleInCache starts from the sub-modules the DTO type
 * declares and hides those the chosen set marks with IsShow 0.
 */
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    [Serializable]
    [DataContract()]
    public class UdfDisplayForEditSet
    {
        public UdfDisplayForEditSet()
        {
            // Both lists start empty, so the empty fallback set returned by the lookups can be
            // read without null checks.
            ListUdfEdit = new List<UdfDisplayForEdit>();
            ListUdfSubModules = new List<UdfDisplayForEditSubModule>();
        }

        [DataMember()]
        [NotImport]
        public string GUID { get; set; }

        [DataMember()]
        [NotImport]
        public string TTID { get; set; }

        [DataMember()]
        [NotImport]
        public string TYPENAME { get; set; }

        [DataMember()]
        [NotImport]
        public string ROLE_IDS { get; set; }

        [DataMember()]
        [NotImport]
        public List<UdfDisplayForEdit> ListUdfEdit { get; set; }

        [DataMember()]
        [NotImport]
        public List<UdfDisplayForEditSubModule> ListUdfSubModules { get; set; }

        public static string GetCacheKey(string ttid, string typeName)
        {
            // E.g. ("T1", "Order") gives "UDF_EDIT_T1_Order".
            return "UDF_EDIT_" + ttid + "_" + typeName;
        }

        public static void SetUdfEditInCache(List<UdfDisplayForEditSet> list)
        {
            // Each TTID and type name pair replaces its cache entry with all its sets; pairs
            // absent from the list keep their entries. E.g. two sets for (T1, Order) and one for
            // (T1, User) write two keys, the first holding two sets.
            var group = list.GroupBy(m => new { TTID = m.TTID, TYPENAME = m.TYPENAME });

            var cache = CacheManager.GetCache();
            foreach (var g in group)
            {
                cache.Set<List<UdfDisplayForEditSet>>(GetCacheKey(g.Key.TTID, g.Key.TYPENAME), g.Select(m => m).ToList(),
                    DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
        }

        public static void ClearUdfEditInCache(string ttid, string typeName)
        {           
            var cache = CacheManager.GetCache();
            // Removes one cached group, so lookups for that pair fall back to an empty set until
            // SetUdfEditInCache runs again.
            cache.Remove(GetCacheKey(ttid, typeName));
        }

        public static List<UdfDisplayForEditSubModule> GetUdfSubModuleInCache(Type dto, string guid = "")
        {
            var result = new List<UdfDisplayForEditSubModule>();
            if (dto == null)
            {
                return new List<UdfDisplayForEditSubModule>();
            }

            result = new List<UdfDisplayForEditSubModule>();

            // Two names come from the type: the first is used to create an instance by reflection,
            // the second as the type name for the cache lookup.
            var typeFullName = Base.GetShortAssemblyQualifiedName(dto);
            var typeOraModelFloder = Base.GetOraModelAssemblyByShort(dto);

            //首先获取默认的子模块                        
            if (!string.IsNullOrEmpty(typeFullName))
            {
                try
                {
                    // The type needs a parameterless constructor; if the instance is not a UdfDTO,
                    // or creation throws (logged below), the declared list stays empty.
                    UdfDTO entity = System.Activator.CreateInstance(Type.GetType(typeFullName)) as UdfDTO;
                    if (entity != null && entity.ListSubModules != null && entity.ListSubModules.Any())
                    {
                        result = entity.ListSubModules.Select(a => new UdfDisplayForEditSubModule()
                        {
                            IsShow = 1,
                            ModuleIds = a.ModuleIds,
                            ModuleName = a.ModuleName
                        }).ToList();
                    }
                }
                catch (Exception e)
                {
                    LogEx.LogInfo("反射" + typeFullName + "报错");
                    LogEx.LogError(e);
                }
            }

            var listUdfEditSet = GetUdfEditSetInCache(typeOraModelFloder, guid);
            //如果缓存里取到的UDF设置 子弹窗有任何一个配置为 隐藏操作 那么子弹窗的配置以缓存的为准
            if (listUdfEditSet != null && listUdfEditSet.ListUdfSubModules.Any(a => a.IsShow == 0))
            {
                // The cached set can only hide modules, matched by ModuleName; it never re-shows
                // or adds one. E.g. the DTO declares A and B and the set has B with IsShow 0: the
                // result is A shown, B hidden.
                var removeModuleNames = listUdfEditSet.ListUdfSubModules.Where(a => a.IsShow == 0).ToList();
                foreach (var m in removeModuleNames)
                {
                    if (result.Any(a => a.ModuleName == m.ModuleName))
                    {
                        result.Find(a => a.ModuleName == m.ModuleName).IsShow = 0;
                    }
                }
            }

            return result;
        }

        public static List<UdfDisplayForEdit> GetUdfEditInCache(string typeName, string guid = "")
        {
            // GetUdfEditSetInCache always returns a set, so this yields that set's field list,
            // empty for the fallback set.
            var list = GetUdfEditSetInCache(typeName, guid);
            if (list != null)
            {
                return list.ListUdfEdit;
            }
            return new List<UdfDisplayForEdit>();
        }

        public static UdfDisplayForEditSet GetUdfEditSetInCache(string typeName, string guid = "")
        {           
            if (UserContext.IsLogin())
            {
                var user = UserContext.GetLoginUser();

                var cache = CacheManager.GetCache(); 
                var listUdfEditSet = cache.Get<List<UdfDisplayForEditSet>>(GetCacheKey(user.TTID, typeName));

                if (listUdfEditSet != null && listUdfEditSet.Any())
                {
                    //如果传入guid，那么返回guid的缓存
                    if (!string.IsNullOrEmpty(guid) && listUdfEditSet.Any(a => a.GUID == guid))
                    {
                        // A matching GUID wins before any role check; with several, the first in
                        // cache order.
                        return listUdfEditSet.FirstOrDefault(a => a.GUID == guid);
                    }

                    UdfDisplayForEditSet result;
                    Func<UdfDisplayForEditSet, bool> func=null;

                    //按默认角色获取UDF配置缓存
                    if (!string.IsNullOrEmpty(user.Default_RoleID))
                    {
                        // ROLE_IDS is a comma-separated list matched by whole id, so role "1" does not
                        // match a list that contains "12".
                        func = (a => a.ROLE_IDS != null && a.ROLE_IDS.Split(',').Contains(user.Default_RoleID));
                        // The first set, in cache order, whose ROLE_IDS lists the user's default
                        // role wins.
                        if (FindQuerySetByExpress(listUdfEditSet, func, cache, out result))
                            return result;
                    }

                    //获取通用UDF配置缓存 这里是RoleIds为*的配置在DB里取到缓存里
                    func =(a => a.ROLE_IDS != null && a.ROLE_IDS.Contains("*"));
                    // The wildcard test is a substring check on the whole string, so "3,*" also
                    // matches; role matches are tried first.
                    if (FindQuerySetByExpress(listUdfEditSet, func, cache, out result))
                        return result;
                }
            }

            return new UdfDisplayForEditSet();
        }

        private static bool FindQuerySetByExpress(List<UdfDisplayForEditSet> listUdfEditSet,Func<UdfDisplayForEditSet,bool > func,
            ICache cache,out UdfDisplayForEditSet udfDisplayForEditSet)
        {
            // Returns the first set the predicate accepts; with none, the out value is a new empty
            // set and the result is false.
            if (listUdfEditSet.Any(func))
            {
                var find = listUdfEditSet.FirstOrDefault(func);
                if (find != null)
                {
                    udfDisplayForEditSet = find;

                    return true;
                }
            }

            udfDisplayForEditSet = new UdfDisplayForEditSet();

            return false;
        }
    }
}
