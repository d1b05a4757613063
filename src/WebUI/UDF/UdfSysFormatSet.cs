/*
 * Keeps per-column display format settings in the shared cache under a key built from TTID, SYS_ID
 * and column name. Set writes with an expiry of DateTime.MaxValue, and Clear removes one entry.
 * Get reads for the logged-in user's TTID and records in per-request data whether the key was
 * found, so repeated misses in one request skip the cache.
 */
using System;
using System.Collections.Generic;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    public class UdfSysFormatSet
    {
        /// <summary>
        /// 界面显示列格式查询显示UDF列集合DTO缓存KEY
        /// </summary>
        /// <param name="ttid"></param>
        /// <param name="sys_id"></param>
        /// <param name="format_column_name"></param>
        /// <returns></returns>
        public static string GetSysFormatKey(string ttid, string sys_id, string format_column_name)
        {
            // Example: T1, S1 and Price give the key T1_S1_Price.
            return ttid + "_" + sys_id + "_" + format_column_name;
        }
        /// <summary>
        ///  系统按钮格式查询显示UDF列集合DTO缓存Key
        /// </summary>
        public static void SetUdfSysFormatInCache(string ttid, Sys_FormatModel model)
        {
            ICache cache = CacheManager.GetCache();
            // The entry has no practical expiry; ClearUdfSysFormatInCache is the way to drop it.
            cache.Set<Sys_FormatModel>(GetSysFormatKey(ttid, model.SYS_ID, model.FORMAT_COLUMN_NAME), model, DateTime.MaxValue);
        }
        public static Sys_FormatModel GetUdfSysFormatCache(string sys_id, string format_column_name)
        {
            if (UserContext.IsLogin())
            {
                string key = GetSysFormatKey(UserContext.GetLoginUser().TTID, sys_id, format_column_name);

                var value = UserSession.PerRequestData.GetValue(key);
                if (value != null)
                {
                    // An earlier miss in this request returns null at once; a stored y does not
                    // short-circuit, so hits still read the cache.
                    if (value.ToString() == "n")
                    {
                        return null;
                    }
                }
                ICache cache = CacheManager.GetCache();
                Sys_FormatModel formatModel = cache.Get<Sys_FormatModel>(key);
                // Records y or n for later calls in the same request.
                UserSession.PerRequestData.SetValue(key, formatModel == null ? "n" : "y");
                return formatModel;
            }
            // Without a login there is no TTID to build the key, so null is returned.
            return null; 
        }
        /// <summary>
        ///  移除系统按钮格式查询显示UDF列集合DTO
        /// </summary>
        public static void ClearUdfSysFormatInCache(string ttid, string sys_id, string format_column_name)
        {
            ICache cache = CacheManager.GetCache();
            cache.Remove(GetSysFormatKey(ttid, sys_id, format_column_name));
        }
    }
    /// <summary>
    /// Plain data for one format setting; every field, dates included, is a string.
    /// </summary>
    public class Sys_FormatModel
    {
        /// <summary>
        /// 主键
        /// </summary>
        public string GUID { get; set; }
        /// <summary>
        /// 配置ID
        /// </summary>
        public string SYS_ID { get; set; }
        /// <summary>
        /// 列名
        /// </summary>
        public string FORMAT_COLUMN_NAME { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string COL_TYPE { get; set; }
        /// <summary>
        /// 格式
        /// </summary>
        public string COL_FORMAT { get; set; }
        /// <summary>
        /// 类型
        /// </summary>
        public string COL_GROUP { get; set; }
        /// <summary>
        /// 域名
        /// </summary>
        public string DOMAIN_NAME { get; set; }
        /// <summary>
        /// 创建日期
        /// </summary>
        public string CREATED_DATE { get; set; }
        /// <summary>
        /// 创建人
        /// </summary>
        public string CREATED_BY { get; set; }
        /// <summary>
        /// 更改日期
        /// </summary>
        public string UPDATE_DATE { get; set; }
        /// <summary>
        /// 更改人
        /// </summary>
        public string UPDATE_BY { get; set; }
        /// <summary>
        /// 是否有效
        /// </summary>
        public string IS_ACTIVE { get; set; }
    }
}
