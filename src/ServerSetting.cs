/*
 * ServerSetting must have Initlize called once with the built configuration and the system id
 * before its static accessors are used, because every accessor reads fields that Initlize sets.
 * LoadConfigFile can run earlier, since it reads JSON straight from disk. It reads
 * appsettings.json beside the application and uses its Conf node to choose the real configuration
 * file: a downloaded copy, a local path, or appsettings.json itself. It then returns that path
 * together with the Urls of the AppInfos entry for the given system id.
 */
using Microsoft.Extensions.Configuration;
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Allevik.FrameWorkCore
{
    /// <summary>
    /// 全局环境配置，包括本地和远程的appsetting根据config里的Conf  ConfigType getlocalpath远程，filepath本地路径
    /// </summary>
    public class ServerSetting
    {
        internal const string configFileName = "appsettings.json";

        /// <summary>
        /// Static and null until Initlize runs.
        /// </summary>
        static AppSetting appSetting;
        static AppInfo appInfo;
        static DbInfos dbInfos;

        static ConfigurationExtension configEx;
        /// <summary>
        /// configEx must be created first, because both AppSetting and GetConfigSession read from
        /// it. A missing AppInfos section throws. When no entry matches sysId, ignoring case,
        /// Current stays null without any error.
        /// </summary>
        public static void Initlize(IConfiguration config, string sysId)
        {
            configEx = new ConfigurationExtension(config);
            appSetting = new AppSetting(configEx);
            var conf = GetConfigSession<List<AppInfo>>("AppInfos");
            if (conf == null) throw new Exception("配置中获取的AppInfos为空");
            appInfo = conf?.Where(x => x.SysId.Equals(sysId, StringComparison.OrdinalIgnoreCase))?.FirstOrDefault();
            dbInfos = new DbInfos(configEx);
        }

        /// <summary>
        /// 加载配置文件
        /// </summary>
        /// <param name="sysId"></param>
        /// <returns></returns>
        public static (string filepath, string localUrls) LoadConfigFile(string sysId)
        {
            try
            {
                string appsettingFile = AppContext.BaseDirectory + configFileName;
                if (!File.Exists(appsettingFile)) throw new Exception("配置文件appsettings.json不存在");
                string appsettingValue = File.ReadAllText(appsettingFile, Encoding.UTF8);
                ConfigRoot conf = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigRoot>(appsettingValue);
                if (conf == null || conf.Conf == null) throw new Exception("appsetting.json的节点Conf为空");
                string configFilepath;
                // HttpFile downloads ConfigPath into temp/appsettings.json under the base
                // directory, overwriting any earlier copy. LocalPath uses ConfigPath as given. Any
                // other value reuses appsettings.json itself.
                switch (conf.Conf.ConfigType)
                {
                    case ConfigType.HttpFile:
                        string tempPath = AppContext.BaseDirectory + "temp";
                        string configFile = tempPath + System.IO.Path.DirectorySeparatorChar + configFileName;
                        using (var wc = new WebClientEx())
                        {
                            if (!Directory.Exists(tempPath)) Directory.CreateDirectory(tempPath);
                            wc.DownloadFile(conf.Conf.ConfigPath, configFile);
                        }
                        configFilepath = configFile; //远程url要转换成本地配置文件,并放置在temp目录下
                        break;
                    case ConfigType.LocalPath:
                        configFilepath = conf.Conf.ConfigPath;
                        break;
                    default:
                        configFilepath = appsettingFile;
                        break;
                }
                if (!File.Exists(configFilepath)) throw new Exception("请检查appsetting.json文件中Conf节点下的ConfigPath配置的路径是否存可以正常访问");
                string configJsonValue = File.ReadAllText(configFilepath, Encoding.UTF8);
                // The chosen file is parsed again as ConfigRoot, so its AppInfos section replaces
                // the one read from appsettings.json.
                conf = Newtonsoft.Json.JsonConvert.DeserializeObject<ConfigRoot>(configJsonValue); //json转对象
                string localUrls = conf?.AppInfos?.Where(x => x.SysId.Equals(sysId, StringComparison.OrdinalIgnoreCase))?.FirstOrDefault()?.Urls; //获取本地app urls
                if (string.IsNullOrEmpty(configFilepath)) throw new Exception("请检查appsetting.json文件中Conf节点下的ConfigPath配置是否为空");
                // Fails when no AppInfos entry matches sysId, ignoring case, or when the matching
                // entry has no Urls.
                if (string.IsNullOrEmpty(localUrls)) throw new Exception("请检查appsetting.json文件中AppInfos节点中是否有" + sysId + "的配置，其urls是否为空");
                var tip = $"使用的配置文件是{configFilepath},本地监听的url和端口是{localUrls}";
                Console.WriteLine(tip);
                return (configFilepath, localUrls);
            }
            catch (Exception ex)
            {
                // Every failure above is rethrown as one plain Exception carrying the inner
                // message and stack trace as text.
                throw new Exception($"配置文件解析错误，请检查appsetting.json的配置,{ex.Message},{ex.StackTrace}");
            }
        }


        public static AppSetting AppSettings => appSetting;


        public static AppInfo Current => appInfo;

        public static DbInfos GlobalDbInfos => dbInfos;


        /// <summary>
        /// Delegates to the ConfigurationExtension that Initlize created, so it can be used only
        /// after Initlize.
        /// </summary>
        public static T GetConfigSession<T>(string sessionKey) where T : class, new()
        {
            return configEx.GetConfigSession<T>(sessionKey);

        }



    }
    /// <summary>
    /// Allevik 项目使用的实体
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Compared with the sysId passed to Initlize and LoadConfigFile, ignoring case.
        /// </summary>
        public string SysId { get; set; }
        /// <summary>
        /// Returned by LoadConfigFile as the local listening address and port.
        /// </summary>
        public string Urls { get; set; }
    }


}
