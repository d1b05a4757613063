/*
 * Extension methods that edit the header collections of an ASP.NET Core request or response in
 * place. The header-writing helpers share one pattern: overwrite the value when the key is
 * present, otherwise append it, so each name ends up holding the value from the last call. The
 * encoding helpers store the encoding's BodyName under a fixed key, and End marks the response
 * with a ResponseEnd header.
 */
using Microsoft.AspNetCore.Http;
using System;
using System.Linq;
using System.Text;

namespace Allevik.FrameWorkCore.Extensions
{
    public static class HttpRequestExtension
    {
        /// <summary>
        /// A null request is ignored rather than throwing; the existing collection is emptied, not
        /// replaced.
        /// </summary>
        public static void ClearHeaders(this HttpRequest httpRequest)
        {
            if (httpRequest == null)
                return;
            httpRequest.Headers?.Clear();
        }


        public static void ClearHeaders(this HttpResponse httpResponse)
        {
            if (httpResponse == null)
                return;
            httpResponse.Headers?.Clear();
        }

        /// <summary>
        /// A null or empty name throws before any header is touched; calling with ("X-A", "1") and
        /// then ("X-A", "2") leaves X-A as "2", not both values.
        /// </summary>
        public static void AppendHeader(this HttpRequest httpRequest, string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                throw new Exception("name not allow Null or Empty");
            if (httpRequest?.Headers?.ContainsKey(name) == true)
                httpRequest.Headers[name] = value;
            else
                httpRequest.Headers.Append(name, value);
        }

        public static void AppendHeader(this HttpResponse httpResponse, string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                throw new Exception("name not allow Null or Empty");
            if (httpResponse?.Headers?.ContainsKey(name) == true)
                httpResponse.Headers[name] = value;
            else
                httpResponse.Headers.Append(name, value);
        }

        public static void SetContentEncoding(this HttpResponse httpResponse, Encoding encoding)
        {
            string key = "Content-Encoding";
            if (httpResponse?.Headers?.ContainsKey(key) == true)
                httpResponse.Headers[key] = encoding.BodyName;
            else
                httpResponse.Headers.Append(key, encoding.BodyName);
        }

        public static void SetHeaderEncoding(this HttpResponse httpResponse, Encoding encoding)
        {
            string key = "Header-Encoding";
            if (httpResponse?.Headers?.ContainsKey(key) == true)
                httpResponse.Headers[key] = encoding.BodyName;
            else
                httpResponse.Headers.Append(key, encoding.BodyName);
        }

        public static void End(this HttpResponse httpResponse)
        {
            // Indexer assignment adds or overwrites, so repeated calls still leave a single
            // ResponseEnd header.
            httpResponse.Headers["ResponseEnd"] = "ResponseEnd";
        }
    }
}
