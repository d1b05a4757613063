/*
 * Per-tenant display and format settings, all held as strings that callers must parse. The
 * defaults are set in the constructor. SetQtFormatSettingInCache stores one instance per tenant
 * ID. GetQtFormatSettingByCache reads it back for the logged-in user's tenant.
 */
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.UserSession;
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.CommonModels
{
    #region 货量 重量 金额 账龄 保留小数位数
    [Serializable, DataContract]
    public class QtFormatSetting
    {
        /// <summary>
        /// Supplies the fallback values that the getter returns when no user is logged in or
        /// nothing is cached for the tenant.
        /// </summary>
        public QtFormatSetting()
        {
            Quantity = "2";
            WeightVolume = "2";
            UnitPrice = "2";
            Money = "2";
            Aging = "2";
            DateFormatString = "yyyy-MM-dd HH:mm";
            DefaultLengthUom = "1";
            DefaultWeightUom = "1";
            Temperature = "1";
            ExcelFormat = "2003";
        }
        [DataMember]
        public string Quantity { get; set; }
        [DataMember]
        public string WeightVolume { get; set; }
        [DataMember]
        public string UnitPrice { get; set; }
        [DataMember]
        public string Money { get; set; }
        [DataMember]
        public string Aging { get; set; }

        [DataMember]
        public string Temperature { get; set; }
        [DataMember]
        public string DateFormatString { get; set; }
        [DataMember]
        public string DefaultWeightUom { get; set; }
        [DataMember]
        public string DefaultLengthUom { get; set; }
        [DataMember]
        public string ExcelFormat { get; set; }
        public static void SetQtFormatSettingInCache(string ttid, QtFormatSetting setting)
        {
            var cache = CacheManager.GetCache();
            cache.Set(GetCacheKey(ttid), setting, DateTime.Now.Add(CacheManager.LongTimeSpan));
        }
        /// <summary>
        /// Never returns null. When UserContext reports no login, or the cache has no entry for the
        /// user's TTID, a new instance with constructor defaults is returned.
        /// </summary>
        public static QtFormatSetting GetQtFormatSettingByCache()
        {
            var set = new QtFormatSetting();
            if (UserContext.IsLogin())
            {
                var _set = CacheManager.GetCache().Get<QtFormatSetting>(GetCacheKey(UserContext.GetLoginUser().TTID));
                return _set ?? set;
            }
            return set;

        }
        /// <summary>
        /// For example, ttid "T1" gives "T1_FormatSetting". The setter and the getter both use this
        /// key, so they agree on where the settings are stored.
        /// </summary>
        private static string GetCacheKey(string ttid)
        {
            return ttid + "_FormatSetting";
        }
    }
    #endregion

}
