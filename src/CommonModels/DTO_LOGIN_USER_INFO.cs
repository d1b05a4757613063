/*
 * Carries the signed-in user's profile and settings as a data-contract object, and uses the shared
 * cache from CacheManager.GetCache as side storage for permission and right lists that are not
 * serialized with it. Button and menu permissions are keyed by GetRoleKey, so users with the same
 * tenant and role set share one entry. Warehouse, owner, customer, vendor and parent-domain lists
 * are keyed per user by GetUserCacheKey, and UDF display lists by TTID alone. Because every key is
 * built from TTID, UserID, UserInfoId or RoleIDs, changing those after a Set makes later Gets read
 * a different entry. Most entries expire at now plus CacheManager.LongTimeSpan.
 */
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
namespace Allevik.FrameWorkCore.CommonModels
{
    [Serializable, DataContract]
    public class DTO_LOGIN_USER_INFO
    {
        /// <summary>
        /// Sets LANG to "zh-cn" only when the object is built with new. DataContractSerializer does
        /// not run constructors, so a deserialized instance keeps whatever LANG the payload
        /// carried.
        /// </summary>
        public DTO_LOGIN_USER_INFO()
        {
            //默认中文
            LANG = "zh-cn";
        }
        [DataMember]
        public string Email { get; set; }
        [DataMember]
        public string QQ { get; set; }
        [DataMember]
        public bool IsSys { get; set; }
        [DataMember]
        public string Mobile { get; set; }
        [DataMember]
        public string TTID { get; set; }
        [DataMember]
        public string TTName { get; set; }
        /// <summary>
        /// Feeds GetRoleKey. The order of the IDs does not matter, because they are sorted before
        /// the key is built.
        /// </summary>
        [DataMember]
        public List<string> RoleIDs { get; set; }

        [DataMember]
        public string DomainName { get; set; }
        [DataMember]
        public List<string> AllDomain { get; set; }

        [DataMember]
        public string WHID { get; set; }

        [DataMember]
        public string UserID { get; set; }
        [DataMember]
        public string UserName
        {
            get;
            set;
        }
        [DataMember]
        public int UserInfoId { get; set; }
        [DataMember]
        public string UserPass { get; set; }
        [DataMember]
        public string LogDBConn { get; set; }
        [DataMember]
        public string MessageDBConn { get; set; }
        [DataMember]
        public bool IsActive { get; set; }
        [DataMember]
        public bool LoginSingleOne { get; set; }
        [DataMember]
        public bool IsShowHelp { get; set; }
        [DataMember]
        public string Theme { get; set; }
        [DataMember]
        public string UserIdentity { get; set; }
        [DataMember]
        public string ServiceProviderGID { get; set; }
        [DataMember]
        public string ServiceProviderID { get; set; }
        [DataMember]
        public string CustomerGID { get; set; }
        [DataMember]
        public string CustomerID { get; set; }

        [DataMember]
        public string LOCATION_GID { get; set; }

