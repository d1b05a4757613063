/*
 * Static logging facade over five log4net loggers (default, local file, business, request, WCF)
 * that it gets once from AllevikLogManager by log type. Almost every public write method follows
 * the same path: ensure a transaction id exists in the call context, return early if the logger is
 * null or the level is disabled, shorten the message where applicable, and build a record through
 * a private builder. The builder stamps the record with the transaction id, user, Ttid, host and
 * application name before it is passed to the logger. The transaction id and the current business
 * group title live in call-context slots shared by all these methods, so records written in one
 * flow share them. Helper methods report appender queue lengths and names, flush buffering
 * appenders, read the log web URL from configuration, and get the client IP.
 */
using log4net;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Allevik.FrameWorkCore;

namespace Allevik.FrameWorkCore.Log
{

    public static class LogEx
    {
        static object _this = new object();

        /// <summary>
        /// InitTransactionId stores the current tick count under this key and GetTransactionId
        /// reads it back, so each record in one flow gets the same id.
        /// </summary>
        const string TransactionIdStr = "LogTransactionId";      //事务ID全部都要塞入该上下文变量里面，特殊情况
        /// <summary>
        /// Call-context key for the business group title. LogBusiness sets it when given a
        /// non-empty title, and later LogBusiness calls with no title read it.
        /// </summary>
        const string BusinessIdStr = "BusinessId";

        #region

        /// <summary>
        /// These loggers are resolved once, when the class is first used. Any of them may be null,
        /// and each method that writes to one returns without logging in that case.
        /// </summary>
        static ILog _logInfo = AllevikLogManager.GetManager().GetLogger(AllevikLogType.Default);
        static ILog _logtxt = AllevikLogManager.GetManager().GetLogger(AllevikLogType.Localfile);
        static ILog _logBusiness = AllevikLogManager.GetManager().GetLogger(AllevikLogType.Business);
        static ILog _logRequest = AllevikLogManager.GetManager().GetLogger(AllevikLogType.Request);
        static ILog _logWCF = AllevikLogManager.GetManager().GetLogger(AllevikLogType.WCF);
        readonly static StringBuilder Builder = new StringBuilder();

        #endregion

        #region 队列 

        private static Queue<LogEntity> messageQueue = new Queue<LogEntity>();
        /// <summary>
        /// 获取队列里面的数量
        /// </summary>
        /// <returns></returns>
        public static int GetLogerQueneCount()
        {
            // Searches every appender in the repository of the default logger. It returns the
            // queue length of the first AllevikLog4NetAppender whose name contains "Default", or 0
            // when none matches or the logger is missing.
            if (_logInfo != null)
            {
                var Appenders = _logInfo.Logger.Repository.GetAppenders();
                foreach (var apd in Appenders)
                {
                    if (apd is AllevikLog4NetAppender)
                    {
                        AllevikLog4NetAppender f = apd as AllevikLog4NetAppender;
                        if (f != null && f.Name.Contains("Default"))
                        {
                            return f.LogQueueCount;
                        }
                    }
                }
            }
            return 0;
        }

        public static string GetLogerAppenders()
        {
            StringBuilder sbuilder = new StringBuilder();
            if (_logInfo != null)
            {
                var Appenders = _logInfo.Logger.Repository.GetAppenders();
                foreach (var apd in Appenders)
                {
                    // An HTML line break follows each name, so appenders named A and B give
                    // "A<br/>B<br/>". The result is an empty string when the default logger is
                    // missing.
                    sbuilder.Append(apd.Name);
                    sbuilder.Append("<br/>");
                }
            }

            return sbuilder.ToString();
        }

        /// <summary>
        /// 获取队列里面的数量
        /// </summary>
        /// <returns></returns>
        public static int GetLogerBusinessQueneCount()
        {
            if (_logInfo != null)
            {
                // The business count also searches the default logger's repository, so it finds a
                // "Business" appender only if that appender is registered in the same repository.
                var Appenders = _logInfo.Logger.Repository.GetAppenders();
                foreach (var apd in Appenders)
                {
                    if (apd is AllevikLog4NetAppender)
                    {
                        AllevikLog4NetAppender f = apd as AllevikLog4NetAppender;
                        if (f != null && f.Name.Contains("Business"))
                        {
                            return f.LogQueueCount;
                        }
                    }
                }
            }
            return 0;
        }

        #endregion

        #region 日志业务逻辑处理

        /// <summary>
        /// 外部设置唯一流水号方法
        /// </summary>
        /// <param name="id"></param>
        public static void SetTransactionId(string id)
        {
            // InitTransactionId only creates an id when this key is empty, so later log calls in
            // the same context reuse the value set here.
            CallContext.LogicalSetData(TransactionIdStr, id);
        }

