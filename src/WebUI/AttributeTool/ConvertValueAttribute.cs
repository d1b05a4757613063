/*
 * Attaches a converter type and parameter to a property, and maps stored keys to display names by
 * building a fresh converter on each call.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    /// 值转换特性：属性的值(key)与显示名称(name)的对照，由IConvertValue / IConvertWMSValue 提供
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ConvertValueAttribute : Attribute
    {
        public ConvertValueAttribute(Type convertType, string param = "")
        {
            _t = convertType;
            _param = param;
        }
        private Type _t;
        private string _param;

        /// <summary>
        /// 获取key-name字典(每次返回新的字典)
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetKeyNameDictionary()
        {
            // convertType needs a public parameterless constructor; a new instance and dictionary
            // are built per call, so GetName on each grid cell repeats this work.
            object convert = Activator.CreateInstance(_t);
            if (convert is IConvertValue)
            {
                // Copying into a new dictionary keeps the caller's changes from reaching the
                // converter's dictionary.
                return new Dictionary<string, string>(((IConvertValue)convert).GetConvertDictionary(_param));
            }
            else if (convert is IConvertWMSValue)
            {
                return new Dictionary<string, string>(((IConvertWMSValue)convert).GetConvertDictionary(_param));
            }
            else
            {
                throw new Exception(_t.Name + "不属于IConvertValue类型");
            }
        }

        /// <summary>
        /// 根据key获取名称，没有对应时返回key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetName(string key)
        {
            string name;
            // A null key, or one the converter does not list, is returned as given, e.g. "" stays
            // "".
            if (key != null && GetKeyNameDictionary().TryGetValue(key, out name))
            {
                return name;
            }
            return key;
        }
    }
}
