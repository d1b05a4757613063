/*
 * Supplies RuleSetValueBinder only for an exact List<RuleSetValue> model type; returning null lets
 * later providers handle every other type.
 */
using System.Collections.Generic;
using Allevik.FrameWorkCore.WebUI;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.ModelBinding.Binders;

namespace Allevik.FrameWorkCore.BaseClass.ModelBindler
{
    /// <summary>
    /// List&lt;RuleSetValue&gt; 交给 RuleSetValueBinder，其余类型不处理
    /// </summary>
    public class GlobalModelBinderProvider : IModelBinderProvider
    {
        public IModelBinder GetBinder(ModelBinderProviderContext context)
        {
            if (context.Metadata.ModelType == typeof(List<RuleSetValue>))
            {
                // BinderTypeModelBinder creates the binder through dependency injection when a
                // model is bound.
                return new BinderTypeModelBinder(typeof(RuleSetValueBinder));
            }
            return null;
        }
    }
}