        /// <summary>
        /// 获取日志配置类型
        /// </summary>
        /// <returns></returns>
        public static List<LogConfig> GetLogConfig()
        {
            // Returns a two-item list: QtCopy of the Default config, then the Business one. Other
            // log types are left out.
            List<LogConfig> configs =
                new List<LogConfig>() {AllevikLogManager.GetManager().GetLoggerConfig(AllevikLogType.Default).QtCopy(),
            AllevikLogManager.GetManager().GetLoggerConfig(AllevikLogType.Business).QtCopy()};

            return configs;
        }


        #endregion

        #region 日志门面
        /// <summary>
        /// 获取唯一流水号值
        /// </summary>
        /// <returns></returns>
        public static string GetTransactionId()
        {
            string transycationID = string.Empty;
            // Creating the id on first use means the read below never meets a null slot. ExtID is
            // appended as text, so id 638000000000000000 with ExtID 12 gives
            // "63800000000000000012".
            if (CallContext.LogicalGetData(TransactionIdStr) == null)
            {
                InitTransactionId();
            }
            transycationID = CallContext.LogicalGetData(TransactionIdStr).ToString();
            if (CallContext.GetData("ExtID") != null)
            {
                transycationID += CallContext.GetData("ExtID").ToString();
            }
            return transycationID;
        }

        /// <summary>
        /// 初始化唯一流水号
        /// </summary>
        /// <param name="isCreate">是否强制重新生成
        /// false:表示如果没有唯一事务ID就生成
        /// true:表示强制重新生成
        /// </param>
        /// <param name="isTask">
        /// 是否是任务序列，如果要区分开来。
        /// </param>
        public static void InitTransactionId(bool isCreate = false, bool isTask = false)
        {
            // When isCreate is false, an existing id is kept, so one flow keeps a single id. When
            // isCreate is true, it is replaced with the current DateTime.Now tick count.
            if (isCreate || CallContext.LogicalGetData(TransactionIdStr) == null)
            {
                CallContext.LogicalSetData(TransactionIdStr, DateTime.Now.Ticks);
            }
            if (isTask)
            {
                // ExtID is the numeric sum, not a concatenation: task 5 on thread 7 stores 12.
                // Outside a task, Task.CurrentId is null, the sum is null, and GetTransactionId
                // appends nothing. It uses SetData, not LogicalSetData like the main id.
                CallContext.SetData("ExtID", Task.CurrentId + Thread.CurrentThread.ManagedThreadId);
            }
        }

        /// <summary>
        ///  保存请求
        /// </summary>
        /// <param name="info"></param>
        public static void LogRequest(string info, String reqPath)
        {
            // The transaction id is created before the enabled checks, so it exists even when
            // nothing is written.
            InitTransactionId();
            if (_logRequest == null)
                return;
            if (!_logRequest.IsInfoEnabled)
                return;
            // GetSubMsg cuts the message to 50000 characters, and GetLogRequest cuts the path to
            // 50.
            LogRequest logtxt = GetLogRequest(GetSubMsg(info), reqPath);
            _logRequest.Info(logtxt);
        }
        /// <summary>
        ///  WCF
        /// </summary>
        /// <param name="info"></param>
        public static void LogWCF(string info)
        {
            InitTransactionId();
            if (_logWCF == null)
                return;
            if (!_logWCF.IsInfoEnabled)
                return;
            LogWCF logtxt = GetLogWCF(GetSubMsg(info));
            _logWCF.Info(logtxt);
        }
        /// <summary>
        ///  保存文本
        /// </summary>
        /// <param name="info"></param>
        public static void LogInfo(string info)
        {
            // A single string argument binds to this overload rather than the params one, so
            // braces in info are never read as format placeholders.
            LogInfoByTransactionId(info, "");
        }

        public static void LogWarning(string info, string transactionId)
        {
            LogInfoByTransactionId(info, transactionId, true);
        }

        public static void LogWarning(string info)
        {
            LogInfoByTransactionId(info, "", true);
        }

        public static void LogInfoByTransactionId(string info, string transactionId, bool warning = false)
        {
            InitTransactionId();
            if (_logInfo == null)
                return;
            if (!_logInfo.IsInfoEnabled)
                return;
            LogEntity logtxt = GetLogEntity(GetSubMsg(info));
            // A null or empty transactionId keeps the id that GetLogEntity took from the call
            // context.
            if (!string.IsNullOrEmpty(transactionId))
            {
                logtxt.TransactionId = transactionId;
            }
            // Warnings go to the same default logger, but the gate above checks the Info level.
            if (warning)
                _logInfo.Warn(logtxt);
            else
                _logInfo.Info(logtxt);
        }


