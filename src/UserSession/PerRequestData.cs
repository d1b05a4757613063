/*
 * Keeps values for the current request: when an HTTP context exists they go into its Items
 * dictionary, otherwise into CallContext logical data so callers without a web request still work.
 * GetValue and SetValue make that choice the same way on each call, and CacheMethodPerCall builds
 * on them to reuse a function's non-null result under a key made by GetCacheKeyByParas.
 */
using System;
using Allevik.FrameWorkCore.BaseClass;

namespace Allevik.FrameWorkCore.UserSession
{
    /// <summary>
    /// 用于当前请求的变量
    /// </summary>
    public class PerRequestData
    {
        /// <summary>
        /// Reads from the same store SetValue writes to; because the store is chosen on every call,
        /// a value written while no HTTP context existed cannot be read through HttpContext.Items
        /// later, and the reverse.
        /// </summary>
        public static object GetValue(string key)
        {
            if (ServiceLocator.HttpContext != null)
            {
                return ServiceLocator.HttpContext.Items[key];
            }
            else
            {
                //便于windows控制台应用程序使用
                //因为HttpContext是静态的，所以如果不及时清除，下次请求不会重新查询数据库，例如changecompany
                return CallContext.LogicalGetData(key);
            }
        }

        public static void SetValue(string key, object value)
        {
            if (ServiceLocator.HttpContext != null)
            {
                ServiceLocator.HttpContext.Items[key] = value;
            }
            else
            {
                //便于windows控制台应用程序使用
                //因为HttpContext是静态的，所以如果不及时清除，下次请求不会重新查询数据库，例如changecompany
                CallContext.LogicalSetData(key, value);
            }
        }

        /// <summary>
        /// 为当前请求缓存方法执行的结果
        /// </summary>
        /// <param name="function"></param>
        /// <param name="paras"></param>
        /// <returns></returns>
        public static object CacheMethodPerCall(Func<object[], object> function, params object[] paras)
        {
            // The key is computed before the lookup so the read here and the write below use the
            // same slot.
            var key = GetCacheKeyByParas(function, paras);
            var obj = GetValue(key);
            // A null result is never kept: null cannot be told apart from a missing entry, so a
            // function that returns null runs again on every call.
            if (obj != null)
            {
                return obj;
            }
            else
            {
                var value = function.Invoke(paras);
                SetValue(key, value);
                return value;
            }
        }

        private static string GetCacheKeyByParas(Func<object[], object> function, params object[] paras)
        {
            var key = function.Method.Name;
            foreach (var item in paras)
            {
            }
            return key;
        }
    }
}
