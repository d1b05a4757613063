/*
 * Loads one XML configuration document and answers typed lookups from it. The document comes from
 * the Allevik.FrameWorkCore.Config file in the application base directory when that file exists;
 * otherwise it comes from the XML string that InitIntoCache stored in the shared cache, and a
 * process with neither fails on its first lookup. Two lazily built views hold the data: an
 * XmlDocument queried by XPath, and an XElement built from that same XmlDocument, so both read one
 * source. Most getters read one element or attribute and fall back to a fixed default when it is
 * absent. A few keep their result in static fields for the life of the process.
 */
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Linq;

namespace Allevik.FrameWorkCore
{
    /// <summary>
    /// 配置类 - 缓存中放的是xml string
    /// </summary>
    public class AllevikFrameWorkCoreConfig
    {
        #region 配置文件是否路径，还是GlobalCache.Lease服务端自启动过程中序列化
        /// <summary>
        /// Holds the XmlDocument view; the first call to GetConfigXml forces it to load.
        /// </summary>
        private static Lazy<XmlDocument> ConfigXmlDocument = new Lazy<XmlDocument>(InitXmlDocumentFunction);

        /// <summary>
        /// Caches the result of the file existence check: empty means not checked yet, "Y" means
        /// the file exists and "N" means it does not.
        /// </summary>
        private static string configIsLocal = "";
        #endregion

        #region 配置文件路径
        /// <summary>
        /// Captured once when the type is first initialized, so it records when this class was
        /// first touched in the process rather than when the host started.
        /// </summary>
        public readonly static DateTime SystemUpDate = DateTime.Now;
        /// <summary>
        /// Holds the XElement view, which is built from the XmlDocument view rather than read from
        /// disk a second time.
        /// </summary>
        private static Lazy<XElement> ConfigXElement = new Lazy<XElement>(InitXElementFunction);

        /// <summary>
        /// The fixed location of the local config file, combined with the application base
        /// directory.
        /// </summary>
        private static string configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Allevik.FrameWorkCore.Config");
        #endregion

        #region 缓存 key

        /// <summary>
        /// The cache key whose string InitXmlDocumentFunction reads back when no local file exists.
        /// </summary>
        public const string cacheKeyXmlDocument = "cacheKeyXmlDocument";
        public const string cacheKeyXElement = "cacheKeyXElement";

        #endregion

        #region 初始化缓存
        /// <summary>
        /// Reads the local file and publishes its text under both cache keys, with an expiry of now
        /// plus CacheManager.LongTimeSpan, so that processes without the file can load from the
        /// cache. The file must exist here; any failure is logged to a local file and rethrown to
        /// the caller.
        /// </summary>
        public static void InitIntoCache()
        {
            try
            {
                ICache cache = CacheManager.GetCache();
                XElement cfgelement = XElement.Load(configFilePath);
                cache.Set<string>(cacheKeyXElement, cfgelement.ToString(), DateTime.Now.Add(CacheManager.LongTimeSpan));
                XmlDocument doc = new XmlDocument();
                doc.Load(configFilePath);
                cache.Set<string>(cacheKeyXmlDocument, doc.InnerXml, DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
            catch (Exception err)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.InitIntoCache", err);
                throw err;
            }
        }
        #endregion
        /// <summary>
        /// Returns the Value attribute of the first OracleInstance element found anywhere in the
        /// document. When the element or its attribute is missing, it returns the fixed string
        /// "scm" instead.
        /// </summary>
        public static string GetOracleInstance()
        {
            try
            {
                var list = GetConfigXml().SelectNodes("//OracleInstance");
                if (list != null && list.Count != 0 && list[0].Attributes != null && list[0].Attributes["Value"] != null)
                {
                    return list[0].Attributes["Value"].Value;
                }
                else
                {
                    return "scm";
                }
            }
            catch (Exception err)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.GetOracleInstance", err); throw err;
            }
        }
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory keeps a thrown exception and rethrows it on every
        /// later read. Swapping in a new Lazy whenever no value was created therefore retries a
        /// failed load on the next call instead of failing forever. Once a load succeeds, the same
        /// document is returned for the rest of the process.
        /// </summary>
        public static XmlDocument GetConfigXml()
        {
            if (ConfigXmlDocument.IsValueCreated)
            {
                return ConfigXmlDocument.Value;
            }
            ConfigXmlDocument = new Lazy<XmlDocument>(InitXmlDocumentFunction);
            return ConfigXmlDocument.Value;
        }



