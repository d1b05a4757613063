/*
 * Holds the AppSetting section as a dictionary whose keys are looked up without regard to case. It
 * is filled once when ServerSetting.Initlize creates it.
 */
using Allevik.FrameWorkCore.BaseClass;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Allevik.FrameWorkCore
{
    /// <summary>
    /// 专用配置类
    /// </summary>
    public class AppSetting
    {
        private Dictionary<string, string> keyValuePairs = null;

        internal AppSetting(Allevik.FrameWorkCore.BaseClass.ConfigurationExtension configEx)
        {
            keyValuePairs = new Dictionary<string, string>();
            var settings = configEx.GetConfigSession<Dictionary<string, string>>("AppSetting");
            if( settings != null&&settings.Count>0)
            {
                foreach(var key in settings.Keys)
                {
                    // Keys are stored lowercased. When two keys differ only in case, the one
                    // enumerated last overwrites the other.
                    keyValuePairs[key.ToLower()] = settings[key];
                }
            }
        }

        public string this[string key]
        {
            get
            {
                // Missing keys return null rather than throwing.
                if (keyValuePairs.ContainsKey(key.ToLower()))
                    return keyValuePairs[key.ToLower()];
                else
                    return null;
            }
        }

    }
}
