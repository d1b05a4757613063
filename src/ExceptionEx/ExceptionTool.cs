/*
 * Builds HTML-formatted diagnostic text for exceptions and warnings, and mails the most serious
 * ones. GetSimpleErrorMsgByEFException flattens an exception chain into text. The report builders
 * wrap that text with server, user, log ID and time details, ending each line with <br /> for the
 * mail body. SaveTTTTTTTTopBug mails such a report through SendEmailEx and logs the original
 * exception. CreateWarning limits repeated warnings through the cache, and the other helpers
 * capture request parameters or a ServerEntry snapshot.
 */
using System;
using System.Net;
using System.Text;
using System.Linq;

namespace Allevik.FrameWorkCore.ExceptionEx
{
    public class ExceptionTool
    {
        /// <summary>
        /// 致命错误
        /// </summary>
        public static void SaveTTTTTTTTopBug(Exception ex, string title)
        {
            // A failure while building or sending the mail is logged and swallowed. The finally
            // block logs the original exception whether or not the mail went out.
            try
            {
                var exceptionMessageContext = GetExceptionContext(ex, title);
                string mailTitle = "[Allevik]传送门已经打开,英雄们~快去消灭终极大Bug";
                // No recipient is passed, so the mail goes to the TopErrorTo address from the mail
                // configuration.
                new EmailEx.SendEmailEx().SendMail(mailTitle, exceptionMessageContext.ToString());
            }
            catch (Exception exx)
            {
                Log.LogEx.LogError(exx);
            }
            finally
            {
                Log.LogEx.LogError(ex);
            }
        }

        /// <summary>
        /// Nothing here is caught, so a DNS or session failure reaches the caller.
        /// SaveTTTTTTTTopBug handles this with its own catch.
        /// </summary>
        public static StringBuilder GetExceptionContext(Exception ex, string title)
        {
            var exceptionDesc = GetSimpleErrorMsgByEFException(ex);
            var exceptionMessageContext = new StringBuilder();
            exceptionMessageContext.AppendLine("0 级 Bug,请立即处理：<br />");
            exceptionMessageContext.AppendLine("服务器:" + Environment.MachineName + "<br />");
            exceptionMessageContext.AppendLine("访问地址:" + AllevikFrameWorkCoreConfig.GetApiUrl("Login") + "<br />");
            exceptionMessageContext.AppendLine("标题:" + title + "<br />");
            exceptionMessageContext.AppendLine("IP:" + GetServerIP() + "<br />");
            exceptionMessageContext.AppendLine("日志ID:" + Log.LogEx.GetTransactionId() + "<br />");
            exceptionMessageContext.AppendLine("时间:" + DateTime.Now + "<br />");
            exceptionMessageContext.AppendLine("操作人:" + (UserSession.UserContext.IsLogin() ? UserSession.UserContext.GetLoginUser().UserID : "未登录") + "<br />");
            exceptionMessageContext.AppendLine("租户ID:" + (UserSession.UserContext.IsLogin() ? UserSession.UserContext.GetLoginUser().TTID + "," + UserSession.UserContext.GetLoginUser().TTName : "未登录") + "<br />");
            exceptionMessageContext.AppendLine("当前目录:" + Environment.CurrentDirectory + "<br />");
            exceptionMessageContext.AppendLine("应用程序:" + Log.LogEx.GetAppNamespace() + "<br />");
            exceptionMessageContext.AppendLine("异常信息:" + exceptionDesc + "<br />");
            return exceptionMessageContext;
        }

        /// <summary>
        /// 获取serverIp
        /// </summary>
        public static string GetServerIP()
        {
            var ipHost = Dns.GetHostEntry(Dns.GetHostName());
            // Joins every address of the host, IPv4 and IPv6, with a semicolon after each one. Two
            // addresses give "A;B;", and none gives an empty string.
            string ip = ipHost.AddressList.Aggregate("", (current, t) => current + (t + ";"));
            return ip;
        }

