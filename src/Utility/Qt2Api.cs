/*
 * Calls an HTTP JSON service on behalf of one logged-in user; the base URL comes from the "OMS"
 * API setting. Each call posts a RequestArgs envelope carrying the payload, the user's token, the
 * language code and the client tag "qt1.0". It reads back a RessultArgs, where code "200" means
 * success. The token is obtained lazily: GetToken tries the shared cache under a per-user key, and
 * otherwise exchanges a session id for a new token and caches it for two hours. A "505" reply
 * clears that cache entry and fetches a fresh token before throwing. File upload and download use
 * WebClient, sending the token in a "Token" header instead of the envelope.
 */
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Log;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using System;
using Allevik.FrameWorkCore.Protocol.RpcProtocol;
using System.Net;
using Allevik.FrameWorkCore.UserSession;
using System.IO;
using System.Threading.Tasks;
using System.Threading;

namespace Allevik.FrameWorkCore.Utility
{
    public class Qt2Api
    {
        private string _baseUrl;
        /// <summary>
        /// GetToken or OmsLogOut sets this, and every request sends it. When it is empty, Call,
        /// UploadFile and DownLoadFile fetch a token first.
        /// </summary>
        private string _token;
        private string lg;
        private DTO_LOGIN_USER_INFO _user;
        public Qt2Api(DTO_LOGIN_USER_INFO user)
        {
            // The user id forms the token cache key, so a missing user or user id is rejected up
            // front.
            if (user == null || String.IsNullOrEmpty(user.UserID)) throw new BusinessException("用户不能为空");
            _user = user;
            // The language code is sent as lg in every envelope; e.g. LANG "zh-CN" becomes
            // "zh_CN".
            lg = user.LANG.Replace("-", "_");
            Initialize();
        }

        void Initialize()
        {
            _baseUrl = AllevikFrameWorkCoreConfig.GetApiUrl("OMS");
        }

        /// <summary>
        /// Stores the given token as the current one and posts an empty object to Logout with a
        /// 6000 ms timeout. The reply is discarded. Any failure, including a non-200 code, is
        /// logged and reported as false.
        /// </summary>
        public bool OmsLogOut(string token)
        {
            try
            {
                _token = token;
                var result = CallService<object, object>("SCMBaseService/Logout", new object(), 6000);
                return true;
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return false;
            }
        }

        /// <summary>
        /// Posts the file as multipart form data to file/Upload, fetching a token first if none is
        /// held. The JSON reply's code must equal StatusCode.OK.code. Every failure, including a
        /// wrong code, is logged and rethrown as a BusinessException whose message appends the
        /// inner message.
        /// </summary>
        public FileUploadInfo UploadFile(string filePath)
        {

            using (System.Net.WebClient mywebclient = new System.Net.WebClient())
            {
                try
                {
                    var url = string.Format("{0}/{1}", _baseUrl, "file/Upload");

                    if (string.IsNullOrEmpty(_token)) GetToken();
                    mywebclient.Headers.Add("Token", _token);
                    byte[] responseArray = mywebclient.UploadFile(url, filePath);
                    var responseStr = System.Text.Encoding.UTF8.GetString(responseArray);
                    var content = Newtonsoft.Json.JsonConvert.DeserializeObject<Result<FileUploadInfo>>(responseStr);
                    if (content.c != StatusCode.OK.code) throw new BusinessException("上传文件失败:"+content.msg);
                    return content.v;
                }
                catch (Exception ex)
                {
                    LogEx.LogError(ex);
                    throw new BusinessException("上传文件失败" + ex.Message);
                }
                finally
                {
                    mywebclient.Dispose();
                }
            }
        }


