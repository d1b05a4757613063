 /*
  * Data-only classes that a configuration file is bound onto: the config source settings, a list
  * of application entries and a list of database entries.
  */
 using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// Config 文件对应的实体映射类
    /// </summary>
    internal class ConfigRoot
    {
        public Config Conf { get; set; }

        public List<AppInfo> AppInfos { get; set; }

        public List<DbInfo> DbInfos { get; set; }


    }


    /// <summary>
    /// json文件路径
    /// </summary>
    internal class Config
    {
        public ConfigType ConfigType { get; set; }

        public String ConfigPath { get; set; }
    }

}
