/*
 * Helpers for business controllers, each marked NonAction so MVC never routes to it. They build
 * the i18n script name from the user's language, read import settings from the cache under a
 * tenant-and-warehouse key, and read the template id from the request. They also turn an object's
 * key properties into strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using Microsoft.AspNetCore.Mvc;

namespace Allevik.FrameWorkCore.BaseClass.Controller
{
    /// <summary>
    /// 基础Controller类，所有业务Controller从此类出发
    /// </summary>
    public class BaseController : Microsoft.AspNetCore.Mvc.Controller
    {
        /// <summary>
        /// 当前语言的多语言脚本文件名（位于 ~/Content/js/）
        /// </summary>
        [NonAction]
        public string GetJsIn18Name()
        {
            // Example: language "zh-cn" gives "Allevik.FrameWorkCore.i18n.zh-cn.js".
            return "Allevik.FrameWorkCore.i18n." + UserContext.GetUserLanguages() + ".js";
        }

        /// <summary>
        /// 当前租户、仓库缓存的导入配置中该类型的配置
        /// </summary>
        [NonAction]
        public List<QtImportSetting> GetImportSetting(string typeName)
        {
            var userInfo = UserContext.GetLoginUser();
            var wareHouseInfo = CacheManager.GetCache().Session.GetSession<DTO_WMS_WAREHOUSE_INFO>("WmsWareHouses");
            // The warehouse in the session wins over the user's WHID. Example: TTID "1" and WH_GID
            // "W01" give "1W01QtImportSetting".
            string key = $"{userInfo.TTID}{(wareHouseInfo != null ? wareHouseInfo.WH_GID : userInfo.WHID)}QtImportSetting";
            var settings = CacheManager.GetCache().Get<List<QtImportSetting>>(key) ?? new List<QtImportSetting>();
            // A missing cache entry yields an empty list; ImportType must match typeName exactly,
            // case included.
            return settings.Where(s => s.ImportType == typeName).ToList();
        }

        /// <summary>
        /// 请求中选择的导入模板ID
        /// </summary>
        [NonAction]
        public string GetImportTemplateID()
        {
            // Null when there is no current HttpContext.
            return ServiceLocator.HttpContext?.Request.Item("templateID");
        }

        /// <summary>
        /// 按主键字段（字典的键为属性名）取值；keyType 为 "STRING" 时合并为一个字符串
        /// </summary>
        [NonAction]
        public List<string> GetPrimaryKeyListBySetting(object obj, Type type, string keyType, Dictionary<string, string> fieldDictionary)
        {
            // Values follow the dictionary's key order; its values are unused. A missing property
            // or a null value becomes "".
            var values = fieldDictionary.Keys.Select(name => Convert.ToString(type.GetProperty(name)?.GetValue(obj)) ?? "").ToList();
            if (keyType == "STRING")
            {
                // Example: keys ID and NAME with values 5 and "A" give ["5,A"]; any other keyType
                // gives ["5", "A"].
                return new List<string>() { string.Join(",", values) };
            }
            return values;
        }

        /// <summary>
        /// 按关键字字段取值，同 GetPrimaryKeyListBySetting
        /// </summary>
        [NonAction]
        public List<string> GetKeyListBySetting(object obj, Type type, string keyType, Dictionary<string, string> fieldDictionary)
        {
            return GetPrimaryKeyListBySetting(obj, type, keyType, fieldDictionary);
        }
    }
}
