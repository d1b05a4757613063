/*
 * Model binder that builds the rule rows for an action argument from one JSON form field rather
 * than from separate form values.
 */
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Allevik.FrameWorkCore.JsonEx;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.WebUI
{
    public class RuleSetValueBinder : IModelBinder
    {
        public object BindModel(ModelBindingContext bindingContext)
        {
            List<RuleSetValue> result = new List<RuleSetValue>();          

            //得到客户端POST上来的隐藏字段名   
            var value = bindingContext.ActionContext.HttpContext.Request.Form[(bindingContext.ModelName == "" ? bindingContext.OriginalModelName : bindingContext.ModelName) + "Value"];

            if (!string.IsNullOrEmpty(value))
            {
                result = Allevik.FrameWorkCore.JsonEx.JsonConvert.DeserializeObject<List<RuleSetValue>>((string)value);
            }

            return result;
        }

        /// <summary>  
        /// 绑定完成后的处理事件，包装成线程任务重新返回  
        /// </summary>  
        /// <param name="bindingContext"></param>  
        /// <returns></returns>  
        public Task BindModelAsync(ModelBindingContext bindingContext)
        {
            // Binding always reports success, so an absent or empty field gives the action the
            // empty list created above.
            bindingContext.Result = ModelBindingResult.Success(BindModel(bindingContext));
            return Task.CompletedTask;
        }
    }
}