        /// <summary>
        /// 记录文本输出内容
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void LogInfo(string format, params object[] args)
        {
            InitTransactionId();
            if (_logInfo == null)
                return;
            if (!_logInfo.IsInfoEnabled)
                return;
            // Unlike LogBusiness, formatting runs even when args is empty, so format must be a
            // valid composite format string.
            string msg = string.Format(format, args);
            LogEntity logtxt = GetLogEntity(GetSubMsg(msg));
            _logInfo.Info(logtxt);
        }

        /// <summary>
        /// 记录错误输出内容
        /// </summary>
        /// <param name="error"></param>
        public static void LogError(string error)
        {
            InitTransactionId();
            if (_logInfo == null)
                return;
            if (!_logInfo.IsErrorEnabled)
                return;
            // The error text skips GetSubMsg and is logged at full length.
            LogEntity logtxt = GetLogEntity(error);
            _logInfo.Error(logtxt);
        }

        /// <summary>
        /// 记录错误输出内容
        /// </summary>
        /// <param name="error"></param>
        public static void LogError(string transacitonID, string error)
        {
            InitTransactionId();
            if (_logInfo == null)
                return;
            if (!_logInfo.IsErrorEnabled)
                return;
            LogEntity logtxt = GetLogEntity(error);
            // The given id replaces the context id even when it is null or empty.
            // LogInfoByTransactionId keeps the context id in that case.
            logtxt.TransactionId = transacitonID;
            _logInfo.Error(logtxt);
        }
        /// <summary>
        /// 记录异常输出内容
        /// </summary>
        /// <param name="ex"></param>
        public static void LogError(Exception ex)
        {
            InitTransactionId();
            // Business-level failures are logged at info level. These are a BusinessException, or
            // a FaultException<UserFriendlyError> whose detail HintLevel is Business. Any other
            // exception is logged as an error, using the text built by ExceptionTool.
            if (ex is BusinessException)
            {
                LogInfo(ex.Message);
            }
            else if (ex is FaultException<UserFriendlyError>
                    f && f.Detail.HintLevel == ExceptionLevel.Business)
            {
                LogInfo(ex.Message);
            }
            else
            {
                LogError(ExceptionTool.GetSimpleErrorMsgByEFException(ex));
            }
        }
        /// <summary>
        /// 记录调试输出内容
        /// </summary>
        /// <param name="msg"></param>
        public static void LogDebug(string msg)
        {
            InitTransactionId();
            if (_logInfo == null)
                return;
            if (!_logInfo.IsDebugEnabled)
                return;
            // Debug text is not shortened by GetSubMsg.
            LogEntity logtxt = GetLogEntity(msg);
            _logInfo.Debug(logtxt);
        }

        /// <summary>
        /// 记录文本本地文件输出内容
        /// </summary>
        /// <param name="msg"></param>
        public static void LogErrorLocalFile(string msg, Exception ex = null)
        {
            // Writes straight to the local-file logger, without building a record or touching the
            // transaction id. An exception, when given, is passed to log4net along with the
            // message.
            if (_logtxt != null)
            {
                if (ex == null)
                {
                    _logtxt.Error(msg);
                }
                else
                {
                    _logtxt.Error(msg, ex);
                }
            }
        }
        #endregion

        #region 业务日志

        public static void LogBusinessByID(string transactionId, string format, params object[] args)
        {
            InitTransactionId();
            if (_logBusiness == null)
                return;
            // The gate checks the Error level, but the record is written with Info, which still
            // applies the logger's own Info threshold.
            if (!_logBusiness.IsErrorEnabled)
                return;
            // Formatting is skipped when args is null or empty, so literal braces in format pass
            // through unchanged. Business text is never shortened by GetSubMsg.
            if (args != null && args.Length > 0)
                format = string.Format(format, args);
            LogBusiness logtxt = GetLogBusiness(format);
            // The given id replaces the context id, even when it is empty.
            logtxt.TransactionId = transactionId;
            _logBusiness.Info(logtxt);
        }
        public static void LogBusinessByID(string transactionId, string msg)
        {
            InitTransactionId();
            if (_logBusiness == null)
                return;
            if (!_logBusiness.IsErrorEnabled)
                return;
            LogBusiness logtxt = GetLogBusiness(msg);
            logtxt.TransactionId = transactionId;
            _logBusiness.Info(logtxt);
        }