        /// <summary>
        /// 获取异常信息
        /// </summary>
        public static string GetSimpleErrorMsgByServer(string message)
        {
            var errorDetailStr = new StringBuilder();

            // A failure stops adding lines, but the text built so far is still returned, so
            // callers always get a string.
            try
            {
                errorDetailStr.AppendLine(message + "<br />");
                errorDetailStr.AppendLine("服务器:" + Environment.MachineName + "<br />");
                var ipHost = Dns.GetHostEntry(Dns.GetHostName());
                string ip = ipHost.AddressList.Aggregate("", (current, t) => current + (t + ";"));
                errorDetailStr.AppendLine("IP:" + ip + "<br />");
                errorDetailStr.AppendLine("日志ID:" + Log.LogEx.GetTransactionId() + "<br />");
                errorDetailStr.AppendLine("时间:" + DateTime.Now + "<br />");
                errorDetailStr.AppendLine("操作人:" + (UserSession.UserContext.IsLogin() ? UserSession.UserContext.GetLoginUser().UserID : "未登录") + "<br />");
                errorDetailStr.AppendLine("当前目录:" + Environment.CurrentDirectory + "<br />");
                errorDetailStr.AppendLine("应用程序:" + Log.LogEx.GetAppNamespace() + "<br />");
            }
            catch (Exception exx)
            {
                Log.LogEx.LogError(exx);
            }

            var errorMsg = errorDetailStr.ToString();
            return errorMsg;
        }

        /// <summary>
        /// Removes repeats by message text. The first time a message is seen, a stack trace is
        /// logged and a top-level report is mailed. A one-day cache marker then suppresses that
        /// same message until it expires, while each different message has its own key.
        /// </summary>
        internal static void CreateWarning(string warningMsg)
        {
            try
            {
                //判断是否需要重复发警告邮件，如果为空或者过期表示需要
                var cache = Cache.CacheManager.GetCache();
                string cachekey = "Allevik_FrameWorkCore_ExceptionEx_ExceptionTool_CreateWarning_" + warningMsg;
                if (string.IsNullOrEmpty(cache.Get<string>(cachekey)))
                {
                    Log.LogEx.LogError("Allevik_FrameWorkCore_ExceptionEx_ExceptionTool_CreateWarning:" + warningMsg + new System.Diagnostics.StackTrace());
                    ExceptionEx.ExceptionTool.SaveTTTTTTTTopBug(new Exception(warningMsg + ",堆栈信息请查询日志ID"), "Power SCM Cloud 系统警告邮件");
                    // The marker is set only after the report step. If anything above throws,
                    // nothing is cached and the next call tries again.
                    cache.Set(cachekey, "Y", DateTime.Now.AddDays(1));
                }
            }
            catch (Exception exx)
            {
                Log.LogEx.LogError(exx);
            }
        }

        /// <summary>
        /// 获取异常信息
        /// </summary>
        public static string GetSimpleErrorMsgByServerException(Exception ex, string title)
        {
            var errorDetailStr = new StringBuilder();
            try
            {
                var errorMsg = GetSimpleErrorMsgByEFException(ex);
                errorDetailStr.AppendLine("0 级 Bug,请立即处理：<br />");
                errorDetailStr.AppendLine("标题:" + title + "<br />");
                errorDetailStr.AppendLine("服务器:" + Environment.MachineName + "<br />");
                var ipHost = Dns.GetHostEntry(Dns.GetHostName());
                string ip = ipHost.AddressList.Aggregate("", (current, t) => current + (t + ";"));
                errorDetailStr.AppendLine("IP:" + ip + "<br />");
                errorDetailStr.AppendLine("日志ID:" + Log.LogEx.GetTransactionId() + "<br />");
                errorDetailStr.AppendLine("时间:" + DateTime.Now + "<br />");
                errorDetailStr.AppendLine("操作人:" + (UserSession.UserContext.IsLogin() ? UserSession.UserContext.GetLoginUser().UserID : "未登录") + "<br />");
                errorDetailStr.AppendLine("当前目录:" + Environment.CurrentDirectory + "<br />");
                errorDetailStr.AppendLine("应用程序:" + Log.LogEx.GetAppNamespace() + "<br />");
                errorDetailStr.AppendLine("异常信息:" + errorMsg + "<br />");
            }
            catch (Exception exx)
            {
                Log.LogEx.LogError(exx);
            }
            finally
            {
                // Runs even if building the text fails, so each call logs the exception as well as
                // describing it.
                Log.LogEx.LogError(ex);
            }

            var errorResultMsg = errorDetailStr.ToString();
            return errorResultMsg;
        }

