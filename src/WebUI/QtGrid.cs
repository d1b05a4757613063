/*
 * Builds the column headers and row texts for a jqGrid from a DTO type. Both go through
 * GetColumns, so header and cell arrays line up index by index. With an export template, the
 * columns are its displayed fields ordered by LINE_ID. Otherwise they are the properties carrying
 * DTOQuery, hidden ones only on request, ordered by SortID. Headers are localized resource names;
 * cells are formatted values mapped through any ConvertValue attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// 查询表格(jqGrid)的列：DTO中带DTOQuery特性的属性
    /// </summary>
    public static class QtGrid
    {
        public class JqGridParams
        {
            /// <summary>
            /// 列名(资源名称)，JSON数组
            /// </summary>
            /// <param name="t">DTO类型</param>
            /// <param name="showHidden">是否包含隐藏列</param>
            /// <param name="templateSet">导出模板，有则按模板取列</param>
            /// <returns></returns>
            public string GetColNames(Type t, bool showHidden, TemplateSet templateSet)
            {
                List<string> colNames = new List<string>();
                foreach (PropertyInfo p in GetColumns(t, showHidden, templateSet))
                {
                    // An alias replaces the localized property name only when templateSet is null,
                    // so a template whose detail list is null gives DTOQuery columns headed by
                    // property names.
                    string colName = CacheResources.GetResourceName(p.Name, true, true);
                    DTOQueryAttribute attr = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute");
                    if (templateSet == null && attr != null && !string.IsNullOrEmpty(attr.Alias))
                    {
                        colName = CacheResources.GetResourceName(attr.Alias, true, true);
                    }
                    colNames.Add(colName);
                }
                return JsonConvert.SerializeObject(colNames);
            }

            /// <summary>
            /// 按DTOQuery的SortID排序
            /// </summary>
            /// <param name="infos"></param>
            /// <returns></returns>
            public static PropertyInfo[] SortProInfo(IEnumerable<PropertyInfo> infos)
            {
                return infos.OrderBy(p =>
                {
                    DTOQueryAttribute attr = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute");
                    // Properties without DTOQuery sort after any SortID below 999; OrderBy is
                    // stable, so equal SortIDs keep their input order.
                    return attr == null ? 999 : attr.SortID;
                }).ToArray();
            }
        }

        /// <summary>
        /// 一行数据的各列文本，顺序与GetColNames一致
        /// </summary>
        /// <param name="t">DTO类型</param>
        /// <param name="obj">行数据</param>
        /// <param name="showHidden">是否包含隐藏列</param>
        /// <param name="templateSet">导出模板，有则按模板取列</param>
        /// <returns></returns>
        public static string[] GetCellValue(Type t, object obj, bool showHidden, TemplateSet templateSet)
        {
            return GetColumns(t, showHidden, templateSet).Select(p =>
            {
                // The value is formatted before conversion, so a ConvertValue mapping sees the
                // date text, and a null value arrives as "".
                string value = ReflectionTool.GetPropertyFormatValue(p, obj);
                ConvertValueAttribute convertValue = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(p, "ConvertValueAttribute");
                if (convertValue != null)
                {
                    value = convertValue.GetName(value);
                }
                return value ?? "";
            }).ToArray();
        }

        private static PropertyInfo[] GetColumns(Type t, bool showHidden, TemplateSet templateSet)
        {
            if (templateSet != null && templateSet.TemplateSetDetailList != null)
            {
                //模板：显示的字段按LINE_ID排序
                return templateSet.TemplateSetDetailList.Where(d => d.IS_DISPLAY != "N").OrderBy(d => d.LINE_ID)
                    .Select(d => ReflectionTool.GetPropertyInfoFromCache(t, d.FIELD_NAME)).Where(p => p != null).ToArray();
            }
            // Only public properties are considered, so DTOQuery on a non-public property has no
            // effect.
            return JqGridParams.SortProInfo(ReflectionTool.GetPropertyInfosFromCache(t).Where(p =>
            {
                DTOQueryAttribute attr = ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute");
                return attr != null && (showHidden || !attr.IsHidden);
            }));
        }
    }
}