        /// <summary>
        /// Copies the stream into temp/yyyyMMdd under the application base directory, uploads that
        /// copy through the path overload, and schedules the copy for deletion.
        /// </summary>
        public FileUploadInfo UploadFile(Stream fileStream, string fileName)
        {
            var path = DateTime.Now.ToString("yyyyMMdd");

            var dir = AppDomain.CurrentDomain.BaseDirectory + "\\temp\\";
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            dir = dir + path;
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            var filePath = dir + "/" + fileName;
            var fullDir = Path.GetFullPath(dir + "/");
            // Rejects names that resolve outside the day folder, e.g. "../x.txt", by comparing
            // full paths ordinally.
            if (!Path.GetFullPath(filePath).StartsWith(fullDir, StringComparison.Ordinal))
                throw new BusinessException("文件名无效:" + fileName);
            using (FileStream fs = new FileStream(filePath, FileMode.Create))
            {
                // The whole stream is buffered by its Length, so the stream must report a length.
                // The position is reset to 0 afterwards so the caller can read the stream again.
                byte[] bt = new byte[fileStream.Length];
                fileStream.Read(bt, 0, bt.Length);
                fileStream.Seek(0, SeekOrigin.Begin);

                //Write the byte array to the IO stream 
                BinaryWriter w = new BinaryWriter(fs);
                w.Write(bt);
                w.Close();
            }

            // A pool thread blocks itself for 60 seconds and then deletes the copy; a thread
            // joining itself only returns on the timeout. Failures there are only logged.
            Task.Run(() =>
            {
                try
                {
                    Thread.CurrentThread.Join(60000);
                    File.Delete(filePath);
                }
                catch (Exception ex)
                {
                    LogEx.LogError(ex);
                }
            });
            // The upload runs synchronously while the deletion task waits, so the copy lives for
            // about 60 seconds from here.
            var result =UploadFile(filePath);
            return result;
        }

        /// <summary>
        /// Downloads raw bytes from file/DownloadInner, with FilePath as the file query value. An
        /// empty reply, or a reply under 600 bytes containing a 404 title, counts as a missing
        /// file. Every error is rethrown wrapped, with the original as the inner exception.
        /// </summary>
        public byte[] DownLoadFile(DownFileInfo downFileInfo)
        {

            using (System.Net.WebClient mywebclient = new System.Net.WebClient())
            {
                try
                {
                    if (string.IsNullOrEmpty(_token)) GetToken();
                    var url = string.Format("{0}/{1}", _baseUrl, "file/DownloadInner?file="+downFileInfo.FilePath);
                    mywebclient.Headers.Add("Token", _token);

                    byte[] responseArray = mywebclient.DownloadData(url);
                    if (responseArray == null || responseArray.Length < 1) throw new Exception("文件不存在fileName=" + downFileInfo.FilePath);
                    if (responseArray.Length < 600)
                    {
                        //根据现有项目来看都是404时保存404文件 此时应该返回失败
                        var responseStr = System.Text.Encoding.UTF8.GetString(responseArray);
                        if (responseStr.IndexOf("<title>404</title>") > -1) throw new Exception("文件不存在fileName=" + downFileInfo.FilePath);
                    }
                    return responseArray;
                }
                catch (Exception ex)
                {
                    throw new Exception("下载文件异常fileName=" + downFileInfo.FilePath, ex);
                }
                finally
                {
                    mywebclient.Dispose();
                }
            }
        }

