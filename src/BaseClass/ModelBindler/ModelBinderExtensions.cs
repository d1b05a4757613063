/*
 * Registers the provider at index 0, so it is asked before the built-in collection binder claims
 * List<RuleSetValue>.
 */
using Microsoft.AspNetCore.Mvc;

namespace Allevik.FrameWorkCore.BaseClass.ModelBindler
{
    /// <summary>
    /// 全局模型绑定器
    /// </summary>
    public static class ModelBinderExtensions
    {
        /// <summary>
        /// 注册框架的模型绑定器，放在最前面
        /// </summary>
        public static void UseGlobalModelBinder(this MvcOptions options)
        {
            options.ModelBinderProviders.Insert(0, new GlobalModelBinderProvider());
        }
    }
}
