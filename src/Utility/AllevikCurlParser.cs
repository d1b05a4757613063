/*
 * Turns a curl command line into a QtRequest holding method, URL, headers and body. Parser first
 * joins line continuations. It then splits the text on the option flags in headKeys and reads the
 * method and URL from the first segment. Later segments are read as "Name: value" headers, and the
 * body comes from a data option in the last segment, or in the first segment when no other option
 * follows. Finally it defaults the method to "post" when a body exists, removes connection-related
 * headers through FilterHeader, and logs the result as JSON.
 */
using Allevik.FrameWorkCore.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.Utility
{
    /// <summary>
    /// 解析CURL的方法
    /// </summary>
    public class AllevikCurlParser
    {
        /// <summary>
        /// These flags separate segments. Every flag except "curl" is padded with spaces, so it
        /// only splits when written as a separate word. Splitting on "curl" drops the leading
        /// command word. Unlisted options such as --compressed stay inside the neighbouring
        /// segment.
        /// </summary>
        private static string[] headKeys = new string[] {
            "curl",
            " -H "," -u "," --user "," -U "," --proxy-user "," -A ",
            " --user-agent "," -T "," --upload-file "," -X "," --request "," -x "," --proxy "," -k ",
            " --insecure "," -I "," --head "," -H "," --header "," -F "," --form "," -b "," --cookie ",
            " -E "," --cert "," --url "," -b "," --cookie "," --cert-type "
        };
        /// <summary>
        /// These are the flags that introduce the body. They are searched inside segments already
        /// split by headKeys.
        /// </summary>
        private static string[] dataKeys = new string[] { " -d "," --data-binary "," --data "," --data-urlencode "," --data-raw " };
        /// <summary>
        /// FilterHeader removes these header names, compared case-insensitively.
        /// </summary>
        private static string[] filterHeader = new string[] { "keep-alive","content-length","connection"};

        public static QtRequest Parser(string curl)       {

            // Null or empty input yields null rather than an exception.
            if (string.IsNullOrEmpty(curl)) return null;
            string src = curl;
            // Joins shell line continuations, a backslash followed by CRLF or LF; a continuation at
            // index 0 is not joined.
            if (curl.ToLower().IndexOf("\\\r\n")>0)
            {
                src = curl.Replace("\\\r\n", "");

            }
            if (src.IndexOf("\\\n")>0) src = src.Replace("\\\n", "");
            string []arr1=src.Split(headKeys,StringSplitOptions.RemoveEmptyEntries);
            if (arr1==null || arr1.Length<1) throw new Exception("CURL格式错误,headKeys拆分出来的内容长度为0");
            // heads[0] is the part of the first segment before any data flag; heads[1], if
            // present, is a body written directly after the URL.
            string[] heads = arr1[0].Split(dataKeys, StringSplitOptions.None);
            string[] curls= heads[0].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            if (curls==null || curls.Length<1) throw new Exception("CURL格式错误 url解析长度为0");
            var request = new QtRequest();            
            if (curls.Length==1) request.Url= curls[0].Trim("\"' ".ToCharArray());
            else
            {
                request.Method= curls[0].Trim("\"' ".ToCharArray());
                request.Url= curls[1].Trim("\"' ".ToCharArray());
            }
            if (arr1.Length == 1 && heads.Length > 1)
            {
                var body = heads[1];
                if (body.EndsWith(" --compressed")) body = body.Substring(0, body.Length - " --compressed".Length);
                request.Body = body.Trim("\"' ".ToCharArray());
            }
            for (int i = 1; i < arr1.Length; i++)
            {

                // Only the last segment is searched for a data flag. Its text before the flag is
                // one header and its text after the flag is the body. Earlier segments are read as
                // headers only.
                if (i==(arr1.Length-1) && IsMatch(dataKeys, arr1[i]))
                {
                    // The outer trim removes the quote that opens the header value and the quote
                    // that closes the body. The inner quotes around the flag are trimmed from each
                    // part below.
                    var arr2= arr1[i].Trim("\"' ".ToCharArray()).Split(dataKeys, StringSplitOptions.RemoveEmptyEntries);
                    if (arr2 !=null && arr2.Length>1)
                    {
                        var header = arr2[0].Trim("\"' ".ToCharArray());
                        int ndx = header.IndexOf(":");
                        // A segment without ":" makes IndexOf return -1 and is not read as a
                        // header.
                        var skey = ndx > 0 ? header.Substring(0, ndx) : null;
                        if (!string.IsNullOrEmpty(skey))
                        {
                            if (request.Headers == null) request.Headers = new Dictionary<string, string>();
                            // The value is everything after the first colon, trimmed, so "Host:
                            // a:8080" gives key "Host" and value "a:8080". A repeated name keeps
                            // its last value.
                            request.Headers[skey] = header.Substring(ndx + 1).Trim();
                        }
                        if (!string.IsNullOrEmpty(arr2[1]))
                        {
                            var body = arr2[1];
                            if (body.EndsWith(" --compressed")) body = body.Substring(0, body.Length - " --compressed".Length);
                            request.Body = body.Trim("\"' ".ToCharArray());
                        }
                    }
                }
                else
                {
                    var header = arr1[i].Trim("\"' ".ToCharArray());
                    int ndx = header.IndexOf(":");
                    var skey = ndx > 0 ? header.Substring(0, ndx) : null;
                    if (!string.IsNullOrEmpty(skey))
                    {
                        if (request.Headers == null) request.Headers = new Dictionary<string, string>();
                        request.Headers[skey] = header.Substring(ndx + 1).Trim();
                    }
                }

            }

            // A body without an explicit method implies a lowercase "post".
            if (string.IsNullOrEmpty(request.Method) && !string.IsNullOrEmpty(request.Body)) request.Method = "post";
            request.Headers= FilterHeader(request.Headers);
            LogEx.LogInfo("解析出来的CURL内容："+JsonConvert.SerializeObject(request));
            return request;


        }

        /// <summary>
        /// Returns true when any key occurs anywhere in value as a substring. value must not be
        /// null.
        /// </summary>
        public static bool IsMatch(string[] keys,string value)
        {
            foreach(var key in keys)
            {
                if (value.IndexOf(key) > -1) return true;
            }
            return false;
        }

        /// <summary>
        /// 这些请求头，构造HttpClient时忌自己设置(无法全部过滤，主要是Connection这个头)
        /// </summary>
        /// <param name="headers"></param>
        /// <returns></returns>
        public static Dictionary<string ,string > FilterHeader(Dictionary<string, string> headers)
        {
            // Null stays null. Otherwise the same dictionary instance is changed in place and
            // returned.
            if (headers == null) return headers;
            var keys=headers.Keys;
            // Names are collected first and removed afterwards, because removing entries while the
            // Keys collection is being enumerated would throw.
            List<string> keysRemove=new List<string >();
            
            foreach(var item in filterHeader)
            {
                foreach(var h in keys)
                {
                    // Both sides are trimmed and lowercased, so " Connection" and "CONNECTION"
                    // both match. The stored key h is kept unchanged so Remove finds it.
                    if (item.Trim().ToLower() == h.Trim().ToLower()) keysRemove.Add(h);
                }
            }

            keysRemove?.ForEach(x => { headers.Remove(x); });
            return headers;
        }

       

    }

    /// <summary>
    /// Result of Parser. Headers stays null when no header was found. Method is null unless it was
    /// given before the URL or set to "post" because a body exists.
    /// </summary>
    public class QtRequest
    {
        public string Method { get; set; }
        public string Url { get; set; }
        public Dictionary<string, string> Headers { get; set; }
        public string Body { get; set; }
    }







}
