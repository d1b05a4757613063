 /*
  * A JsonResult that writes its body with Newtonsoft.Json instead of the MVC output formatters, or
  * writes Value as plain text when IsSerialize is false.
  */
 using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 扩展的JsonResult
    /// </summary>
    public class JsonResultEx : JsonResult
    {

        /// <summary>
        /// Defaults to true, so results are serialised unless a caller opts out.
        /// </summary>
        private bool _isSerialize = true;

        /// <summary>
        /// 是否序列化
        /// </summary>
        public bool IsSerialize
        {
            get { return _isSerialize; }
            set
            {
                _isSerialize = value;
            }
        }

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="data"></param>
        public JsonResultEx(object data) : base(data)
        {
        }

        /// <summary>
        ///     构造函数
        /// </summary>
        /// <param name="data"></param>
        /// <param name="settings"></param>
        public JsonResultEx(object data, JsonSerializerSettings settings) : base(data, settings)
        {
        }



        /// <summary>
        ///     重写JsonResult
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public override async Task ExecuteResultAsync(ActionContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            HttpResponse response = context.HttpContext.Response;
            // An explicit ContentType wins; otherwise application/json is used, without a charset
            // parameter.
            if (!string.IsNullOrEmpty(ContentType))
            {
                response.ContentType = ContentType;
            }
            else
            {
                response.ContentType = "application/json";
            }

            // Settings passed to the constructor are used only if they are a
            // JsonSerializerSettings; otherwise a default with date format yyyy-MM-dd HH:mm:ss
            // applies. With IsSerialize false, a null Value writes an empty body.
            await response.WriteAsync(IsSerialize ? JsonConvert.SerializeObject(Value, SerializerSettings as JsonSerializerSettings ?? new JsonSerializerSettings { DateFormatString = "yyyy-MM-dd HH:mm:ss" }) : Value?.ToString() ?? "");
        }
    }
}