        /// <summary>
        /// Uses the same swap-and-retry pattern as GetConfigXml, for the XElement view.
        /// </summary>
        public static XElement GetConfigXElement()
        {
            if (ConfigXElement.IsValueCreated)
            {
                return ConfigXElement.Value;
            }
            ConfigXElement = new Lazy<XElement>(InitXElementFunction);
            return ConfigXElement.Value;
        }
        /// <summary>
        /// Touches the disk only once, and only in the first call that finds configIsLocal empty. A
        /// file added or removed later is not noticed.
        /// </summary>
        public static bool ConfigFileIsExist()
        {
            if (string.IsNullOrEmpty(configIsLocal))
            {
                configIsLocal = File.Exists(configFilePath) ? "Y" : "N";
            }
            return configIsLocal == "Y";
        }

        /// <summary>
        /// 根据key获取Config文件里的配置url
        /// </summary>
        /// <param name="apiName">key(TMS、ScmWebApi、MainWeb、EDI)</param>
        /// <returns>返回url</returns>
        public static string GetApiUrl(string apiName)
        {
            // Returns only the address part of GetApiUrlEx, so the result is null when no url
            // entry matches.
            var re = GetApiUrlEx(apiName);
            return re?.v1;
        }

        /// <summary>
        /// 根据key获取Config文件里的配置
        /// </summary>
        /// <param name="apiName"></param>
        /// <returns></returns>
        public static ComboxClass<string /*url*/, bool /*enable*/> GetApiUrlEx(string apiName)
        {
            // Starts with v2 false, so an entry without EnableApi="true" counts as not enabled.
            ComboxClass<string, bool> cbx = new ComboxClass<string, bool>();
            var root = GetConfigXElement();
            // Names are compared after ToUpper on both sides, so Name="tms" matches "TMS". Every
            // url element needs a Name attribute, because the comparison reads it directly. When
            // several entries match, only the first in document order is used.
            if (root.Element("AllevikAPI") != null
                && root.Element("AllevikAPI").Elements("url") != null
                && root.Element("AllevikAPI").Elements("url").Any(a => a.Attribute("Name").Value.ToUpper() == apiName.ToUpper())
                )
            {
                var nodeList = root.Element("AllevikAPI").Elements("url").Where(a => a.Attribute("Name").Value.ToUpper() == apiName.ToUpper()).ToList();

                cbx.v1 = nodeList[0].Attribute("Adress").Value;
                // EnableApi is lowercased before the comparison, so "True" and "TRUE" also enable
                // the entry; a missing attribute leaves v2 false.
                if (nodeList[0].Attribute("EnableApi")?.Value?.ToLower() == "true") cbx.v2 = true;
            }
            // Logs on every call, not only the first, and states whether the API entry was enabled
            // or the WCF link is used by default.
            if (!cbx.v2)
            {
                //系统首次初始化打印日志（打印是否有激活Api）
                LogEx.LogInfo($"AllevikFrameWorkCoreConfig.GetApiUrlEx 初始化取值 apiName={apiName} 默认采用WCF链接");
            }
            else
            {
                //系统首次初始化打印日志（打印是否有激活Api）
                LogEx.LogInfo($"AllevikFrameWorkCoreConfig.GetApiUrlEx 初始化取值 apiName={apiName} 激活Api={cbx.v2},api配置地址：{cbx.v1}");
            }
            return cbx;
        }