        /// <summary>
        /// 记录文本输出内容
        /// </summary>
        /// <param name="info"></param>
        public static void LogBusiness(string info)
        {
            // An empty title means the record joins the group stored in the call context, if there
            // is one.
            LogBusiness("", info);
        }

        /// <summary>
        /// 记录文本输出内容
        /// </summary>
        /// <param name="format"></param>
        /// <param name="args"></param>
        public static void LogBusiness(string title, string format, params object[] args)
        {
            InitTransactionId();
            if (_logBusiness == null)
                return;
            if (!_logBusiness.IsErrorEnabled)
                return;
            string msg = format;
            if (args != null && args.Length > 0)
            {
                msg = string.Format(format, args);
            }
            LogBusiness logtxt = GetLogBusiness(msg);
            logtxt.GroupTitle = "";
            // A non-empty title starts a group. The title is stored for later calls and becomes
            // this record's Content, replacing the formatted message, and GroupTitle is set to
            // "group". For example, LogBusiness("Order", "x") writes Content "Order", and a later
            // LogBusiness("step1") writes Content "step1" with GroupTitle "Order".
            if (!string.IsNullOrEmpty(title))
            {
                //设置后续一系列的操作都使用该分组
                CallContext.LogicalSetData(BusinessIdStr, title);
                logtxt.Content = title;
                logtxt.GroupTitle = "group";
            }
            else
            {
                if (CallContext.LogicalGetData(BusinessIdStr) != null)
                {
                    logtxt.GroupTitle = CallContext.LogicalGetData(BusinessIdStr).ToString();
                }
            }
            // Written at Error level, whereas LogBusinessByID writes at Info.
            _logBusiness.Error(logtxt);
        }
        #endregion

        #region 记录日志环境

        public static bool IsDebugEnable()
        {
            return _logInfo != null && _logInfo.IsDebugEnabled;
        }

        public static string GetIP()
        {
            // Any exception while reading the request is swallowed, and an empty string is
            // returned.
            try
            {
                if (ServiceLocator.HttpContext.Request != null)
                {
                    String clientIp = "";
                    // The forwarded header can hold a comma-separated chain. Only its first entry
                    // is kept, trimmed, so "a, b" yields "a". If that gives nothing, REMOTE_ADDR
                    // is used, and any result is cut to 20 characters.
                    if (!String.IsNullOrEmpty(ServiceLocator.HttpContext.Request.Headers["X_FORWARDED_FOR"]))
                    {
                        clientIp = (ServiceLocator.HttpContext.Request.Headers["X_FORWARDED_FOR"]).FirstOrDefault()?.Split(',')[0].Trim();
                    }
                    if (String.IsNullOrEmpty(clientIp))
                    {
                        clientIp = (String)ServiceLocator.HttpContext.Request.Headers["REMOTE_ADDR"];
                    }
                    if (!String.IsNullOrEmpty(clientIp))
                    {
                        return clientIp.Length <= 20 ? clientIp : clientIp.Substring(0, 20);
                    }
                }
            }
            catch
            {
            }
            return "";
        }
        public static bool IsIP(string ip)
        {
            // Matches four dot-separated octets, each from 0 to 255. An octet of 256 fails, and
            // leading zeros such as 007 are accepted.
            return Regex.IsMatch(ip, @"^((2[0-4]\d|25[0-5]|[01]?\d\d?)\.){3}(2[0-4]\d|25[0-5]|[01]?\d\d?)$");
        }

        public static String GetAppNamespace()
        {
            return ServiceEnvironment.ServiceName;
        }
        #endregion

        #region private method

        private static LogRequest GetLogRequest(string msg, string path)
        {
            try
            {
                String userid = "";
                String specialArea = "System";
                // All four builders share this pattern. A caller who is not logged in gets an
                // empty user id and Ttid "System". If any step throws, a default-constructed
                // record is returned instead, so the failure does not reach the log call.
                if (UserContext.IsLogin())
                {
                    var user = UserContext.GetLoginUser();
                    userid = user.UserID;
                    specialArea = user.TTID;
                }
                // ReqPath keeps at most the first 50 characters of path, and ClientIp comes from
                // GetIP.
                var log = new LogRequest()
                {
                    Content = msg,
                    TransactionId = GetTransactionId(),
                    HostName = ServiceEnvironment.HostName,
                    HostIp = ServiceEnvironment.HostIp,
                    ClientIp = GetIP(),
                    ReqPath = (path.Length > 50) ? path.Substring(0, 50) : path,
                    UserId = userid,
                    Ttid = specialArea,
                    AppNamespace = GetAppNamespace(),
                    CreatedDate = DateTime.Now
                };
                return log;
            }
            catch
            {
                return new LogRequest();
            }
        }