        /// <summary>
        /// 获取异常信息
        /// </summary>
        public static string GetSimpleErrorMsgByEFException(Exception ex)
        {
            var errorDetailStr = new StringBuilder();
            errorDetailStr.AppendLine(ex.Message + ex.StackTrace);
            // Walks the whole InnerException chain, outermost first, with one line of message plus
            // stack trace per level. An exception that was never thrown has a null StackTrace and
            // contributes only its message.
            while (ex.InnerException != null)
            {
                ex = ex.InnerException;
                errorDetailStr.AppendLine(ex.Message + ex.StackTrace);
            }
            return errorDetailStr.ToString();
        }
        /// <summary>
        /// 获取HttpContext参数
        /// </summary>
        public static string GetParametersFromRequest(Microsoft.AspNetCore.Http.HttpRequest request)
        {
            try
            {
                StringBuilder paramDic = new StringBuilder();
                var ab = request.Query.Keys;
                foreach (string key in ab)
                {
                    // Each query pair is written as " key:value," with a trailing comma.
                    paramDic.Append(" "+key + ":" + request.Query[key] + ",");
                }
                // Form is read only for form content types, because reading Form for other content
                // types throws.
                if (request.HasFormContentType)
                {
                    ab = request.Form.Keys;
                    foreach (string key in ab)
                    {
                        paramDic.Append(" " + key + ":" + request.Form[key] + ",");
                    }
                }
                if (request.ContentType != null && (request.ContentType.ToLower().IndexOf("json")>0 || request.ContentType.ToLower().IndexOf("xml") > 0)) {
                    var req = request.Body;
                    // Resets the position to 0 before and after reading, so later readers see the
                    // whole body. This needs a seekable body; otherwise setting Position throws
                    // and the catch returns the error text.
                    req.Position = 0;
                    byte[] buffer = new byte[req.Length];
                    req.Read(buffer, 0, buffer.Length);
                    req.Position = 0;
                    string inputStr = Encoding.UTF8.GetString(buffer);
                    if(!string.IsNullOrEmpty(inputStr))
                        paramDic.AppendFormat("InputStream:{0}", inputStr);
                }
                return paramDic.ToString();
            }
            catch
            {
                // Any failure returns a fixed message instead of throwing, so callers that log
                // parameters do not fail because of this step.
                return "获取参数错误";
            }
        }
        /// <summary>
        /// 获取HttpContext参数
        /// </summary>
        public static string GetParametersFromHttpActionContext(Microsoft.AspNetCore.Mvc.ActionContext context)
        {
            try
            {
                // Serializes the action's declared parameter descriptors, not the values bound
                // from the request. A null context gives an empty string.
                if (context != null && context.ActionDescriptor.Parameters != null)
                    return Newtonsoft.Json.JsonConvert.SerializeObject(context.ActionDescriptor.Parameters);
                return "";
            }
            catch
            {
                return "获取参数错误";
            }
        }

        public static ServerEntry GettServerErrorEntry(string appNamespace, Exception ex)
        {
            var ipHost = Dns.GetHostEntry(Dns.GetHostName());
            string ip = ipHost.AddressList.Aggregate("", (current, t) => current + (t + ";"));

            // Keeps the first dotted IPv4-style entry whose first part has two or three digits.
            // For a list with an IPv6 entry followed by an IPv4 entry, only the IPv4 one is
            // returned. With no match, the whole list is kept.
            var match = new System.Text.RegularExpressions.Regex(@"\d{2,3}([.]\d{1,3}){3}", System.Text.RegularExpressions.RegexOptions.Compiled).Match(ip);
            if (match.Success)
            {
                ip = match.Value;
            }
            ServerEntry serverEntry = new ServerEntry();
            serverEntry.CurrentDirectory = Environment.CurrentDirectory;
            serverEntry.HostName = ip;
            serverEntry.MachineName = Environment.MachineName;
            serverEntry.AppNamespace = appNamespace;
            serverEntry.CreateDate = DateTime.Now;
            // State 1 marks an error and carries the flattened exception text. State 0 leaves
            // Error null.
            if (ex != null)
            {
                serverEntry.State = 1;
                serverEntry.Error = GetSimpleErrorMsgByEFException(ex);
            }
            else {
                serverEntry.State = 0;
            }
            return serverEntry;
        }
    }
}
