/*
 * Keeps localized texts as language → (key → text) in two places. One is a process-wide static
 * copy with case-insensitive keys. The other is the shared cache under a fixed key, written in the
 * background. Lookups take the user's language and then the key from either store, falling back to
 * the key itself when asked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// 多语言资源：语言 -> (资源key -> 文本)
    /// </summary>
    public class CacheResources
    {
        /// <summary>
        /// 资源在缓存中的key
        /// </summary>
        public const string ResourcesCacheKey = "Allevik_CacheResources";

        /// <summary>
        /// Replaced as a whole by AsyncPostResources, not changed in place, so a reader gets either
        /// the old set or the new one.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> _localResources = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        private Dictionary<string, Dictionary<string, string>> _resources;

        public CacheResources(Dictionary<string, Dictionary<string, string>> resources)
        {
            _resources = resources;
        }

        /// <summary>
        /// 资源存到本地，并在后台推送到缓存
        /// </summary>
        public void AsyncPostResources()
        {
            // The copy uses case-insensitive dictionaries, so local lookups match keys in any case
            // with one TryGetValue; keys differing only in case keep the last value.
            var local = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
            foreach (var language in _resources)
            {
                var texts = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var item in language.Value)
                {
                    texts[item.Key] = item.Value;
                }
                local[language.Key] = texts;
            }
            _localResources = local;

            // The cache receives the caller's dictionaries, not the copy; a failure while writing
            // is only logged and never reaches the caller.
            var resources = _resources;
            Task.Run(() =>
            {
                try
                {
                    CacheManager.GetCache().Set<Dictionary<string, Dictionary<string, string>>>(ResourcesCacheKey, resources, DateTime.Now.Add(CacheManager.LongTimeSpan));
                }
                catch (Exception ex)
                {
                    LogEx.LogError(new Exception("CacheResources.AsyncPostResources.Error", ex));
                }
            });
        }

        /// <summary>
        /// 获取资源名称
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string GetResourceName(string name)
        {
            return GetResourceName(name, true, true);
        }

        /// <summary>
        /// 按当前用户语言获取资源名称
        /// </summary>
        /// <param name="name">资源key(忽略大小写)</param>
        /// <param name="returnName">找不到时返回name，否则返回null</param>
        /// <param name="isLocal">true:本地资源，false:缓存中的资源</param>
        /// <returns></returns>
        public static string GetResourceName(string name, bool returnName, bool isLocal)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            var resources = isLocal ? _localResources : CacheManager.GetCache().Get<Dictionary<string, Dictionary<string, string>>>(ResourcesCacheKey);
            // The user's language string is used as one key into the outer dictionary; its texts
            // are then searched for name.
            var texts = Find(resources, UserContext.GetUserLanguages());
            var text = Find(texts, name);
            // With returnName false, a missing language or key gives null.
            if (text == null && returnName)
            {
                return name;
            }
            return text;
        }

        private static T Find<T>(Dictionary<string, T> dic, string key) where T : class
        {
            if (dic == null)
            {
                return null;
            }
            T value;
            if (dic.TryGetValue(key, out value))
            {
                return value;
            }
            //缓存取回的字典不忽略大小写
            if (dic.Comparer == StringComparer.OrdinalIgnoreCase)
            {
                return null;
            }
            return dic.FirstOrDefault(m => string.Equals(m.Key, key, StringComparison.OrdinalIgnoreCase)).Value;
        }
    }
}
