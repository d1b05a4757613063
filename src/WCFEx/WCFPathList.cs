/*
 * Lazily loads and caches a static map from data-contract names to service addresses read from the
 * framework configuration XML. Loading the map also sets FindService.timeout from the same file.
 * The indexer and IsExists both trigger loading on first use. The indexer throws for an unknown
 * name, while IsExists lets a caller test a name first. ClearWCFPathList drops the cache so the
 * next access rereads the configuration.
 */
using Allevik.FrameWorkCore.ExceptionEx;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Allevik.FrameWorkCore.WCFEx
{
    public class WCFPathList
    {
        /// <summary>
        /// Static and shared by every instance; null means not yet loaded.
        /// </summary>
        internal static Dictionary<string, string>? _wcfPathList = null;

        public WCFPathList()
        {
        }

        internal string this[string contractName]
        {
            get
            {
                if (_wcfPathList == null)
                {
                    GeneratWCFPathList();
                }
                if (!_wcfPathList!.ContainsKey(contractName))
                {
                    throw new Exception(contractName + "在数据字典中不存在");
                }
                return _wcfPathList[contractName];
            }
        }
        /// <summary>
        /// 使用这个方法必须把key值存在 否则上一个方法将抛出异常
        /// </summary>
        public bool IsExists(string key)
        {
            if (_wcfPathList == null)
            {
                GeneratWCFPathList();
            }
            return _wcfPathList != null && _wcfPathList.ContainsKey(key);
        }


        /// <summary>
        /// 获取WCFPath List
        /// </summary>
        internal static Dictionary<string, string> GetWCFPathListDictionary()
        {
            var pathList = new Dictionary<string, string>();

            XmlNode xn = AllevikFrameWorkCoreConfig.GetConfigXml().SelectSingleNode("//AllevikServices")!;
            if (xn.Attributes != null && xn.Attributes["Timeout"] != null)
            {
                // The attribute is read as hours:minutes:seconds, so "00:01:00" becomes a
                // one-minute TimeSpan. A part that is not an integer raises BusinessException.
                var Timeout = xn.Attributes["Timeout"]!.Value.Split(':');
                int hours = 0;
                int minutes = 0;
                int seconds = 0;
                if (int.TryParse(Timeout![0], out hours) && int.TryParse(Timeout[1], out minutes) &&
                    int.TryParse(Timeout[2], out seconds))
                {
                    FindService.timeout = new TimeSpan(hours, minutes, seconds);
                }
                else
                {
                    throw new BusinessException(
                        "AllevikFrameWork.Config 中 AllevikServices 中 Timeout 节点配置错误，应该为 00:01:00 此格式");
                }
            }
            XmlNodeList? xnlist = AllevikFrameWorkCoreConfig.GetConfigXml().SelectNodes("//AllevikService");
            if (xnlist != null)
                foreach (XmlNode xn1 in xnlist)
                {
                    // When a Datacontract name repeats, the first Address in document order is
                    // kept and later entries are skipped.
                    if (xn1.Attributes != null && !pathList.ContainsKey(xn1.Attributes["Datacontract"]!.Value))
                        pathList.Add(xn1.Attributes["Datacontract"]!.Value, xn1.Attributes["Address"]!.Value);
                }

            return pathList;
        }

        internal static void GeneratWCFPathList()
        {
            _wcfPathList = GetWCFPathListDictionary();
        }

        internal static void ClearWCFPathList()
        {
            _wcfPathList = null;
        }
    }
}