        private static LogWCF GetLogWCF(string msg)
        {
            try
            {
                String userid = "";
                String specialArea = "System";
                if (UserContext.IsLogin())
                {
                    var user = UserContext.GetLoginUser();
                    userid = user.UserID;
                    specialArea = user.TTID;
                }
                // Same fields as GetLogEntity, without a client IP or request path.
                var log = new LogWCF()
                {
                    Content = msg,
                    TransactionId = GetTransactionId(),
                    HostName = ServiceEnvironment.HostName,
                    HostIp = ServiceEnvironment.HostIp,
                    UserId = userid,
                    Ttid = specialArea,
                    AppNamespace = GetAppNamespace(),
                    CreatedDate = DateTime.Now
                };
                return log;
            }
            catch
            {
                return new LogWCF();
            }
        }
        private static LogEntity GetLogEntity(string msg)
        {
            try
            {
                String userid = "";
                String specialArea = "System";
                if (UserContext.IsLogin())
                {
                    var user = UserContext.GetLoginUser();
                    userid = user.UserID;
                    specialArea = user.TTID;
                }
                var log = new LogEntity()
                {
                    Content = msg,
                    TransactionId = GetTransactionId(),
                    HostName = ServiceEnvironment.HostName,
                    HostIp = ServiceEnvironment.HostIp,
                    UserId = userid,
                    Ttid = specialArea,
                    AppNamespace = GetAppNamespace(),
                    CreatedDate = DateTime.Now
                };
                return log;
            }
            catch
            {
                return new LogEntity();
            }
        }

        private static LogBusiness GetLogBusiness(string msg)
        {
            try
            {
                String userid = "";
                String specialArea = "System";
                if (UserContext.IsLogin())
                {
                    var user = UserContext.GetLoginUser();
                    userid = user.UserID;
                    specialArea = user.TTID;
                }
                // Business records carry no host name or host IP. GroupTitle starts empty and is
                // filled in by LogBusiness.
                var log = new LogBusiness()
                {
                    Content = msg,
                    TransactionId = GetTransactionId(),
                    GroupTitle = "",
                    UserId = userid,
                    Ttid = specialArea,
                    AppNamespace = GetAppNamespace(),
                    CreatedDate = DateTime.Now
                };
                return log;
            }
            catch
            {
                return new LogBusiness();
            }
        }
        #endregion

        /// <summary>
        /// <see cref="log4net.Appender.BufferingAppenderSkeleton.Flush()"/>
        /// 
        /// </summary>
        public static void FlushBuffers()
        {
            // Only appenders in the "GrantRepository" repository are flushed; appenders that do
            // not buffer are skipped.
            var rep = LogManager.GetRepository("GrantRepository");
            foreach (var p in rep.GetAppenders())
            {
                // Only buffering appenders hold events in memory. Flush sends the held events to
                // the appender's target.
                log4net.Appender.BufferingAppenderSkeleton buffer = p as log4net.Appender.BufferingAppenderSkeleton;
                if (buffer != null)
                {
                    buffer.Flush();
                }
            }
        }

        #region private method

        /// <summary>
        /// Longest message GetSubMsg keeps unchanged. A 60000-character message becomes its first
        /// 50000 characters plus "...", 50003 in all.
        /// </summary>
        private static int cutLength = 50000;
        private static string GetSubMsg(string msg)
        {
            // Null and empty messages pass through unchanged.
            if (String.IsNullOrEmpty(msg) || msg.Length <= cutLength)
                return msg;
            return msg.Substring(0, cutLength) + "...";
        }

        #endregion


        /// <summary>
        /// 获取日志跳转地址
        /// </summary>
        /// <returns></returns>
        public static string GetLogWebUrl()
        {
            string logWebUrl = string.Empty;
            // Reads the WebUrl attribute of the logConfiguration element under the framework
            // config root. The result is an empty string when the root, the element or the
            // attribute is absent.
            XElement xElement = AllevikFrameWorkCoreConfig.GetConfigXElement();
            if (xElement != null && xElement.Element("logConfiguration") != null)
            {
                XElement logConfigNode = xElement.Element("logConfiguration");
                if (logConfigNode != null && logConfigNode.Attribute("WebUrl") != null)
                {
                    logWebUrl = logConfigNode.Attribute("WebUrl").Value;
                }
            }
            return logWebUrl;
        }
    }
}
