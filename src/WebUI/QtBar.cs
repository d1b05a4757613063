/*
 * Builds HTML for status bars and a Kendo progress bar in Razor views. Two QtStatusBar overloads
 * turn a list of status steps into a row of divs, each styled by which of its times are set, and
 * end with a hidden input that carries the field value. QtStatusBar and QtWmsStatusBar read a
 * property value and the model's primary key, ask the converter class named on the attribute for
 * the steps, sort them, and pass them to those overloads. GetPrimaryKey maps the view model onto
 * its entity type and reads the key through a newly created DbContext. The nested parameter
 * classes store times as DateTime and expose them as formatted strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Allevik.FrameWorkCore.WebUI
{
    public static class QtBar
    {
        #region 状态条 
        /// <summary>
        /// 往后台状态的灰色状态条
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="statusBarParas"></param>
        /// <returns></returns>
        public static HtmlString QtStatusBar(this IHtmlHelper htmlHelper, string name, string value, List<StatusBarPara> statusBarParas)
        {
            StringBuilder htmlAppender = new StringBuilder();
            // An empty list gives an empty HtmlString, with no hidden input either. The list
            // itself must not be null, because Any is called on it.
            if (statusBarParas.Any())
            {
                for (int i = 0; i < statusBarParas.Count; i++)
                {
                    // A null operator becomes empty, so the title attribute is never built from
                    // null. The items are changed in place, so the caller's list keeps the
                    // normalised values.
                    statusBarParas[i].by = statusBarParas[i].by ?? "";
                    // The showdate getter only returns an empty or a formatted string, so this
                    // assignment re-parses its own output and leaves the stored time at
                    // whole-second precision.
                    statusBarParas[i].showdate = statusBarParas[i].showdate ?? "";

                    // The first step is always drawn light, with its operator as the tooltip and
                    // its display time, whatever its date. In every light step the space in
                    // showdate becomes a line break, so the time sits under the date.
                    if (i != 0) //非第一个灰颜色
                    {
                        // A later step without a date is drawn grey and shows its status only.
                        if (!string.IsNullOrEmpty(statusBarParas[i].date))
                        {
                            // If the previous step has no date, this step is drawn light.
                            if (!string.IsNullOrEmpty(statusBarParas[i - 1].date))
                            {  //转换字符串为时间
                                //如果本步骤的节点时间小于前一个节点的时间，则字体用灰色
                                DateTime currentTime = DateTime.Parse(statusBarParas[i].date);
                                // Both strings come from the date getter, so they are in its
                                // "yyyy-MM-dd HH:mm:ss" form.
                                DateTime preTime = DateTime.Parse(statusBarParas[i - 1].date);
                                // The step is grey only when it is strictly earlier than the
                                // previous one. Example: previous 10:00 and this one 09:30 gives
                                // grey; 10:00 or later gives light.
                                if (DateTime.Compare(currentTime, preTime) < 0)
                                    htmlAppender.Append(string.Format("<div class=\"img_bar_line\"><i></i><p>{0}</p></div>", C.R(statusBarParas[i].status)));
                                else
                                    htmlAppender.Append(string.Format("<div title=\"" + WebUtility.HtmlEncode(statusBarParas[i].by) + "\" class=\"img_bar_line_light\"><i></i><p>{0}<br />{1}</p></div>", C.R(statusBarParas[i].status), statusBarParas[i].showdate.Replace(" ", "<br />")));
                            }
                            else
                                htmlAppender.Append(string.Format("<div title=\"" + WebUtility.HtmlEncode(statusBarParas[i].by) + "\" class=\"img_bar_line_light\"><i></i><p>{0}<br />{1}</p></div>", C.R(statusBarParas[i].status), statusBarParas[i].showdate.Replace(" ", "<br />")));

                        }
                        else htmlAppender.Append(string.Format("<div class=\"img_bar_line\"><i></i><p>{0}</p></div>", C.R(statusBarParas[i].status)));
                    }
                    else  //第一个亮颜色
                        htmlAppender.Append(string.Format("<div title=\"" + WebUtility.HtmlEncode(statusBarParas[i].by) + "\" class=\"img_bar_line_light\"><i></i><p>{0}<br />{1}</p></div>", C.R(statusBarParas[i].status), statusBarParas[i].showdate.Replace(" ", "<br />")));
                }
                // After all steps, the field name is written as both name and id of a hidden
                // input, together with the value, each HTML-encoded, so the value can be posted
                // with the surrounding form.
                htmlAppender.Append("<input type=\"hidden\" name=\"" + WebUtility.HtmlEncode(name) + "\" id=\"" + WebUtility.HtmlEncode(name) + "\" value=\"" + WebUtility.HtmlEncode(value) + "\" />");
                // The clear:both div keeps any following content below the bar.
                htmlAppender.Append("<div style=\"clear:both;\" ></div>");
            }
            return new HtmlString(htmlAppender.ToString());
        }

        /// <summary>
        /// WMS前台状态的强弱颜色状态条
        /// </summary>
        public static HtmlString QtStatusBar(this IHtmlHelper htmlHelper, string name, string value, List<StrongStatusBarPara> statusBarParas)
        {
            StringBuilder htmlAppender = new StringBuilder();
            // Same empty-list rule as the other overload: no steps, no output.
            if (statusBarParas.Any())
            {
                for (int i = 0; i < statusBarParas.Count; i++)
                {
                    // Nulls are normalised in place, as in the other overload. Both display times
                    // round-trip through their formatted getters.
                    statusBarParas[i].by = statusBarParas[i].by ?? "";
                    statusBarParas[i].showstartdate = statusBarParas[i].showstartdate ?? "";
                    statusBarParas[i].showenddate = statusBarParas[i].showenddate ?? "";
                    // The style depends on the two display times. Start and end both set gives
                    // "light_wms". Start alone gives "march_wms". No start gives the plain
                    // "img_bar_line_wms" with a blank two-line placeholder above the icon. An end
                    // time without a start time counts as no start.
                    if (!string.IsNullOrEmpty(statusBarParas[i].showstartdate))
                    {
                        // When the end time is empty, the march style uses the same template, so
                        // {1} renders as an empty line under the status.
                        if (!string.IsNullOrEmpty(statusBarParas[i].showenddate))
                        {
                            // Slot {2} is the start time above the icon; {0} is the status and {1}
                            // the end time below it. Each time shows its date and clock time on
                            // separate lines.
                            htmlAppender.Append(string.Format("<div title=\"" + WebUtility.HtmlEncode(statusBarParas[i].by) + "\" class=\"img_bar_line_light_wms\"><p>{2}</p><i></i><p>{0}<br />{1}</p></div>",
                                            C.R(statusBarParas[i].status), statusBarParas[i].showenddate.Replace(" ", "<br />"), statusBarParas[i].showstartdate.Replace(" ", "<br />")));
                        }
                        else
                            htmlAppender.Append(string.Format("<div title=\"" + WebUtility.HtmlEncode(statusBarParas[i].by) + "\" class=\"img_bar_line_march_wms\"><p>{2}</p><i></i><p>{0}<br />{1}</p></div>",
                                          C.R(statusBarParas[i].status), statusBarParas[i].showenddate.Replace(" ", "<br />"), statusBarParas[i].showstartdate.Replace(" ", "<br />")));
                    }
                    else
                        htmlAppender.Append(string.Format("<div class=\"img_bar_line_wms\"><p>&nbsp;<br />&nbsp;</p><i></i><p>{0}</p></div>", C.R(statusBarParas[i].status)));
                }
                // The hidden input means the same as in the other overload, but is written without
                // the self-closing slash.
                htmlAppender.Append("<input type=\"hidden\" name=\"" + WebUtility.HtmlEncode(name) + "\" id=\"" + WebUtility.HtmlEncode(name) + "\" value=\"" + WebUtility.HtmlEncode(value) + "\">");
                htmlAppender.Append("<div style=\"clear:both;\"></div>");
            }
            return new HtmlString(htmlAppender.ToString());
        }

        /// <summary>
        /// 界面特有代码，获得状态条
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="pi"></param>
        /// <param name="attr"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string QtStatusBar(IHtmlHelper htmlHelper, PropertyInfo pi, DTOEditAttribute attr,Type t)
        {
            // The field value comes from the model property of the same name; null becomes an
            // empty string for the hidden input.
            object value = Base.GetModelDataByPropertyName(htmlHelper, pi.Name);
            string modelValue = value == null ? "" : value.ToString();
            // Stays null when the view has no model. GetPrimaryKey also returns null when the
            // model type has neither attribute, and the converter then receives that null.
            object[] arrayPK = null;

            //添加获取主键值
            if (htmlHelper.ViewData.Model != null)
            {
                Type dtoType = htmlHelper.ViewData.Model.GetType();
                arrayPK = GetPrimaryKey(dtoType, htmlHelper.ViewData.Model);
            }


            List<StatusBarPara> statusBarParas = new List<StatusBarPara>();
            // The converter type named on the attribute is created through its parameterless
            // constructor. If it does not implement IConvertStatus, the list stays empty and the
            // method returns an empty string.
            if (System.Activator.CreateInstance(attr.StatusBarConvertClass) is IConvertStatus statusBarConvertClass)
            {
                // Steps are ordered by sort, ascending, so converters can return them in any
                // order. OrderBy is stable, so equal sort values keep the converter's order.
                statusBarParas = statusBarConvertClass.GetStatusBarParas(attr.StatusBarConvertType, arrayPK).OrderBy(pa => pa.sort).ToList();
            }

            // Hands the sorted steps to the StatusBarPara overload and returns its markup as a
            // plain string.
            return QtStatusBar(htmlHelper, pi.Name, modelValue, statusBarParas).Value;
        }
        /// <summary>
        /// 界面特有代码，获得状态条（WMS的强弱状态）
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="pi"></param>
        /// <param name="attr"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string QtWmsStatusBar(IHtmlHelper htmlHelper, PropertyInfo pi, DTOEditAttribute attr, Type t)
        {
            // Same flow as QtStatusBar, but for steps that carry start and end times.
            object value = Base.GetModelDataByPropertyName(htmlHelper, pi.Name);
            string modelValue = value == null ? "" : value.ToString();
            object[] arrayPK = null;

            //添加获取主键值
            if (htmlHelper.ViewData.Model != null)
            {
                Type dtoType = htmlHelper.ViewData.Model.GetType();
                arrayPK = GetPrimaryKey(dtoType, htmlHelper.ViewData.Model);
            }


            List<StrongStatusBarPara> statusBarParas = new List<StrongStatusBarPara>();
            // The converter must implement IConvertStrongStatus; one that only implements
            // IConvertStatus yields an empty bar here.
            if (System.Activator.CreateInstance(attr.StatusBarConvertClass) is IConvertStrongStatus statusBarConvertClass)
            {
                statusBarParas = statusBarConvertClass.GetStrongStatusBarParas(attr.StatusBarConvertType, arrayPK).OrderBy(pa => pa.sort).ToList();
            }

            return QtStatusBar(htmlHelper, pi.Name, modelValue, statusBarParas).Value;
        }
        #endregion

        #region 进度条
        /// <summary>
        /// Script template for a Kendo ProgressBar. $id$, $type$, $max$ and $value$ are plain-text
        /// placeholders replaced in QtProgressBar. $id$ appears twice: once for the div and once in
        /// the jQuery selector.
        /// </summary>
        private const string ProgressBar = @"<div id='$id$'></div>
                    <script>
                        $('#$id$').kendoProgressBar({
                            type: '$type$',
                            animation: {
                                duration: 600
                            },
                            min: 0,
                            max: $max$,
                            value: $value$
                        });
                    </script>";

        /// <summary>
        /// 进度条
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="name"></param>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="max"></param>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static HtmlString QtProgressBar(this IHtmlHelper htmlHelper, string name, string type, int value = 0, int max = 100, Dictionary<string, string> htmlAttributes = null)
        {
            // Forwards to the private overload; htmlHelper itself is not read.
            return QtProgressBar(name, type, value, max, htmlAttributes);
        }

        private static HtmlString QtProgressBar(string name, string type, int value = 0, int max = 100, Dictionary<string, string> htmlAttributes = null)
        {
            // An "id" entry in htmlAttributes wins over name. A missing dictionary, a missing key
            // or an empty value all fall back to name. No other entries of the dictionary are
            // written out.
            string id = htmlAttributes != null && htmlAttributes.ContainsKey("id") ? htmlAttributes["id"] : string.Empty;
            id = string.IsNullOrEmpty(id) ? name : id;
            // Example: name "qty", type "percent", value 30 and max 200 give a div with id qty and
            // a bar running from 0 to 200 that stands at 30.
            return new HtmlString(ProgressBar.Replace("$id$", id).Replace("$type$", type).Replace("$value$", value.ToString()).Replace("$max$", max.ToString()));
        }
        #endregion

        #region 内部方法
        /// <summary>
        /// 获得主键，如果有验证数据模型则从验证数据模型中获取，否则从OraModel中获取
        /// </summary>
        /// <param name="dtoType"></param>
        /// <param name="modelDTO"></param>
        /// <returns></returns>
        private static object[] GetPrimaryKey(Type dtoType, object modelDTO)
        {
            // Returns null when the DTO type carries neither attribute.
            object[] arrayPK = null;

            // ValidateModelAttribute is checked first and wins over OraModelAttribute. QtButton's
            // GetModelPrimaryKey tries them in the opposite order.
            if (ReflectionTool.GetCustomAttributeEx<ValidateModelAttribute>(dtoType) != null)
            {
                ValidateModelAttribute vmAttr = ReflectionTool.GetCustomAttributeEx<ValidateModelAttribute>(dtoType);
                // The entity type needs a parameterless constructor. AutoMapper's static Mapper
                // copies the DTO onto it, which needs a map between the two types to be
                // configured.
                object oraModel = Activator.CreateInstance(vmAttr.OraModel);
                oraModel = AutoMapper.Mapper.Map(modelDTO, oraModel, modelDTO.GetType(), oraModel.GetType());//获得Ora Model数据
                Type dbContext = vmAttr.DbContext;
                // A new DbContext is created per call through its parameterless constructor and is
                // disposed as soon as the keys have been read.
                using (Microsoft.EntityFrameworkCore.DbContext dbContxt = Activator.CreateInstance(dbContext) as Microsoft.EntityFrameworkCore.DbContext)
                {
                    // The mapped entity, the context and the entity type go to EntityKeyHelper,
                    // and its result is returned unchanged.
                    arrayPK = Allevik.FrameWorkCore.EFEx.Udf.EntityKeyHelper.Instance.GetKeys(oraModel,dbContxt,vmAttr.OraModel);
                }
            }
            else if (ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(dtoType) != null)
            {
                // Same steps as the branch above, with the types taken from OraModelAttribute.
                OraModelAttribute omAttr = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(dtoType);
                object oraModel = Activator.CreateInstance(omAttr.OraModel);
                oraModel = AutoMapper.Mapper.Map(modelDTO, oraModel, modelDTO.GetType(), oraModel.GetType());//获得Ora Model数据
                Type dbContext = omAttr.DbContext;
                using (Microsoft.EntityFrameworkCore.DbContext dbContxt = Activator.CreateInstance(dbContext) as Microsoft.EntityFrameworkCore.DbContext)
                {
                    arrayPK = Allevik.FrameWorkCore.EFEx.Udf.EntityKeyHelper.Instance.GetKeys(oraModel, dbContxt, omAttr.OraModel);
                }
            }
            return arrayPK;
        }

        #endregion

        #region 状态条参数类
        /// <summary>
        /// The member names match the type values of the Kendo ProgressBar. QtProgressBar takes the
        /// type as a string, so a caller passes one of these names as text.
        /// </summary>
        public enum ProgressType
        {
            value,
            percent,
            chunk
        }

        /// <summary>
        /// 状态条参数
        /// </summary>
        public class StatusBarPara
        {
            /// <summary>
            /// 位置顺序
            /// </summary>
            public int sort { get; set; }
            /// <summary>
            /// 状态描述
            /// </summary>
            public string status { get; set; }
            /// <summary>
            /// 时间
            /// </summary>
            public string date
            {
                // DateTime.MinValue means no time and reads back as an empty string; any other
                // value reads as "yyyy-MM-dd HH:mm:ss".
                get
                {
                    if (_date == DateTime.MinValue)
                        return "";
                    else
                        return _date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    // TryParse writes DateTime.MinValue on failure, so null, empty or unparseable
                    // input clears the time instead of throwing. Parsing follows the current
                    // culture.
                    DateTime.TryParse(value, out _date);
                }
            }
            /// <summary>
            /// 显示时间描述
            /// </summary>
            public string showdate
            {
                get
                {
                    if (_showdate == DateTime.MinValue)
                        return "";
                    else
                        return _showdate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    DateTime.TryParse(value, out _showdate);
                }
            }
            /// <summary>
            /// 操作人
            /// </summary>
            public string by { get; set; }

            /// <summary>
            /// Both start at MinValue, so an item never given a time reports empty strings.
            /// </summary>
            private DateTime _date = DateTime.MinValue;
            private DateTime _showdate = DateTime.MinValue;
        }

        /// <summary>
        /// 状态条参数
        /// </summary>
        public class StrongStatusBarPara
        {
            /// <summary>
            /// 位置顺序
            /// </summary>
            public int sort { get; set; }
            /// <summary>
            /// 状态描述
            /// </summary>
            public string status { get; set; }
            /// <summary>
            /// 时间
            /// </summary>
            public string date
            {
                // Same storage rule as StatusBarPara: MinValue reads as an empty string.
                get
                {
                    if (_date == DateTime.MinValue)
                        return "";
                    else
                        return _date.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    DateTime.TryParse(value, out _date);
                }
            }
            /// <summary>
            /// 显示开始时间描述
            /// </summary>
            public string showstartdate
            {
                get
                {
                    if (_showstartdate == DateTime.MinValue)
                        return "";
                    else
                        return _showstartdate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                set
                {
                    DateTime.TryParse(value, out _showstartdate);
                }
            }
            /// <summary>
            /// 显示结束时间描述
            /// </summary>
            public string showenddate
            {
                get
                {
                    if (_showenddate == DateTime.MinValue)
                        return "";
                    else
                        return _showenddate.ToString("yyyy-MM-dd HH:mm:ss");
                }
                // A failed parse resets the end time to MinValue. When a start time is set,
                // QtStatusBar then draws the step in the march style.
                set { DateTime.TryParse(value, out _showenddate); }
            }
            /// <summary>
            /// 操作人
            /// </summary>
            public string by { get; set; }

            private DateTime _date = DateTime.MinValue;
            private DateTime _showstartdate = DateTime.MinValue;
            private DateTime _showenddate = DateTime.MinValue;
        }
        #endregion
    }
}
