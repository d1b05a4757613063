/*
 * Stores and resolves per-TTID, per-type-name sets of UDF query columns. SetUdfQueryInCache splits
 * each set into a header kept in a list under a main key and a column list kept under a detail key
 * that includes the set's GUID. For the logged-in user, GetUdfQueryInCache first tries a session
 * copy. Otherwise it loads the header list and picks the user's own set, the default role's set
 * and the system set. It merges forced-hidden and protected columns into the highest-priority
 * non-empty one and saves the result to the session.
 */
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    /// 查询显示UDF列头集合DTO
    /// </summary>
    [Serializable]
    [DataContract]
    public class UdfDisplayForQuerySet
    {
        /// <summary>
        /// 查询显示UDF列头集合DTO构造
        /// </summary>
        public UdfDisplayForQuerySet()
        {
            ListUdfQuery = new List<UdfDisplayForQuery>();
        }

        [DataMember]
        [NotImport]
        public string GUID { get; set; }


        [DataMember]
        [NotImport]
        public string TTID { get; set; }


        [DataMember]
        [NotImport]
        public string TYPENAME { get; set; }


        /// <summary>
        /// Compared with 1 for a per-user set matched by USER_ID, and with 2 for a role-based set
        /// matched through ROLE_IDS.
        /// </summary>
        [DataMember]
        [NotImport]
        public int USE_TYPE { get; set; }


        [DataMember]
        [NotImport]
        public string USER_ID { get; set; }


        /// <summary>
        /// Comma-separated role IDs; a set counts as system-wide when this string contains an
        /// asterisk anywhere.
        /// </summary>
        [DataMember]
        [NotImport]
        public string ROLE_IDS { get; set; }

        /// <summary>
        /// 显示列头
        /// </summary>
        [DataMember]
        [NotImport]
        public List<UdfDisplayForQuery> ListUdfQuery { get; set; }
        /// <summary>
        /// 查询显示UDF列头集合DTO缓存Key
        /// 查询显示UDF列头集合DTO主表缓存KEY
        /// </summary>
        public static string GetMainCacheKey(string ttid, string typeName)
        {
            // Example: ttid T1 and type Order give UDF_QUERY_MAIN_T1_Order; the same key names
            // both the shared-cache header list and the per-session merged column list.
            return "UDF_QUERY_MAIN_" + ttid + "_" + typeName;
        }

        /// <summary>
        /// 查询显示UDF列头集合DTO缓存Key
        /// 查询显示UDF列头集合DTO明显缓存KEY
        /// </summary>
        public static string GetDetailCacheKey(string ttid, string typeName, string guid)
        {
            return "UDF_QUERY_DETAIL_" + ttid + "_" + typeName + "_" + guid;
        }
        /// <summary>
        ///  把UdfDisplayForQuerySet存储到缓存
        /// </summary>
        public static void SetUdfQueryInCache(List<UdfDisplayForQuerySet> list)
        {
            ICache cache = CacheManager.GetCache();
            foreach (var udfQuerySet in list)
            {
                // ToList stores a separate list, so clearing the set's list below does not empty
                // what was cached; the detail entry must be written before the set is emptied.
                cache.Set(GetDetailCacheKey(udfQuerySet.TTID, udfQuerySet.TYPENAME, udfQuerySet.GUID), udfQuerySet.ListUdfQuery.ToList(), DateTime.Now.Add(CacheManager.LongTimeSpan));
                udfQuerySet.ListUdfQuery = new List<UdfDisplayForQuery>();
            }
            // One main entry per TTID and type pair; a later call with only some sets of a pair
            // overwrites that pair's whole header list.
            var listGroupByTtidAndType = list.GroupBy(m => new { m.TTID, m.TYPENAME });
            foreach (var group in listGroupByTtidAndType)
            {
                cache.Set(GetMainCacheKey(group.Key.TTID, group.Key.TYPENAME), group.ToList(), DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
        }
        /// <summary>
        /// Only the main header entry is removed; detail entries and session copies are left as
        /// they are.
        /// </summary>
        public static void ClearUdfQueryInCache(string ttid, string typeName)
        {
            ICache cache = CacheManager.GetCache();
            cache.Remove(GetMainCacheKey(ttid, typeName));
        }
        /// <summary>
        ///  根据OptionAction的TypeName从缓存获取当前用户Action的UDFQuery
        /// </summary>
        public static List<UdfDisplayForQuery> GetUdfQueryInCache(string typeName)
        {
            if (UserContext.IsLogin())
            {
                DTO_LOGIN_USER_INFO user = UserContext.GetLoginUser();
                ICache cache = CacheManager.GetCache();
                // When the session reports SSID cookies, a merged result saved by an earlier call
                // is returned as is, skipping the merge below.
                if (cache.Session.HasSSIDCookies())
                {
                    var result = cache.Session.GetSession<List<UdfDisplayForQuery>>(GetMainCacheKey(user.TTID, typeName));
                    if (result != null)
                    {
                        return result;
                    }
                }
                // Header list for the user's TTID; when it is missing or empty the method saves
                // and returns an empty list.
                List<UdfDisplayForQuerySet> listUdfQuerySet = cache.Get<List<UdfDisplayForQuerySet>>(GetMainCacheKey(user.TTID, typeName));
                if (listUdfQuerySet != null && listUdfQuerySet.Any())
                {
                    // 第一步：获取个人的
                    List<UdfDisplayForQuery> listResultFromUser = new List<UdfDisplayForQuery>();
                    List<UdfDisplayForQuery> listResultFromDefaultRole = new List<UdfDisplayForQuery>();
                    List<UdfDisplayForQuery> listResultFromSystem = new List<UdfDisplayForQuery>();

                    // Only the first matching set per rule is used; two personal sets for one user
                    // yield the columns of whichever comes first.
                    Func<UdfDisplayForQuerySet, bool> func = a => a.USE_TYPE == 1 && a.USER_ID == user.UserID;
                    FindQuerySetByExpress(listUdfQuerySet, func, cache, out listResultFromUser);

                    // Without a default role the role list stays empty, so no role columns are
                    // forced hidden or protected onto the user's list.
                    if (!string.IsNullOrEmpty(user.Default_RoleID))
                    {
                        // 第二步：获取默认角色的		
                        func = a => a.USE_TYPE == 2 && a.ROLE_IDS != null && a.ROLE_IDS.Split(',').Contains(user.Default_RoleID);
                        FindQuerySetByExpress(listUdfQuerySet, func, cache, out listResultFromDefaultRole);
                    }
                    // 第三步：获取系统的
                    func = a => a.USE_TYPE == 2 && a.ROLE_IDS != null && a.ROLE_IDS.Contains("*");
                    // Contains runs on the whole string, not on split IDs, so ROLE_IDS of "*" or
                    // "A,*" both match.
                    FindQuerySetByExpress(listUdfQuerySet, func, cache, out listResultFromSystem);

                    // 检查平台强制隐藏列
                    if (listResultFromUser.Any())
                    {
                        // Role-level hidden columns replace the user's entry with the same
                        // PropName, so a column the default role hides stays hidden for the user.
                        List<UdfDisplayForQuery> listForceHidden = listResultFromDefaultRole != null ? listResultFromDefaultRole.Where(a => a.IsHidden == 1).ToList() : null;
                        List<UdfDisplayForQuery> listProtect = listResultFromDefaultRole != null ? listResultFromDefaultRole.Where(a => a.IS_PROTECT_CONTENT == 1||a.IS_PROTECT_SEARCH==1).ToList() : null;

                        if (listForceHidden != null && listForceHidden.Any())
                        {
                            listResultFromUser.RemoveAll(a => listForceHidden.Any(b => b.PropName == a.PropName));
                            listResultFromUser.AddRange(listForceHidden);
                        }
                        // A protected role column copies its two protect flags onto the user's
                        // matching column, or is added when the user lacks it; the user's other
                        // fields are kept.
                        if (listProtect != null && listProtect.Any())
                        {
                            foreach (var item in listProtect)
                            {
                                if (listResultFromUser.Any(a => a.PropName == item.PropName))
                                {
                                    UdfDisplayForQuery findItem = listResultFromUser.Find(a => a.PropName == item.PropName);
                                    findItem.IS_PROTECT_CONTENT = item.IS_PROTECT_CONTENT;
                                    findItem.IS_PROTECT_SEARCH = item.IS_PROTECT_SEARCH;
                                }
                                else
                                {
                                    listResultFromUser.Add(item);
                                }
                            }
                        }

                        // System hidden columns are applied last and replace any same-name column
                        // left from the user or role steps.
                        listForceHidden = listResultFromSystem != null ? listResultFromSystem.Where(a => a.IsHidden == 1).ToList() : null;
                        if (listForceHidden != null && listForceHidden.Any())
                        {
                            listResultFromUser.RemoveAll(a => listForceHidden.Any(b => b.PropName == a.PropName));
                            listResultFromUser.AddRange(listForceHidden);
                        }
                        AutoSaveToSession(typeName, cache, user, listResultFromUser);
                        return listResultFromUser;
                    }
                    else if (listResultFromDefaultRole.Any())
                    {
                        // With no personal set, the role set is used and only system hidden
                        // columns are merged into it.
                        List<UdfDisplayForQuery> listForceHidden = listResultFromSystem != null ? listResultFromSystem.Where(a => a.IsHidden == 1).ToList() : null;
                        if (listForceHidden != null && listForceHidden.Any())
                        {
                            listResultFromDefaultRole.RemoveAll(a => listForceHidden.Any(b => b.PropName == a.PropName));
                            listResultFromDefaultRole.AddRange(listForceHidden);
                        }
                        AutoSaveToSession(typeName, cache, user, listResultFromDefaultRole);
                        return listResultFromDefaultRole;
                    }
                    else if (listResultFromSystem.Any())
                    {
                        AutoSaveToSession(typeName, cache, user, listResultFromSystem);
                        return listResultFromSystem;
                    }
                }
                // Saving the empty result means later calls in the same session return empty
                // without rereading the shared cache.
                AutoSaveToSession(typeName, cache, user, new List<UdfDisplayForQuery>());
            }
            // Users who are not logged in get an empty list and nothing is saved.
            return new List<UdfDisplayForQuery>();
        }

        /// <summary>
        ///  如果有Session, 自动保存一份到Session
        /// </summary>
        private static void AutoSaveToSession(string typeName, ICache cache, DTO_LOGIN_USER_INFO user, List<UdfDisplayForQuery> allUdfDisplayForQueries)
        {
            if (cache.Session.HasSSIDCookies())
            {
                cache.Session.SetSession(GetMainCacheKey(user.TTID, typeName), allUdfDisplayForQueries);
            }
        }

        /// <summary>
        ///  用子查询查询顶层的，查到后把它的详细从Cache查出，进行返回
        /// </summary>
        private static bool FindQuerySetByExpress(List<UdfDisplayForQuerySet> listUdfQuerySet, Func<UdfDisplayForQuerySet, bool> func, ICache cache, out List<UdfDisplayForQuery> udfDisplayForQueries)
        {
            if (listUdfQuerySet.Any(func))
            {
                UdfDisplayForQuerySet set = listUdfQuerySet.FirstOrDefault(func);
                if (set != null)
                {
                    // ToList gives the merge's RemoveAll and AddRange a new list to work on; the
                    // result is null when the detail key has no entry.
                    udfDisplayForQueries = cache.Get<List<UdfDisplayForQuery>>(GetDetailCacheKey(set.TTID, set.TYPENAME, set.GUID))?.ToList();
                    return true;
                }
            }
            udfDisplayForQueries = new List<UdfDisplayForQuery>();
            return false;
        }
    }
}
