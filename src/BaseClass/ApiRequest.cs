/*
 * Builds a request envelope, made of a typed payload and two token strings, from an incoming HTTP
 * request. The constructor reads the whole body as text and first tries to parse it as a JSON
 * envelope of this same shape. If the body is empty or cannot be parsed, and the request carries
 * form content, it reads the three values from form fields instead. In that case the Data field is
 * parsed as JSON of T. Parse errors are swallowed in both paths, so anything that fails stays at
 * its default.
 */
using Microsoft.AspNetCore.Http;
using Allevik.FrameWorkCore.JsonEx;
using System;
using System.IO;

namespace Allevik.FrameWorkCore.BaseClass
{
    public class ApiRequest<T>
    {
        public T Data { get; set; }
        public string Access_Token { get; set; }
        public string Refer_Token { get; set; }

        public ApiRequest() { }
        public ApiRequest(HttpContext context)
        {

            string rawData = null;

            Stream stream = context.Request.Body;
            // Setting Position needs a seekable body stream. Reading from 0 and rewinding again
            // afterwards leaves the body readable from the start for whatever reads it next.
            stream.Position = 0;
            StreamReader reader = new StreamReader(stream);
            rawData = reader.ReadToEnd();
            stream.Position = 0;

            ApiRequest<T> request=null;
            if (!string.IsNullOrEmpty(rawData))
            {
                try
                {
                    // A parse failure leaves request null, and a null request is what sends
                    // control to the form-field fallback below.
                    request = JsonConvert.DeserializeObject<ApiRequest<T>>(rawData);
                }
                catch(Exception)
                {
                    
                }
               
                if(request!=null)
                {
                    Access_Token = request.Access_Token;
                    Refer_Token = request.Refer_Token;
                    Data = request.Data;
                }

            }
            //App传参并不是一次性List<KeyValue>数据结构的Json字符串，而是以KeyValue<string,string>的键值配对传参
            //所以，要重新回调Request形式的请求参数集合来，而不是以Body主体的最外层要求是数组
            if ((string.IsNullOrEmpty(rawData) || request == null) && context.Request.HasFormContentType)
            {
                this.Access_Token = (string)context.Request.Form["Access_Token"];
                this.Refer_Token = (string)context.Request.Form["Refer_Token"];
                // The Data form field holds JSON text. If it is missing or fails to parse, Data
                // keeps default(T) while the tokens are still taken from the form.
                string DataStr = (string)context.Request.Form["Data"];
                if (!string.IsNullOrEmpty(DataStr))
                {
                    try
                    {
                        Data = JsonConvert.DeserializeObject<T>(DataStr);
                    }
                    catch
                    {

                    }

                }
            }

        }
    }
}