        /// <summary>
        /// Sends a JSON string as the payload and returns the result as text. Primitives and
        /// strings come back through ToString. Anything else becomes indented JSON, with nulls
        /// omitted and dates written as yyyy-MM-dd HH:mm:ss. If no token is held, one is fetched
        /// first; if it is still empty, the call fails before any request is sent.
        /// </summary>
        public string Call<T>(string relatedUrl, string model)
        {
            try
            {
                if (string.IsNullOrEmpty(_token)) GetToken();
                if (string.IsNullOrEmpty(_token)) throw new BusinessException("未获取到token");
                var result = CallService<T>(relatedUrl, model);
                var currentType = typeof(T);

                if (currentType.IsPrimitive || result is string)
                {
                    return result.ToString();
                }

                return JsonConvert.SerializeObject(result, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore,
                    DateFormatString = "yyyy-MM-dd HH:mm:ss",
                    Formatting = Formatting.Indented //格式化
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Typed variant with the same token precondition. It serializes model into the envelope
        /// and returns the deserialized v. timeOut is in milliseconds and defaults to 6000.
        /// </summary>
        public TR Call<TA, TR>(string relatedUrl, TA model, int timeOut=6000)
        {
            try
            {
                if (string.IsNullOrEmpty(_token)) GetToken();
                if (string.IsNullOrEmpty(_token)) throw new BusinessException("未获取到token");
                var result = CallService<TA, TR>(relatedUrl, model,timeOut);
                return result;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Replaces the held token with the cached one. If the cache has none, it requests a new
        /// token and caches it when it is non-empty. A token already held is discarded in favour of
        /// the cache result.
        /// </summary>
        public string GetToken()
        {
            _token = GetFromCache();
            if (string.IsNullOrEmpty(_token))
            {
                _token = GetCallService();
                SetToCache();
            }
            return _token;
        }

        string GetCallService()
        {
            TokenEntity tk = null;
            // The user is registered in UserContext to obtain a session id, which the service
            // exchanges for a token. At this point the held token is whatever the cache returned;
            // if that is null, tk is left out of the envelope.
            var ssid = UserContext.SetLoginUser(_user, false);
            // The payload is built by concatenation as {"Ssid":"..."}. A null reply yields a null
            // token.
            tk = CallService<TokenEntity>("SCMBaseService/GetTokenBySsid", "{ \"Ssid\":\"" + ssid + "\"}");
            return tk != null ? tk.Token : null;
        }

       

        string GetCacheKey()
        {
            // e.g. user id "u1" gives the key "u1_NetCoreApiToken".
            return _user.UserID + "_NetCoreApiToken";
        }

        string GetFromCache()
        {
            ICache cache = CacheManager.GetCache();
            return cache.Get<string>(GetCacheKey());            
        }

        void SetToCache()
        {
            if (!string.IsNullOrEmpty(_token))
            {
                ICache cache = CacheManager.GetCache();
                // The entry expires two hours after it is stored, measured in local time. Empty
                // tokens are never cached.
                cache.Set<string>(GetCacheKey(), _token, DateTime.Now.AddHours(2));
            }
        }

        /// <summary>
        /// Request envelope: v is the payload, tk the token, rid a transaction id (set only by the
        /// string-payload CallService), lg the language and ct the client tag.
        /// </summary>
        public class RequestArgs
        {
            public object v { get; set; }
            public string tk { get; set; }
            public string rid { get; set; }
            public string lg { get; set; }
            public string ct { get; set; }
        }

        /// <summary>
        /// Reply envelope: c is the status code as text, msg the message, rid a log id and v the
        /// result.
        /// </summary>
        public class RessultArgs<T>
        {
            public string c { get; set; }
            public string msg { get; set; }
            public string rid { get; set; }
            public T v { get; set; }
        }

        /// <summary>
        /// Posts model inside the envelope to baseUrl/relatedUrl, with both timeouts set to timeOut
        /// ms. Null envelope fields are omitted. Returns v when c is "200". Any other code throws a
        /// BusinessException carrying the code, message and log id.
        /// </summary>
        TR CallService<TA, TR>(string relatedUrl, TA model,int timeOut)
        {
            HttpItem item = new HttpItem();
            item.Method = "POST";
            item.ContentType = "application/json";
            item.URL = string.Format("{0}/{1}", _baseUrl, relatedUrl);
            item.Encoding = System.Text.Encoding.GetEncoding("utf-8");
            item.PostEncoding = System.Text.Encoding.GetEncoding("utf-8");

            item.Timeout = timeOut;
            item.ReadWriteTimeout = timeOut;
            
            item.Postdata = Newtonsoft.Json.JsonConvert.SerializeObject(new RequestArgs
            {
                tk = _token,
                v = model,
                lg = lg,
                 ct= "qt1.0"
            },
             new JsonSerializerSettings()
             {
                 NullValueHandling = NullValueHandling.Ignore,
                 DateFormatString = "yyyy-MM-dd HH:mm:ss",
                 Formatting = Formatting.Indented //格式化
             }           
           );
            var response = new HttpHelper().GetHtml(item);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // The message includes the raw response body, but not the token.
                throw new BusinessException("url"+this._baseUrl +"/"+ relatedUrl + ",状态码:" + response.StatusCode.ToString() + ";说明:" + response.StatusDescription + ";html:"+response.Html);
            }
            RessultArgs<TR> ret = null;
            try
            {
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<RessultArgs<TR>>(response.Html);
            }
            catch (Exception ex)
            {
                // The token is masked as *** before the failed request is logged, and then the
                // original exception is rethrown.
                var postdata = string.IsNullOrEmpty(_token) ? item.Postdata : item.Postdata.Replace(_token, "***");
                LogEx.LogInfo(string.Format("反序列化失败:Request={0},Response={1}", postdata, response.Html));
                throw ex;
            }
            if (ret.c == "200")
            {
                return ret.v;
            }
            else
            {
                // Code 505 drops the cached token and fetches a new one before throwing, so the
                // caller's retry uses the new token.
                if (ret.c == "505")
                {
                    CacheManager.GetCache().Remove(GetCacheKey());
                    GetToken();
                    throw new BusinessException("状态码:" + ret.c + ";说明:" + ret.msg + ";日志ID:" + ret.rid);

                }
                else
                {
                    throw new BusinessException("状态码:" + ret.c + ";说明:" + ret.msg + ";日志ID:" + ret.rid);
                }
            }
        }

        /// <summary>
        /// Follows the same flow as the typed overload, with three differences. model is a string,
        /// so v carries it as an escaped JSON string value rather than as an object. A transaction
        /// id is added as rid. No timeout is set, so the HttpItem timeouts keep their defaults. A
        /// leading slash is stripped from the path, e.g. "/a/b" becomes "a/b".
        /// </summary>
        T CallService<T>(string relatedUrl, string model)
        {
            if (relatedUrl.StartsWith("/")) relatedUrl = relatedUrl.Remove(0, 1);
            var item = new HttpItem();
            item.Method = "POST";
            item.ContentType = "application/json";
            item.URL = string.Format("{0}/{1}", _baseUrl, relatedUrl);

            item.Encoding = System.Text.Encoding.GetEncoding("utf-8");
            item.PostEncoding = System.Text.Encoding.GetEncoding("utf-8");
            item.Postdata = Newtonsoft.Json.JsonConvert.SerializeObject(new RequestArgs
            {
                tk = _token,
                v = model,
                rid =LogEx.GetTransactionId(),
                lg=lg,
                ct= "qt1.0"
            },
             new JsonSerializerSettings()
             {
                 NullValueHandling = NullValueHandling.Ignore,
                 DateFormatString = "yyyy-MM-dd HH:mm:ss",
                 Formatting = Formatting.Indented //格式化
             }
           );
            var response = new HttpHelper().GetHtml(item);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // Unlike the typed overload, this message leaves out the path and the response
                // body.
                throw new BusinessException("url" + this._baseUrl + "状态码:" + response.StatusCode.ToString() + ";说明:" + response.StatusDescription);
            }
            RessultArgs<T> ret = null;
            try
            {
                ret = Newtonsoft.Json.JsonConvert.DeserializeObject<RessultArgs<T>>(response.Html);
            }
            catch (Exception ex)
            {
                var postdata = string.IsNullOrEmpty(_token) ? item.Postdata : item.Postdata.Replace(_token, "***");
                LogEx.LogInfo(string.Format("反序列化失败:Request={0},Response={1}", postdata, response.Html));
                throw ex;
            }
            if (ret.c == "200")
            {
                return ret.v;
            }
            else
            {
                // As in the typed overload, code 505 clears the cached token and fetches a new one
                // before throwing. These messages carry no log id.
                if (ret.c == "505")
                {
                    CacheManager.GetCache().Remove(GetCacheKey());
                    GetToken();
                    throw new BusinessException("状态码:" + ret.c + ";说明:" + ret.msg);

                }
                else
                {
                    throw new BusinessException("状态码:" + ret.c + ";说明:" + ret.msg);
                }
            }
        }
    }


    /// <summary>
    /// Reply payload of GetTokenBySsid.
    /// </summary>
    public class TokenEntity
    {
        public string Token { get; set; }
    }

    /// <summary>
    /// Names a stored file by the path sent as the download query value.
    /// </summary>
    public class DownFileInfo
    {
        public string FilePath { get; set; }
    }

    public class FileUploadInfo
    {

        #region Properties

        /// <summary>
        /// 文件名 含后缀
        /// </summary>
        /// <value>The name of the file.</value>
        public string FileName { get; set; }

        /// <summary>
        /// 文件ID 
        /// 用于下载文件使用
        /// </summary>
        /// <value>The unique identifier.</value>
        public string Guid { get; set; }

       
        #endregion Properties

    }
}