        [DataMember]
        public string LOCATION_ID { get; set; }
        [DataMember]
        public string ApiKey { get; set; }
        [DataMember]
        public DateTime? LastLoginDate { get; set; }
        [DataMember]
        public DateTime? PASSWORD_EFFECTIVE_DATE { get; set; }
        [DataMember]
        public List<DTO_EX_SYS_INFO> ListApps { get; set; }
        [DataMember]
        public string USER_AUTHORITY_ALL { get; set; }
        [DataMember]
        public List<UdfRecordSet> ListUdfSet { get; set; }
        [DataMember]
        public List<UdfDisplayForQuery> ListUdfDisplayForQuery { get; set; }
        [DataMember]
        public List<UdfDisplayForEdit> ListUdfDisplayForEdit { get; set; }
        [DataMember]
        public List<UdfButton> ListUdfButtons { get; set; }
        #region Permission
        /// <summary>
        /// Caches the raw list under the role key, then builds and caches a lookup dictionary of
        /// permitted keys that GetListButtonRolesValidate reads back. The list is not checked for
        /// null, so the foreach would throw on a null argument after the first cache write.
        /// </summary>
        public void SetListButtonRoles(List<ButtonRole> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListButtonRoles_" + GetRoleKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));

            // The dictionary compares keys with OrdinalIgnoreCase, so "S_Order_List" and
            // "s_order_list" count as the same permission.
            Dictionary<string, bool> dict = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in list)
            {
                // An entry with an empty controller or view name is left out of the lookup
                // dictionary, but it stays in the raw list cached above.
                if (string.IsNullOrEmpty(item.ControllerName) || string.IsNullOrEmpty(item.ViewName))
                {

                }
                else
                {
                    // Each usable entry yields two keys. For example, SysID "S", controller
                    // "Order", view "List" and action "Save" give "S_Order_List" and
                    // "S_Order_List_Save". A null ActionName concatenates as empty, giving
                    // "S_Order_List_". Keys that are already present are skipped, so duplicate
                    // entries do not throw.
                    string key =  item.SysID + "_" + item.ControllerName + "_" + item.ViewName;
                    string key_action = item.SysID + "_" + item.ControllerName + "_" + item.ViewName + "_" + item.ActionName;
                    if (!dict.ContainsKey(key))
                    {
                        dict.Add(key, true);
                    }
                    if (!dict.ContainsKey(key_action))
                    {
                        dict.Add(key_action, true);
                    }
                }
            }
            cache.Set("ListButtonRoles_Validate_" + GetRoleKey(), dict, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        /// <summary>
        /// Never returns null. A missing entry yields an empty dictionary. The result is always a
        /// new OrdinalIgnoreCase copy, so lookups ignore case whatever comparer the cached object
        /// carries, and changes to the copy do not reach the object the cache returned.
        /// </summary>
        public Dictionary<string, bool> GetListButtonRolesValidate()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<Dictionary<string, bool>>("ListButtonRoles_Validate_" + GetRoleKey());
            Dictionary<string, bool> dict =new Dictionary<string, bool>(list ?? new Dictionary<string, bool>(), StringComparer.OrdinalIgnoreCase);

            return dict;
        }
        /// <summary>
        /// Returns the raw list cached by SetListButtonRoles, or whatever the cache yields when
        /// nothing was set.
        /// </summary>
        public List<ButtonRole> GetListButtonRoles()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<ButtonRole>>("ListButtonRoles_" + GetRoleKey());
            return list;
        }
        /// <summary>
        /// Works like SetListButtonRoles, but builds one key per menu, SysID + "_" + DefaultUrl.
        /// The dictionary uses the default comparer, so menu keys are case-sensitive, unlike button
        /// keys.
        /// </summary>
        public void SetListMenuRoles(List<MenuRole> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListMenuRoles_" + GetRoleKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));

            Dictionary<string, bool> dict = new Dictionary<string, bool>();
            foreach (var item in list)
            {
                // Menus without a URL cannot be matched by address, so they are left out of the
                // lookup. Repeated keys are skipped rather than added twice.
                if (string.IsNullOrEmpty(item.DefaultUrl)) continue;
                string key = item.SysID + "_" + item.DefaultUrl;
                if (dict.ContainsKey(key))
                {
                    continue;
                }
                dict.Add(key, true);
            }
            cache.Set("ListMenuRoles_Validate_" + GetRoleKey(), dict, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<MenuRole> GetListMenuRoles()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<MenuRole>>("ListMenuRoles_" + GetRoleKey());

            return list;
        }
        /// <summary>
        /// Unlike GetListButtonRolesValidate, this returns the cached dictionary as-is. It gives no
        /// empty fallback and makes no case-insensitive copy.
        /// </summary>
        public Dictionary<string, bool> GetListMenuRolesValidate()
        {
            var cache = CacheManager.GetCache();

            var list = cache.Get<Dictionary<string, bool>>("ListMenuRoles_Validate_" + GetRoleKey());

            return list;
        }
       #endregion
        #region getWm_WAREHOUSE
        /// <summary>
        /// Stores a single selected warehouse per user. It is separate from the list that
        /// SetListWmsWareHouses stores under "ListWmsWareHouses_".
        /// </summary>
        public void SetCurrentWmsWareHouse(DTO_WMS_WAREHOUSE_INFO wh)
        {
            var cache = CacheManager.GetCache();
            cache.Set("WmsWareHouses_" + GetUserCacheKey(), wh, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public DTO_WMS_WAREHOUSE_INFO GetCurrentWmsWareHouse()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<DTO_WMS_WAREHOUSE_INFO>("WmsWareHouses_" + GetUserCacheKey());
            return list;
        }

        public void SetListWmsWareHouses(List<DTO_WMS_WAREHOUSE_INFO> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListWmsWareHouses_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<DTO_WMS_WAREHOUSE_INFO> GetListWmsWareHouses()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<DTO_WMS_WAREHOUSE_INFO>>("ListWmsWareHouses_" + GetUserCacheKey());
            return list;
        }

        public void SetListWHRight(List<WAREHOUSE_RIGHT> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListWHRight_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<WAREHOUSE_RIGHT> GetListWHRight()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<WAREHOUSE_RIGHT>>("ListWHRight_" + GetUserCacheKey());

            return list;
        }

        public void SetListOwnerRight(List<OWNER_RIGHT> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListOwnerRight_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<OWNER_RIGHT> GetListOwnerRight()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<OWNER_RIGHT>>("ListOwnerRight_" + GetUserCacheKey());

            return list;
        }

        public void SetListOwnerRightString(List<string> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListOwnerRightString_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<string> GetListOwnerRightString()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<string>>("ListOwnerRightString_" + GetUserCacheKey());

            return list;
        }
        #endregion


        /// <summary>
        /// Per-user key made of tenant, user ID and user info ID. For example, TTID "T1", UserID
        /// "u" and UserInfoId 5 give "T1_u_5". A null TTID or UserID concatenates as empty.
        /// </summary>
        public string GetUserCacheKey()
        {
            return TTID + "_" + UserID + "_" + UserInfoId;
        }

        /// <summary>
        /// Lets users who share a tenant and an identical role set share one cached permission
        /// entry.
        /// </summary>
        public string GetRoleKey()
        {
            if (RoleIDs != null && RoleIDs.Any())
            {
                // Sorting makes the key independent of list order. For example, TTID "T1" with
                // RoleIDs ["R2","R1"] gives "T1_R1_R2".
                return TTID + "_" + string.Join("_", RoleIDs.OrderBy(q => q).ToArray());

            }
            // With no roles, falls back to the same per-user key as GetUserCacheKey, so that
            // user's permissions are cached privately.
            return TTID + "_" + UserID + "_" + UserInfoId;
        }

        /// <summary>
        /// The customer, owner and vendor setters each store one list under their own prefix plus
        /// the per-user key. Each has a matching getter that reads the same key back.
        /// </summary>
        public void SetListCustomerRight(List<CUSTOMER_RIGHT> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListCustomerRight_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<CUSTOMER_RIGHT> GetListCustomerRight()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<CUSTOMER_RIGHT>>("ListCustomerRight_" + GetUserCacheKey());

            return list;
        }

        public void SetListCustomerRightString(List<string> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListCustomerRightString_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<string> GetListCustomerRightString()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<string>>("ListCustomerRightString_" + GetUserCacheKey());

            return list;
        }

        public void SetListVendorRight(List<VENDOR_RIGHT> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListVendorRight_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<VENDOR_RIGHT> GetListVendorRight()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<VENDOR_RIGHT>>("ListVendorRight_" + GetUserCacheKey());

            return list;
        }

        public void SetListVendorRightString(List<string> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ListVendorRightString_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        public List<string> GetListVendorRightString()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<string>>("ListVendorRightString_" + GetUserCacheKey());

            return list;
        }

        [DataMember]
        public string USERINFO_UDF1 { get; set; }
        [DataMember]
        public string USERINFO_UDF2 { get; set; }
        [DataMember]
        public string USERINFO_UDF3 { get; set; }
        [DataMember]
        public string USERINFO_UDF4 { get; set; }
        [DataMember]
        public string USERINFO_UDF5 { get; set; }
        [DataMember]
        public string IS_ALLOW_APP { get; set; }
        [DataMember]
        public List<ListUserLocations> ListUserLocations { get; set; }
        /// <summary>
        /// The default of "zh-cn" comes from the constructor.
        /// </summary>
        [DataMember]
        public string LANG { get; set; }
        [DataMember]
        public string Default_RoleID { get; set; }

        /// <summary>
        /// Reads a tenant-wide entry keyed only by TTID with the suffix "_UdfForEdit", so every
        /// user of the tenant sees the same list.
        /// </summary>
        public List<UdfDisplayForEdit> GetUdfDisplayForEdits()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<UdfDisplayForEdit>>(TTID + "_UdfForEdit");

            return list;
        }

        public List<UdfDisplayForQuery> GetUdfDisplayForQueries()
        {
            var cache = CacheManager.GetCache();
            // The getter reads the same tenant key "..._UdfForQuery" that the setter below writes.
            var list = cache.Get<List<UdfDisplayForQuery>>(TTID + "_UdfForQuery");

            return list;
        }

        public void SetUdfDisplayForQueries(List<UdfDisplayForQuery> list)
        {
            var cache = CacheManager.GetCache();
            // Uses the two-argument Set, so no expiry is passed here, unlike the other setters in
            // this class.
            cache.Set(TTID + "_UdfForQuery", list);
        }
        [DataMember]
        public string IS_ENABLE_MFA { get;  set; }
        [DataMember]
        public string IS_BINDING_MFA { get; set; }

        /// <summary>
        /// Reads the list stored by SetParentDomains under the per-user key.
        /// </summary>
        public List<string> GetParentDomains()
        {
            var cache = CacheManager.GetCache();
            var list = cache.Get<List<string>>("ParentDomains_" + GetUserCacheKey());

            return list;
        }

        public void SetParentDomains(List<string> list)
        {
            var cache = CacheManager.GetCache();
            cache.Set("ParentDomains_" + GetUserCacheKey(), list, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
    }
}