        /// <summary>
        /// 以前功能权限用到跨域白名单
        /// </summary>
        /// <returns></returns>
        public static string[] GetCrossSiteWhiteList()
        {
            // The value is lowercased and then split on semicolons, dropping empty pieces; for
            // example "A.com;;b.COM" gives ["a.com", "b.com"].
            var root = GetConfigXElement();
            var cbx = root?.Element("CrossSiteWhiteList")?.Attribute("value")?.Value?.ToLower();
            // Returns null rather than an empty array when the element, its value attribute or its
            // text is missing or empty.
            if (string.IsNullOrEmpty(cbx))
                return null;
            return cbx.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }
        /// <summary>
        /// v1 carries the baidu attribute and v2 the google attribute. Each one that is missing or
        /// empty is replaced by its own fixed default string, so neither part comes back empty.
        /// </summary>
        public static ComboxClass<string, string> GetMapKey()
        {
            var root = GetConfigXElement();
            var v1 = root.Element("MapKey");
            ComboxClass<string, string> cbx = new ComboxClass<string, string>();
            if (v1 != null)
            {
                if (v1.Attribute("baidu") != null) cbx.v1 = v1.Attribute("baidu").Value;
                if (v1.Attribute("google") != null) cbx.v2 = v1.Attribute("google").Value;
            }
            if (string.IsNullOrEmpty(cbx.v1)) cbx.v1 = "YOUR_BAIDU_MAP_KEY";
            if (string.IsNullOrEmpty(cbx.v2)) cbx.v2 = "YOUR_GOOGLE_MAP_KEY";
            return cbx;
        }
        public static string GetMapKeyByLg()
        {
            string lg = Allevik.FrameWorkCore.UserSession.UserContext.GetUserLanguages();
            var map = GetMapKey();
            // Only the exact lowercase tag "zh-cn" selects v1; every other language string,
            // including "zh-CN", gets v2.
            if (lg == "zh-cn") return map.v1; else return map.v2;
        }
        /// <summary>
        /// Returns null when the SSOLoginUrl element or its Value attribute is absent.
        /// </summary>
        public static string GetSSOLoginUrl()
        {
            XElement root = GetConfigXElement();
            if (root.Element("SSOLoginUrl") != null)
            {
                var v1 = root.Element("SSOLoginUrl");
                if (v1.Attribute("Value") != null) return v1.Attribute("Value").Value;
            }
            return null;
        }

        /// <summary>
        /// Dictionary<主库名称,从库ip>
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, List<string>> GetDbSlaveConfigInXml()
        {
            // Each DBSlave element becomes one entry, keyed "Name,DBType,MasterIP". For example,
            // Name="main", DBType="Oracle", MasterIP="m1" and SlaveIP="s1" give the key
            // "main,Oracle,m1" with the list ["s1"].
            try
            {
                XElement element = GetConfigXElement();
                Dictionary<string, List<string>> data = new Dictionary<string, List<string>>();

                if (element.Element("DBSlaveConfig") != null && element.Element("DBSlaveConfig").Elements("DBSlave") != null)
                {
                    List<XElement> db = element.Element("DBSlaveConfig").Elements("DBSlave").ToList();
                    foreach (var infos in db)
                    {
                        // A SlaveIP holding a comma is rejected with a BusinessException, so each
                        // list holds exactly one address. Two elements that produce the same key
                        // make Dictionary.Add throw. Both errors are logged and rethrown.
                        if (infos.Attribute("SlaveIP").Value.Contains(","))
                        {
                            throw new Allevik.FrameWorkCore.ExceptionEx.BusinessException("Not Support More than one slave Database");
                        }
                        else
                        {
                            data.Add(infos.Attribute("Name").Value + "," + infos.Attribute("DBType").Value + "," + infos.Attribute("MasterIP").Value, infos.Attribute("SlaveIP").Value.Split(',').ToList());
                        }
                    }
                }
                return data;
            }
            catch (Exception exp)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.GetDbSlaveConfigInXml", exp);
                throw exp;
            }
        }

