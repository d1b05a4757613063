/*
 * Creates cache implementations by reflection from a type name, taking the default name from the
 * framework's XML config file when it exists and otherwise from the appSettings key
 * DefaultCacheManager. The default is looked up on first use and kept in _defaultCache. Every call
 * creates a new ICache instance, and the TimeSpan fields are shared expiry presets.
 */
using Allevik.FrameWorkCore.Cache.Interface;
using System;

namespace Allevik.FrameWorkCore.Cache
{
    public static class CacheManager
    {
        /// <summary>
        /// user  login
        /// </summary>
        public static TimeSpan LoginUserDefaultTimeSpan = new TimeSpan(17, 0, 0); //17 hours

        /// <summary>
        /// immutable data, such as some system configartiion
        /// </summary>
        public static TimeSpan LongTimeSpan = new TimeSpan(3650, 0, 0, 0);  //10 years wiill not exprired

        public static TimeSpan DefaultTimeSpan = new TimeSpan(17, 0, 0); //17 hours

        public static TimeSpan TaskExTimeSpan = new TimeSpan(1, 0, 0); //1 hours

        private static string _defaultCache = "";
        public static ICache GetCache() => InnerGetCache(GetDefaultCache());

        /// <summary>
        /// Read once when the class is initialised; used only when the XML config file is absent.
        /// </summary>
        private static readonly string _defaultCacheManager =
            System.Configuration.ConfigurationSettings.AppSettings["DefaultCacheManager"];

        public static ICache GetCache(string cacheManagerName)
        {
            return InnerGetCache(cacheManagerName);
        }

        private static ICache InnerGetCache(string cacheManagerName)
        {
            if (!string.IsNullOrEmpty(cacheManagerName))
            {
                // An unresolved name makes Type.GetType return null, and CreateInstance then
                // throws; types outside the calling assembly or core library need an
                // assembly-qualified name.
                Type type = Type.GetType(cacheManagerName);
                return (ICache)Activator.CreateInstance(type);
            }
            else
            {
                throw new Exception(string.Format("Not supported cachemanager name: {0}", cacheManagerName));
            }
        }

        /// <returns>type name</returns>
        private static string GetDefaultCache()
        {
            // An empty result is not kept, so the lookup repeats on later calls until a non-empty
            // name is found.
            if (string.IsNullOrEmpty(_defaultCache))
            {
                if (AllevikFrameWorkCoreConfig.ConfigFileIsExist())
                {
                    var configXmlNodes = AllevikFrameWorkCoreConfig.GetConfigXml().SelectNodes("//CacheConfiguration");
                    // Takes the attribute from the first CacheConfiguration element anywhere in
                    // the document.
                    _defaultCache = configXmlNodes[0].Attributes["DefaultCacheManager"].Value;
                    return _defaultCache;
                }
                else
                {
                    _defaultCache = _defaultCacheManager;
                    return _defaultCacheManager;
                }
            }
            return _defaultCache;
        }
    }
}