        /// <summary>
        /// 获取tms节点的api地址
        /// </summary>
        /// <returns></returns>
        public static string GetTMSApiUrl()
        {
            // Goes through GetApiUrl, so it also writes the GetApiUrlEx log line.
            return GetApiUrl("TMS");

        }      
        public static string GetApps()
        {
            return null;
        }
        public static void CheckWCFWhiteIP()
        {
            try
            {
                // The whitelist is read once and then kept in wcfWhiteIP for the life of the
                // process.
                if (wcfWhiteIP == null)
                {
                    var list = GetConfigXml().SelectNodes("//WcfWhiteIP");
                    if (list != null && list.Count != 0 && list[0].Attributes != null && list[0].Attributes["Value"] != null)
                    {
                        // The value is split on commas without trimming, so "a, b" yields "a" and
                        // " b". Entries must therefore be written without spaces to match the
                        // caller's address exactly.
                        wcfWhiteIP = list[0].Attributes["Value"].Value.Split(',').ToList();
                    }
                    else
                    {
                        // A missing WcfWhiteIP element or Value attribute gives the wildcard list,
                        // which lets every caller through.
                        wcfWhiteIP = new List<string>() { "*" };
                    }
                }
                string ip = LogEx.GetIP();
                // Rejects a caller only when all of these hold: the list has no "*", an HTTP
                // context exists, the caller's IP is known, and that IP is not listed. Calls
                // without an HTTP context or without a resolvable IP pass.
                if (!wcfWhiteIP.Contains("*") && ServiceLocator.HttpContext != null && !string.IsNullOrEmpty(ip) && !wcfWhiteIP.Contains(ip))
                {
                    throw new Allevik.FrameWorkCore.ExceptionEx.BusinessException("限制访问WCF服务");
                }
            }
            catch (Exception exp)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.CheckWCFWhiteIP", exp);
                throw exp;
            }
        }
        /// <summary>
        /// Stays null until the first call to CheckWCFWhiteIP fills it.
        /// </summary>
        private static List<string> wcfWhiteIP = null;

        #region webWork
        public static bool WebWorkIsConfig()
        {
            XElement root = GetConfigXElement();
            // Elements never returns null, so the result depends only on whether a WebWorkServer
            // element exists under the root. Each call also writes a log line.
            if (root.Element("WebWorkServer") != null && root.Element("WebWorkServer").Elements("WebWork") != null)
            {
                LogEx.LogInfo("WebWork使用集中配置");
                return true;
            }
            else
            {
                LogEx.LogInfo("WebWork使用本地配置");
                return false;
            }
        }

        #endregion

        public static bool MessageIsConfig()
        {
            XElement root = GetConfigXElement();
            // Uses the same test as WebWorkIsConfig, for the MessageServer element.
            if (root.Element("MessageServer") != null && root.Element("MessageServer").Elements("Message") != null)
            {
                LogEx.LogInfo("Message使用集中配置");
                return true;
            }
            else
            {
                LogEx.LogInfo("Message使用本地配置");
                return false;
            }
        }
        /// <summary>
        /// Returns the ReadInstanceCount attribute of the Message entry matching this host's
        /// address. A non-numeric value throws a BusinessException. When no entry or attribute is
        /// found, it returns 0, unlike the two size getters below, which return 1.
        /// </summary>
        public static int MessageGetReadInstanceCount()
        {

            var ele = MatchElementByCurrentIP("MessageServer", "Message", "IP");
            if (ele != null && ele.Attribute("ReadInstanceCount") != null)
            {
                var att = ele.Attribute("ReadInstanceCount");
                int tc = 1;
                if (int.TryParse(att.Value, out tc))
                {
                    LogEx.LogInfo("Message使用集中配置,ReadInstanceCount" + tc.ToString());
                    return tc;
                }
                else
                {
                    throw new BusinessException("MessageServer中的Message节点ReadInstanceCount属性配置的不是数字");
                }
            }
            else
            {
                LogEx.LogInfo("Message未匹配到本机IP的配置信息");
                return 0;
            }
        }

        /// <summary>
        /// Returns the PageSize of the Message entry matching this host's address. A non-numeric
        /// value throws a BusinessException; when no entry or attribute is found, it falls back to
        /// 1.
        /// </summary>
        public static int MessageGetPageSize()
        {
            var ele = MatchElementByCurrentIP("MessageServer", "Message", "IP");
            if (ele != null && ele.Attribute("PageSize") != null)
            {
                var att = ele.Attribute("PageSize");
                int tc = 1;
                if (int.TryParse(att.Value, out tc))
                {
                    LogEx.LogInfo("Message使用集中配置,PageSize" + tc.ToString());
                    return tc;
                }
                else
                {
                    throw new BusinessException("MessageServer中的Message节点PageSize属性配置的不是数字");
                }
            }
            else
            {
                LogEx.LogInfo("Message未匹配到本机IP的配置信息");
                return 1;
            }
        }






        #region WebWork
        /// <summary>
        /// 获取 当前WebWork单元的线程数
        /// </summary>
        /// <returns></returns>
        public static int WebWorkGetCurrentThreadCount()
        {
            // Returns the ThreadCount of the WebWork entry matching this host's address, parsed as
            // an int. When no entry matches, it falls back to 1.
            var ele = MatchElementByCurrentIP("WebWorkServer", "WebWork", "IP");
            if (ele != null)
            {
                var att = ele.Attribute("ThreadCount");
                int tc = 1;
                if (int.TryParse(att.Value, out tc))
                {
                    LogEx.LogInfo("WebWork使用集中配置,ThreadCount" + tc.ToString());
                    return tc;
                }
                else
                {
                    throw new BusinessException("WebWorkServer中的WebWork节点IP属性配置的不是数字");
                }
            }
            else
            {
                LogEx.LogInfo("WebWork未匹配到本机IP的配置信息");
                return 1;
            }
        }

        #endregion
        /// <summary>
        /// Resolves this machine's name to all of its IPv4 and IPv6 addresses. It returns the first
        /// child element, in document order, whose IP attribute equals the string form of any of
        /// those addresses. The comparison is an exact string match, so a value with extra spaces
        /// or a different IPv6 spelling never matches. It returns null when the root element is
        /// missing or nothing matches.
        /// </summary>
        private static XElement MatchElementByCurrentIP(string rootElement, string childElement, string IPAttrName)
        {
            var hostName = Dns.GetHostName(); //本机名   
            var hostIp = Dns.GetHostAddresses(hostName);    //会返回所有地址，包括IPv4和IPv6  

            XElement root = GetConfigXElement();
            XElement ws = root.Element(rootElement);
            if (ws != null && ws.Elements(childElement) != null)
            {
                var ws1 = ws.Elements(childElement).ToList();
                foreach (var notr in ws1)
                {
                    var att = notr.Attribute(IPAttrName);
                    if (att != null)
                    {
                        foreach (var ip in hostIp)
                        {
                            if (att.Value == ip.ToString())
                            {
                                return notr;
                            }
                        }
                    }
                }
                return null;
            }
            return null;
        }

        #region Login Settings
        /// <summary>
        /// Set on the first call and kept afterwards, including the -1 defaults when the node is
        /// missing or reading fails.
        /// </summary>
        private static ComboxClass<long, long> _loginSettings;
        public static ComboxClass<long, long> GetLoginSettings()
        {
            if (_loginSettings != null) return _loginSettings;
            // Assigned before parsing, so a later exception still leaves the -1 defaults cached.
            _loginSettings = new ComboxClass<long, long>() { v1 = -1, v2 = -1 };
            try
            {
                var node = GetConfigXml().SelectSingleNode("//LoginSettings");
                if (node != null)
                {
                    long tLoginTimeOut = -1, tActiveTimeOut = -1;
                    if (node.Attributes["LoginTimeOut"] != null && long.TryParse(node.Attributes["LoginTimeOut"].Value, out tLoginTimeOut))
                    {
                        // Converts hours to TimeSpan ticks of 100 ns: one hour is 3600 ×
                        // 10,000,000 ticks. For example, LoginTimeOut="2" gives 72,000,000,000
                        // ticks.
                        _loginSettings.v1 = tLoginTimeOut * 60 * 60 * 10000 * 1000;
                    }

                    // A missing or non-numeric ActiveTimeOut leaves v2 at -1, independently of v1.
                    if (node.Attributes["ActiveTimeOut"] != null && long.TryParse(node.Attributes["ActiveTimeOut"].Value, out tActiveTimeOut))
                    {
                        _loginSettings.v2 = tActiveTimeOut * 60 * 60 * 10000 * 1000;
                    }
                }
            }
            catch (Exception err) { LogEx.LogError(err); }
            return _loginSettings;
        }
        #endregion
        #region 是否https并且需要让所有Cookie在Https下传输
        /// <summary>
        /// Returns true only for an HTTPS request whose HttpCookie element has Secure set to
        /// "true", in any letter case accepted by bool.TryParse. Plain HTTP, a missing context or
        /// node, an unparsable value and any exception all give false.
        /// </summary>
        public static bool IsSecureConnection()
        {
            bool result = false;
            try
            {
                if (ServiceLocator.HttpContext != null && ServiceLocator.HttpContext.Request.IsHttps)
                {
                    var node = GetConfigXml().SelectSingleNode("//HttpCookie");
                    if (node != null)
                    {
                        // A failed TryParse writes false into result, so an unparsable value also
                        // yields false.
                        if (node.Attributes["Secure"] != null && bool.TryParse(node.Attributes["Secure"].Value, out result))
                        {
                            return result;
                        }
                    }
                }
                return result;
            }
            catch (Exception err)
            {
                LogEx.LogError(err);
            }
            return result;
        }
        #endregion


        public static List<string> GetFtpFileFilter()
        {
            XElement root = GetConfigXElement();
            var v1 = root.Element("UploadFileFilter");
            // Elements must be separated by commas only; the list is lowercased and not trimmed,
            // so "PDF, Zip" yields "pdf" and " zip".
            string filter = "";
            if (v1 != null)
            {
                if (v1.Attribute("value") != null) filter = v1.Attribute("value").Value;
            }
            // Used when the UploadFileFilter element or its value attribute is missing or empty.
            if (string.IsNullOrEmpty(filter)) filter = "xls,xlsx,txt,jpg,gif,rar,csv,pdf,png,jpeg,doc,docx,heic,frx,bmp,rtf,tif,mp3,mp4,m4a,amr,wav,pma,aac,wps,msg,edi,odt,dot,jfif,zip,ppt,7z,tmp,xml";
            return filter.ToLower().Split(',').ToList();
        }

        private static XElement InitXElementFunction()
        {
            // Reads the document through an XPath navigator, so this view comes from the same file
            // or cache text that GetConfigXml chose.
            return XElement.Load(GetConfigXml().CreateNavigator().ReadSubtree());
        }

        /// <summary>
        /// Prefers the local file. It falls back to the cacheKeyXmlDocument string only when the
        /// file is absent, and throws when neither is available. Errors are logged to a local file
        /// and rethrown, which leaves the Lazy without a value so the next getter call retries.
        /// </summary>
        private static XmlDocument InitXmlDocumentFunction()
        {
            try
            {
                if (ConfigFileIsExist())
                {
                    XmlDocument fileDoc = new XmlDocument();
                    fileDoc.Load(configFilePath);
                    return fileDoc;
                }
                ICache cache = CacheManager.GetCache();
                string xml = cache.Get<string>(cacheKeyXmlDocument);
                if (xml != null)
                {
                    XmlDocument cacheDoc = new XmlDocument();
                    cacheDoc.LoadXml(xml);
                    return cacheDoc;
                }
                throw new Exception("无法从本地或缓存中加载Allevik.frameworkCore.config文件");
            }
            catch (Exception err)
            {
                LogEx.LogErrorLocalFile("AllevikFrameWorkCoreConfig.GetConfigXml", err);
                throw err;
            }
        }
    }
}
