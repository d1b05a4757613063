/*
 * Builds form-field markup as strings for server-rendered pages: text, password, numeric, date,
 * textarea, single and multiple selects, a city picker, autocomplete, checkbox, hidden and
 * read-only label fields, many followed by an inline jQuery, Kendo or date-picker script. Most
 * public helpers fill in default CSS classes and a validation rule, then pass the work to a few
 * private builders (QtStringText over CreateInputHtml, DropDownList, QtLabel, QtNumericText).
 * Those builders add a label span whose text comes from CacheResources, and a Kendo
 * invalid-message span when the field is required. The internal overloads that take a PropertyInfo
 * and a DTOEditAttribute read the current value from the view model, derive the required flag and
 * the length rule from the property's attributes, and usually lock the field on edit when AddOnly
 * is set. The UDF overloads render one indexed ListUdfRecords entry together with hidden companion
 * fields, so that a posted form binds back into a list.
 */
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using Allevik.FrameWorkCore.UserSession;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;

/// <summary>
/// Html扩展方法
/// </summary>
/// <returns></returns>
namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// Holds no instance state. The only data it owns are the constant script and markup templates,
    /// so the helpers can be called in any order. Number and date formats are read through settings
    /// caches keyed by the SysID app setting.
    /// </summary>
    public static class QtTextInput
    {
        /// <summary>
        /// Script template for the city picker, filled by plain string replacement in QtAddress.
        /// The "##ID#" token turns into a jQuery id selector: with name "Addr", replacing "#ID#"
        /// leaves "#Addr". Substituted values are placed between the quotes as they are, with no
        /// JavaScript encoding.
        /// </summary>
        private const string JsAddressTemplate = @"<script>$(function() {
            $(""##ID#"").citypicker({
                    placeholder: '#CityPickerPlaceholderText#',
                    clearText:'#CityPickerClearText#',
                    provinceText:'#CityPickerProvinceText#',
                    cityText:'#CityPickerCityText#',
                    districtText:'#CityPickerDistrictText#',
                    searchPlaceholderText:'#CityPickerSearchPlaceholderText#',
                    quickQueryText:'#CityPickerQuickQueryText#',
                    provinceByID: ""#Province#"",
                    cityByID: ""#City#"",
                    districtByID: ""#District#"",
                    url: ""#URL#"",
                    defaultValueID:""#DefaultValueID#""
                });
            });</script>";//$("#cityPicker").val();获取值

        /// <summary>
        /// Multiselect setup script with the tokens $ID$, $maxSelected$ and $WIDTH$, which
        /// QtMuiltSelect replaces. The visible select has the id multi_&lt;ID&gt;. The selectedText
        /// callback collects the values of the checked options into the hidden input #&lt;ID&gt; as
        /// a comma-joined list, and returns their labels joined by commas as the display text. The
        /// hidden input is therefore the field that carries the selection under the real field
        /// name.
        /// </summary>
        private const string JsInitMultiselectTemplate = @"
            <script>
                $('#multi_$ID$').multiselect({
                        maxSelected:$maxSelected$,
                        noneSelectedText: '', 
                        checkAllText: Allevik.JSi18n.get('全选'), 
                        uncheckAllText: Allevik.JSi18n.get('取消'),
                        selectedText:function(num, inputs,chk){
                            var text=[],vals=[];
                            $(chk).each(function(i,item){
                                vals.push($(item).val());
                                text.push($(item).next().html());
                            });
                            $('#$ID$').val(vals.join(','));
                            return text.join(',');
                        }, 
                        selectedList: 2 , 
                        minWidth: $WIDTH$, 
                        hide: ['blind', 200],
                        show:['blind', 200]}).multiselectfilter({label:Allevik.JSi18n.get('过滤'),placeholder:Allevik.JSi18n.get('查询内容')});
                $('#multi_$ID$').next().css('padding','2px 0 5px 4px');
            </script>";

        #region QtAddress 地址栏

        /// <summary>
        /// Builds the label, the picker input, a warning span and the setup script as one string. A
        /// validateRule passed in is changed in place: its Pattern and ValidationMessage are
        /// overwritten. The input value is HTML-encoded, while the name is written as given into
        /// the name, id and city-name attributes and into the script selector.
        /// </summary>
        public static string QtAddress(string name, string value, ValidateRule validateRule = null, Dictionary<string, string> htmlAttributes = null, bool isCreateLaber = false, AddressParameter extParameter = null, string laberName = null)
        {
            var sb = new StringBuilder();

            //加入lable
            if (isCreateLaber)
            {
                // Label text resolution used throughout this class: the alias is resolved through
                // CacheResources first. When the result is null or empty, the field name is
                // resolved instead. A null result in the span then falls back to the raw name.
                laberName = CacheResources.GetResourceName(laberName, true, true);
                if (string.IsNullOrEmpty(laberName))
                {
                    laberName = CacheResources.GetResourceName(name, true, true);
                }
                // Fields with a required rule get the class requird-laber; all others get
                // normal-label.
                sb.Append($"<span id='lbl_{name}' class='" + ((validateRule != null && validateRule.Required) ? "requird-laber" : "normal-label") + "'>" + (laberName ?? name) + ":</span>");
            }

            if (validateRule != null)
            {
                // The pattern .*?/.*? only matches when the value contains a slash, so the
                // picker's text must include a separator. GetValidateRule writes this pattern only
                // when none of the higher-priority checks (special characters, mobile, email,
                // period, character type) is set on the rule.
                validateRule.Pattern = ".*?/.*?";
                validateRule.ValidationMessage = "请选择城市";
            }

            sb.Append("<div city-name=\"" + name + "\" class=\"citypicker-warpper\">");
            sb.Append("<input name=\"" + name + "\" id=\"" + name + "\" class=\"citypicker-input-box\" type=\"text\" value=\"" + WebUtility.HtmlEncode(value) + "\" data-toggle=\"city-picker\" ");
            sb.Append(Base.GetHtmlAttributes(htmlAttributes));//特性结束
            sb.Append(GetValidateRule(validateRule));//验证规则
            sb.Append(" />");
            sb.Append("</div>");
            // Unlike the other builders, this warning span is written whether or not the field is
            // required, and its text is fixed here rather than resolved from resources.
            sb.Append("<span class=\"k-invalid-msg\" data-for=\"" + name + "\" role=\"alert\"><span class=\"k-icon k-warning\"> </span>请填写</span>");

            //加入js
            string JsAddress = JsAddressTemplate;
            // URL starts as null rather than empty. string.Replace with a null replacement removes
            // the token, so without extParameter the script gets url: "". The empty Province,
            // City, District and DefaultValueID strings produce the same result.
            string URL = null;
            string Province = "";
            string City = "";
            string District = "";
            string DefaultValueID = "";

            if (extParameter != null)
            {
                URL = extParameter.Url;
                Province = extParameter.ProvinceByID;
                City = extParameter.CityByID;
                District = extParameter.CountyByID;
                DefaultValueID = extParameter.DefaultValueByID;
            }

            // The seven text tokens are filled before the ID and value tokens. None of the token
            // names occurs inside another, so the order of these Replace calls does not change the
            // output.
            JsAddress = JsAddress.Replace("#CityPickerPlaceholderText#", C.R("CityPickerPlaceholderText"));
            JsAddress = JsAddress.Replace("#CityPickerClearText#", C.R("CityPickerClearText"));
            JsAddress = JsAddress.Replace("#CityPickerProvinceText#", C.R("CityPickerProvinceText"));
            JsAddress = JsAddress.Replace("#CityPickerCityText#", C.R("CityPickerCityText"));
            JsAddress = JsAddress.Replace("#CityPickerDistrictText#", C.R("CityPickerDistrictText"));
            JsAddress = JsAddress.Replace("#CityPickerSearchPlaceholderText#", C.R("CityPickerSearchPlaceholderText"));
            JsAddress = JsAddress.Replace("#CityPickerQuickQueryText#", C.R("CityPickerQuickQueryText"));

            JsAddress = JsAddress.Replace("#Province#", Province);
            JsAddress = JsAddress.Replace("#City#", City);
            JsAddress = JsAddress.Replace("#District#", District);
            JsAddress = JsAddress.Replace("#URL#", URL);
            JsAddress = JsAddress.Replace("#ID#", name);
            JsAddress = JsAddress.Replace("#DefaultValueID#", DefaultValueID);


            sb.Append(JsAddress);

            return sb.ToString();
        }

        /// <summary>
        /// View-model overload. The value is read by property name, with null becoming empty.
        /// Validation comes from the DTO type's attributes, and the picker's URL and linked-field
        /// IDs come from the DTOEditAttribute. The label is always created, and attr.Alias is tried
        /// first for its text. No extra HTML attributes are passed.
        /// </summary>
        public static string QtAddress(this IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string defaultValue = model == null ? "" : model.ToString();

            var rule = GetValidateRule(t, property.Name);
            return QtAddress(property.Name, defaultValue, rule, null, true, new AddressParameter()
            {
                Url = attr.URL,
                CityByID = attr.CityByID,
                CountyByID = attr.CountyByID,
                ProvinceByID = attr.ProvinceByID,
                DefaultValueByID = attr.DefaultValueByID
            }, attr.Alias);
        }


        #endregion


        #region QtAddress 地址栏

        #region 字符输入类

        public static HtmlString QtAddress(this IHtmlHelper htmlHelper, string name, string value, ValidateRule validateRule = null, Dictionary<string, string> htmlAttributes = null, bool isCreateLaber = false, AddressParameter extParameter = null, string laberName = null)
        {
            // Wraps the string builder result so Razor writes it without encoding it again.
            return new HtmlString(QtAddress(name, value, validateRule, htmlAttributes, isCreateLaber, extParameter, laberName));
        }

        #endregion

        #endregion


        public static HtmlString QtText(this IHtmlHelper htmlHelper, string text)
        {
            // The text is not encoded, so the caller's string reaches the page as raw HTML.
            return new HtmlString(text);
        }

        #region StringText 文本框
        /// <summary>
        /// Shared builder for single-line inputs. The id comes from an "id" attribute when one is
        /// present and non-empty, otherwise from name. This means the id can differ from the name
        /// while the label still uses lbl_&lt;name&gt;. The input is built first and the label is
        /// inserted at index 0, so the label comes first in the output.
        /// </summary>
        private static HtmlString QtStringText
            (string name,
            string value,
            ValidateRule validateRule,
            bool isCreateLaber,
            Dictionary<string, string> htmlAttributes,
            string type = "text",
            string laberName = null)
        {

            htmlAttributes = htmlAttributes ?? new Dictionary<string, string>();
            string id = htmlAttributes.ContainsKey("id") ? htmlAttributes["id"] : "";
            id = string.IsNullOrEmpty(id) ? name : id;
            var sb = CreateInputHtml(name, value, validateRule, htmlAttributes, id, type);

            //加入lable
            if (isCreateLaber)
            {
                laberName = CacheResources.GetResourceName(laberName, true, true);
                if (string.IsNullOrEmpty(laberName))
                {
                    laberName = CacheResources.GetResourceName(name, true, true);
                }
                sb.Insert(0, $"<span id='lbl_{name}' class='" + ((validateRule != null && validateRule.Required) ? "requird-laber" : "normal-label") + "'>" + (laberName ?? name) + ":</span>");
            }

            // The message span is only needed when a required rule can fail. Its data-for uses the
            // name, not the id.
            if (validateRule != null && validateRule.Required)
            {
                sb.Append("<span class=\"k-invalid-msg\"  data-for=\"" + name + "\" ></span>");
            }

            return new HtmlString(sb.ToString());
        }

        /// <summary>
        /// Any class the caller passes is moved after the defaults. For example, class "wide"
        /// becomes "bigInputbox k-input wide". The caller's dictionary is changed in place, and no
        /// label is created.
        /// </summary>
        public static HtmlString QtStringText(this IHtmlHelper htmlHelper, string name, string value = "", ValidateRule validateRule = null, Dictionary<string, string> htmlAttributes = null)
        {
            htmlAttributes = htmlAttributes ?? new Dictionary<string, string>();

            var defaultStyle = string.Empty;
            if (htmlAttributes.ContainsKey("class"))
            {
                defaultStyle = htmlAttributes["class"];
                htmlAttributes.Remove("class");
            }

            htmlAttributes.Add("class", "bigInputbox k-input " + defaultStyle);

            return QtStringText(name, value, validateRule, false, htmlAttributes);
        }

        /// <summary>
        /// The default class is added only when no dictionary is passed; a dictionary from the
        /// caller is used as it is. The string "Password" is written straight into the type
        /// attribute.
        /// </summary>
        public static HtmlString QtPassword(this IHtmlHelper htmlHelper, string name, string value = "", ValidateRule validateRule = null, Dictionary<string, string> htmlAttributes = null)
        {
            //判断htmlAttributes是否为空
            if (htmlAttributes == null)
            {
                htmlAttributes = new Dictionary<string, string>();
                htmlAttributes.Add("class", "bigInputbox k-input");
            }
            return QtStringText(name, value, validateRule, false, htmlAttributes, "Password");
        }

        /// <summary>
        /// 文本框
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static HtmlString QtStringText<TModel, TProperty>(this IHtmlHelper<TModel> htmlHelper, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression)
        {
            // Passing null lets the next overload supply the default class.
            return QtStringText(htmlHelper, expression, null);
        }

        /// <summary>
        /// 文本框
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="expression"></param>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static HtmlString QtStringText<TModel, TProperty>(this IHtmlHelper<TModel> htmlHelper, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression, Dictionary<string, string> htmlAttributes)
        {
            // The expression body must be a direct member access such as m => m.Name. A body
            // wrapped in a conversion, which happens for instance when the lambda returns object
            // from a value-type property, fails this cast with InvalidCastException.
            string name = ((System.Linq.Expressions.MemberExpression)expression.Body).Member.Name;
            object model = Base.GetModelDataByPropertyName(htmlHelper, name);
            string defaultValue = model == null ? "" : model.ToString();

            // The rule is read from TModel's declared attributes for that member, not from the
            // runtime model's type.
            var rule = GetValidateRule(expression);

            //判断htmlAttributes是否为空
            if (htmlAttributes == null)
            {
                htmlAttributes = new Dictionary<string, string>();
                htmlAttributes.Add("class", "bigInputbox k-input");
            }

            // This path always creates a label.
            return QtStringText(name, defaultValue, rule, true, htmlAttributes);
        }


        #endregion

        #region Udf

        /// <summary>
        /// The field name ListUdfRecords[i].RecordValue follows indexed list binding.
        /// UdfInputProperty adds RecordID and the SetLine fields under the same index, so a posted
        /// form rebuilds each whole UdfRecord. The rule is a fresh ValidateRule, so only its
        /// defaults reach the markup.
        /// </summary>
        public static string QtStringText(IHtmlHelper htmlHelper, UdfRecordSetLine property, int i)
        {
            string name = $"ListUdfRecords[{i}].RecordValue";
            string defaultValue = "";
            string recordID = "";
            string setLineTTID = property.TTID;
            string setLineName = property.Name;
            string setLineTypeName = property.TypeName;

            // Fills in the value and record id from the model's record with the same SetLine.Name;
            // on a new form both stay empty.
            GetUdfValueFormModel(htmlHelper, property, out defaultValue, out recordID);

            var htmlAttributes = new Dictionary<string, string>
                        {
                            { "class", "bigInputbox k-input" }
                        };

            // HtmlString plus string gives a string, so the method returns plain HTML text.
            return (QtStringText(name, defaultValue, new ValidateRule(), true, htmlAttributes, "text", property.DisplayName)) + UdfInputProperty(recordID, i.ToString(), setLineTTID, setLineName, setLineTypeName);
        }

        /// <summary>
        /// Same record layout as the UDF text field. A Kendo numeric box with two decimals is then
        /// attached, through a selector scoped to formId so that another form with the same indexed
        /// name is not affected.
        /// </summary>
        public static string QtNumericText(IHtmlHelper htmlHelper, UdfRecordSetLine property, int i, string formId)
        {
            string name = $"ListUdfRecords[{i}].RecordValue";
            string defaultValue = "";
            string recordID = "";
            string setLineTTID = property.TTID;
            string setLineName = property.Name;
            string setLineTypeName = property.TypeName;

            GetUdfValueFormModel(htmlHelper, property, out defaultValue, out recordID);

            var htmlAttributes = new Dictionary<string, string>
                        {
                            { "class", "bigNumericInput" }
                        };

            // The verbatim @"\\." is two backslashes in C#. Inside the JavaScript string literal
            // they become one, so jQuery receives an escaped dot. For example,
            // ListUdfRecords[0].RecordValue is written as ListUdfRecords\\[0\\]\\.RecordValue, and
            // jQuery sees ListUdfRecords\[0\]\.RecordValue.
            return $"{(QtStringText(name, defaultValue, new ValidateRule(), true, htmlAttributes, "text", property.DisplayName))}{UdfInputProperty(recordID, i.ToString(), setLineTTID, setLineName, setLineTypeName)}<script>$('#{formId} #{name.Replace(".", @"\\.").Replace("[", @"\\[").Replace("]", @"\\]")}').kendoNumericTextBox({{decimals: 2}});</script>";
        }

        /// <summary>
        /// Emits four hidden inputs that share index i. Their values are HTML-encoded, while the
        /// index is written as given. With i "3", the first input's name is
        /// ListUdfRecords[3].RecordID.
        /// </summary>
        static string UdfInputProperty(string recordID, string i, string setLineTTID, string setLineName, string setLineTypeName)
        {
            return $"<input type='hidden' id='ListUdfRecords[{i}].RecordID' name='ListUdfRecords[{i}].RecordID' value='{WebUtility.HtmlEncode(recordID)}'/>" +
                    $"<input type='hidden' id='ListUdfRecords[{i}].SetLine.TTID' name='ListUdfRecords[{i}].SetLine.TTID' value='{WebUtility.HtmlEncode(setLineTTID)}'/>" +
                    $"<input type='hidden' id='ListUdfRecords[{i}].SetLine.Name' name='ListUdfRecords[{i}].SetLine.Name' value='{WebUtility.HtmlEncode(setLineName)}'/>" +
                    $"<input type='hidden' id='ListUdfRecords[{i}].SetLine.TypeName' name='ListUdfRecords[{i}].SetLine.TypeName' value='{WebUtility.HtmlEncode(setLineTypeName)}'/>";
        }

        /// <summary>
        /// Picks the date format from the per-system setting for this field name when one exists,
        /// otherwise from the cached general DateFormatString, and puts it into the WdatePicker
        /// call run on click. It calls QtStringText directly, so, unlike the other date helpers,
        /// the stored value is not parsed and rewritten in that format.
        /// </summary>
        public static string QtDatePickerText(IHtmlHelper htmlHelper, UdfRecordSetLine property, int i)
        {
            string name = $"ListUdfRecords[{i}].RecordValue";
            string defaultValue = "";
            string recordID = "";
            string setLineTTID = property.TTID;
            string setLineName = property.Name;
            string setLineTypeName = property.TypeName;

            GetUdfValueFormModel(htmlHelper, property, out defaultValue, out recordID);

            string sysID = ConfigurationManager.AppSettings["SysID"];
            var sys_formatModel = UdfSysFormatSet.GetUdfSysFormatCache(sysID, property.Name);
            string formatString = string.Empty;
            if (sys_formatModel != null)
                formatString = sys_formatModel.COL_FORMAT;
            else
                formatString = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            var htmlAttributes = new Dictionary<string, string>()
                        {
                            { "class", "bigInputbox k-input Wdate" },
                            { "onclick", "WdatePicker({autoPickDate:true,skin:\"whyGreen\",dateFmt:\"" + formatString + "\"});" }
                        };

            return QtStringText(name, defaultValue, new ValidateRule(), true, htmlAttributes, "text", property.DisplayName) + UdfInputProperty(recordID, i.ToString(), setLineTTID, setLineName, setLineTypeName);
        }

        /// <summary>
        /// Reads ListUdfRecords from the model by reflection. If the property is missing or is not
        /// a List&lt;UdfRecord&gt;, the as-cast gives null and both outputs stay empty. When
        /// several records share the name, Find returns the first one, which is the same record
        /// that Any matched.
        /// </summary>
        static void GetUdfValueFormModel(IHtmlHelper htmlHelper, UdfRecordSetLine property, out string defaultValue, out string recordID)
        {
            defaultValue = "";
            recordID = "";
            //判断是否第一次进入
            if (htmlHelper.ViewData.Model != null)
            {
                var udfRecordSetValues = ReflectionTool.GetPropertyValue("ListUdfRecords", htmlHelper.ViewData.Model) as List<UdfRecord>;
                if (udfRecordSetValues != null && udfRecordSetValues.Any(a => a.SetLine.Name == property.Name))
                {
                    var udfValue = udfRecordSetValues.Find(a => a.SetLine.Name == property.Name);
                    defaultValue = udfValue.RecordValue;
                    recordID = udfValue.RecordID;
                }
            }
        }


        /// <summary>
        /// The box is checked only when the stored value is exactly "Y". No validation rule is
        /// passed, and the posted value of a checked box is "Y".
        /// </summary>
        public static string QtCheckBox(IHtmlHelper htmlHelper, UdfRecordSetLine property, int i)
        {
            string name = $"ListUdfRecords[{i}].RecordValue";
            string defaultValue = "";
            string recordID = "";
            string setLineTTID = property.TTID;
            string setLineName = property.Name;
            string setLineTypeName = property.TypeName;

            GetUdfValueFormModel(htmlHelper, property, out defaultValue, out recordID);

            var htmlAttributes = new Dictionary<string, string>();

            return QtCheckBox(htmlHelper, name, defaultValue, null, true, htmlAttributes, "Y", property.DisplayName) + UdfInputProperty(recordID, i.ToString(), setLineTTID, setLineName, setLineTypeName);
        }
        #endregion

        #region NumericText 数值框
        /// <summary>
        /// 数值框
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="isDigits"></param>
        /// <returns></returns>
        public static HtmlString QtNumericText(this IHtmlHelper htmlHelper, string name, string value = "", bool isDigits = false, bool isRequired = false, bool IsNegativeNumber = false, string maxNum = "", string decimals = "", Dictionary<string, string> htmlAttributes = null, string defaultStyle = "bigNumericInput")
        {
            // A rule exists only when the field is required; otherwise the private builder creates
            // one that carries just the length cap. CheckAndAddInputClass appends defaultStyle to
            // an existing class with no space between them. No label is created here, minValue is
            // empty, and maxNum becomes the Kendo max.
            ValidateRule rule = isRequired ? new ValidateRule() { Required = true } : null;
            htmlAttributes = CheckAndAddInputClass(htmlAttributes, defaultStyle);
            return new HtmlString(QtNumericText(name, value, isDigits, false, IsNegativeNumber, "", maxNum, decimals, rule, htmlAttributes));
        }

        /// <summary>
        /// On an edit (a model is present) with AddOnly set, the field is readonly. The class text
        /// is the same in both branches apart from a trailing space. The attribute-aware rule adds
        /// the email, mobile, period, special-character and character-type checks taken from attr.
        /// </summary>
        internal static string QtStringLongText(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string defaultValue = model == null ? "" : model.ToString();

            var rule = GetValidateRule(t, property.Name, attr);

            Dictionary<string, string> htmlAttributes = new Dictionary<string, string>();
            if (htmlHelper.ViewData.Model != null && attr.AddOnly)
            {
                htmlAttributes.Add("readonly", "readonly");
                htmlAttributes.Add("class", "bigerInputbox k-input ");
            }
            else
            {
                htmlAttributes.Add("class", "bigerInputbox k-input");
            }

            return QtStringText(property.Name, defaultValue, rule, true, htmlAttributes, "text", attr.Alias).Value;
        }
        /// <summary>
        /// The default class applies only when the caller passes no attributes; no label is
        /// created.
        /// </summary>
        public static HtmlString QtStringLongText(this IHtmlHelper htmlHelper, string name, string value = "", ValidateRule validateRule = null, Dictionary<string, string> htmlAttributes = null)
        {
            htmlAttributes ??= new Dictionary<string, string>
            {
                { "class", "bigerInputbox k-input" }
            };
            return QtStringText(name, value, validateRule, false, htmlAttributes);
        }


        #endregion

        #region Textarea 多行输入

        /// <summary>
        /// Readonly on edit when AddOnly is set. attr.MaxLength &gt; 0 adds a maxlength attribute
        /// in addition to whatever the length rule from the property's attributes writes.
        /// </summary>
        internal static string QtTextarea(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string defaultValue = model == null ? "" : model.ToString();

            var rule = GetValidateRule(t, property.Name);

            //判断htmlAttributes是否为空
            Dictionary<string, string> htmlAttributes = new Dictionary<string, string>();
            if (htmlHelper.ViewData.Model != null && attr.AddOnly)
            {
                htmlAttributes.Add("readonly", "readonly");
                htmlAttributes.Add("class", "bigTextarea k-input ");
            }
            else
            {
                htmlAttributes.Add("class", "bigTextarea k-input");
            }

            if (attr.MaxLength > 0)
            {
                htmlAttributes.Add("maxlength", attr.MaxLength.ToString());
            }
            return QtTextarea(property.Name, defaultValue, rule, htmlAttributes, true, attr.Alias).Value;
        }

        public static HtmlString QtTextarea(this IHtmlHelper htmlHelper, string name, string value = "", ValidateRule validateRule = null, Dictionary<string, string> htmlAttributes = null, bool isCreateLaber = false, string laberName = "")
        {
            //判断htmlAttributes是否为空
            htmlAttributes ??= new Dictionary<string, string>
            {
                { "class", "bigTextarea k-input" }
            };
            return QtTextarea(name, value, validateRule, htmlAttributes, isCreateLaber, laberName);
        }

        /// <summary>
        /// Same id, label and required-span handling as QtStringText, but the value goes in as
        /// HTML-encoded element content rather than as an attribute.
        /// </summary>
        private static HtmlString QtTextarea(string name, string value, ValidateRule validateRule = null, Dictionary<string, string> htmlAttributes = null, bool isCreateLaber = false, string laberName = null)
        {
            htmlAttributes ??= new Dictionary<string, string>
            {
                { "class", "bigTextarea k-input" }
            };
            string id = htmlAttributes.ContainsKey("id") ? htmlAttributes["id"] : "";
            id = string.IsNullOrEmpty(id) ? name : id;
            StringBuilder sb = new StringBuilder();
            sb.Append("<textarea id='" + id + "' name='" + name + "' ");
            sb.Append(Base.GetHtmlAttributes(htmlAttributes));//特性结束
            sb.Append(GetValidateRule(validateRule));//验证规则
            sb.Append(">");
            sb.Append(WebUtility.HtmlEncode(value));
            sb.Append("</textarea>");


            //加入lable
            if (isCreateLaber)
            {
                laberName = CacheResources.GetResourceName(laberName, true, true);
                if (string.IsNullOrEmpty(laberName))
                {
                    laberName = CacheResources.GetResourceName(name, true, true);
                }
                sb.Insert(0, $"<span id='lbl_{name}' class='" + ((validateRule != null && validateRule.Required) ? "requird-laber" : "normal-label") + "'>" + (laberName ?? name) + ":</span>");
            }

            if (validateRule != null && validateRule.Required)
            {
                sb.Append("<span class=\"k-invalid-msg\"  data-for=\"" + name + "\" ></span>");
            }

            return new HtmlString(sb.ToString());
        }

        #endregion

        #region DatePickerText 日期框

        /// <summary>
        /// Unless the attributes contain the key "readOnly", the field gets the Wdate class and a
        /// WdatePicker onclick. The key check is case-sensitive with this dictionary, so a
        /// lowercase "readonly" entry does not count. The picker script is appended after any
        /// existing onclick handler, so the caller's handler runs first.
        /// </summary>
        private static HtmlString QtDatePickerText(string name, string value, string format, bool isCreateLaber, ValidateRule validateRule, Dictionary<string, string> htmlAttributes, string laberName = null)
        {
            htmlAttributes = htmlAttributes ?? new Dictionary<string, string>();
            if (!htmlAttributes.ContainsKey("readOnly"))
            {
                if (htmlAttributes.ContainsKey("class"))
                {
                    htmlAttributes["class"] = htmlAttributes["class"] + " Wdate";
                }
                else
                {
                    htmlAttributes.Add("class", "Wdate");
                }

                string defaultScript = " WdatePicker({autoPickDate:true,isShowToday:true,skin:\"whyGreen\",dateFmt:\"" + format + "\"});";

                //当format中不包含dd时 isShowToday 设为false
                if (!format.Contains("dd"))
                {
                    defaultScript = defaultScript.Replace("isShowToday:true,", "isShowToday:false,");
                }

                if (htmlAttributes.ContainsKey("onclick"))
                {
                    htmlAttributes["onclick"] = htmlAttributes["onclick"] + defaultScript;
                }
                else
                {
                    htmlAttributes.Add("onclick", defaultScript);
                }
            }

            // A non-empty value is parsed with the current culture and rewritten in the target
            // format, unless the format is exactly "dd". DateTime.Parse throws FormatException on
            // text it cannot read.
            if (!string.IsNullOrEmpty(value) && format != "dd")
            {
                value = DateTime.Parse(value).ToString(format);
            }
            return QtStringText(name, value, validateRule, isCreateLaber, htmlAttributes, "text", laberName);
        }

        /// <summary>
        /// 时间框
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="formatter"></param>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <param name="isRequired"></param>
        /// <returns></returns>
        public static HtmlString QtDatePickerText(this IHtmlHelper htmlHelper, string name, string formatter = "", string value = "", bool isRequired = false)
        {
            // An explicit formatter wins over the configured format. No label is created, and the
            // rule exists only when the field is required.
            string sysID = ConfigurationManager.AppSettings["SysID"];
            var htmlAttributes = new Dictionary<string, string>()
                {
                    { "class", "bigInputbox k-input" }
                };

            ValidateRule validateRule = isRequired ? new ValidateRule() { Required = true } : null;
            var sys_formatModel = UdfSysFormatSet.GetUdfSysFormatCache(sysID, name);
            string formatString = string.Empty;
            if (sys_formatModel != null)
                formatString = sys_formatModel.COL_FORMAT;
            else
                formatString = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
            string format = string.IsNullOrEmpty(formatter) ? formatString : formatter;
            return QtDatePickerText(name, value, format, false, validateRule, htmlAttributes);
        }

        /// <summary>
        /// 时间框
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="expression"></param>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static HtmlString QtDatePickerText<TModel, TProperty>(this IHtmlHelper<TModel> htmlHelper, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression, Dictionary<string, string> htmlAttributes)
        {
            // The label is created but no validation rule is passed. The attributes may be null,
            // in which case the private builder creates them.
            string name = ((System.Linq.Expressions.MemberExpression)expression.Body).Member.Name;
            object model = Base.GetModelDataByPropertyName(htmlHelper, name);
            string defaultValue = model == null ? "" : model.ToString();

            string sysID = ConfigurationManager.AppSettings["SysID"];
            var sys_formatModel = UdfSysFormatSet.GetUdfSysFormatCache(sysID, name);
            string formatString = string.Empty;
            if (sys_formatModel != null)
                formatString = sys_formatModel.COL_FORMAT;
            else
                formatString = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            return QtDatePickerText(name, defaultValue, formatString, true, null, htmlAttributes);
        }

        /// <summary>
        /// 时间框
        /// </summary>
        /// <typeparam name="TModel"></typeparam>
        /// <typeparam name="TProperty"></typeparam>
        /// <param name="htmlHelper"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        public static HtmlString QtDatePickerText<TModel, TProperty>(this IHtmlHelper<TModel> htmlHelper, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression)
        {
            return QtDatePickerText(htmlHelper, expression, null);
        }

        #endregion

        #region DropDownList 下拉框

        /// <summary>
        /// Turns DTOEditAttribute settings into DropDownList arguments: the required flag comes
        /// from RequiredAttribute on the property, and the empty option, help link, text-copy
        /// target, filter and description come from attr.
        /// </summary>
        public static StringBuilder DropDownList(PropertyInfo property, DTOEditAttribute attr, string value, Dictionary<string, string> dic, bool isCreateLaber = true, string defaultStyle = "bigSelectbox", string selectedValue = null, Dictionary<string, string> otherOptions = null)
        {
            bool isRequird = GetValidateRule(property, property.DeclaringType).Required;
            // && binds before ||, so the list is read-only when attr.ReadOnly is set, or when a
            // value is already present and AddOnly is set.
            bool isReadOnly = !string.IsNullOrEmpty(value) && attr.AddOnly || attr.ReadOnly;
            bool isNeedEmpty = attr.DropDownListIsNeedEmpty;
            bool isNeedHelp = attr.DropDownListIsNeedHelp;
            string helpkey = attr.DropDownListHelpKey;
            string textCopyID = attr.DropDownListTextCopyID;
            bool isFilter = attr.DropDownListIsFilter;
            return DropDownList(property.Name, isFilter, value, isRequird, isReadOnly, isCreateLaber, dic, isNeedEmpty, defaultStyle, otherOptions, selectedValue, attr.Description, isNeedHelp, helpkey, textCopyID, attr.Alias);
        }

        /// <summary>
        /// Main select builder. It writes the label, the select with HTML-encoded options, a script
        /// that creates the Kendo widget, and optional required and tooltip spans. The options are
        /// not marked as selected in the HTML; the initial choice is set only through the widget's
        /// value option.
        /// </summary>
        static StringBuilder DropDownList(string name, bool isFilter, string defaultValue = "", bool isRequired = false,
            bool isReadOnly = false, bool isCreateLaber = false, Dictionary<string, string> dic = null, bool isNeedEmpty = true, string defaultStyle = "bigSelectbox", Dictionary<string, string> otherOptions = null, string selectedValue = null, string description = "", bool isNeedHelp = false, string HelpKey = null, string textCopyID = "", string laberName = null)
        {
            //当下拉框超过10条数据时 强制使用过滤模式
            if (dic != null && dic.Count > 10)
            {
                isFilter = true;
            }

            var sb = new StringBuilder();
            if (isCreateLaber)
            {
                laberName = CacheResources.GetResourceName(laberName, true, true);
                if (string.IsNullOrEmpty(laberName))
                {
                    laberName = CacheResources.GetResourceName(name, true, true);
                }
                if (isNeedHelp)
                {
                    // With help on, the label text becomes a link that calls
                    // Allevik.OpenDropDownListExplain with the help key.
                    sb.Append($"<span id='lbl_{name}' for='{name}' class='" + (isRequired ? "requird-laber" : "normal-label") + "'><a href =\"javascript:return false;\" class=\"ExplainInfo\" onclick=\"javascript:Allevik.OpenDropDownListExplain('" + HelpKey + "')\" >" + laberName + "</a>:</span>");
                }
                else
                {
                    sb.Append($"<span id='lbl_{name}' for='{name}' class='" + (isRequired ? "requird-laber" : "normal-label") + "'>" + laberName + ":</span>");
                }
            }

            //单选下拉框

            sb.Append("<select name=\"" + name + "\" id=\"" + name + "\" ");


            if (isRequired)
            {
                sb.Append(" required ");
            }

            sb.Append(" class=\"" + defaultStyle + "\">");

            if (dic != null)
            {
                foreach (var item in dic)
                {
                    sb.Append("<option value=\"" + WebUtility.HtmlEncode(item.Key) + "\">" + WebUtility.HtmlEncode(item.Value) + "</option>");
                }
            }

            sb.Append("</select>");

            // The script block opens before the optional unit-conversion handlers, so they share
            // it with the widget setup.
            sb.Append("<script>");//defaultValue

            //单位之间的切换
            if (UserContext.IsLogin())
            {
                DTO_LOGIN_USER_INFO userInfo = UserContext.GetLoginUser();

                if (userInfo != null)
                {
                    //本地化配置文件读取
                    QtFormatSetting loginUserFormatSetting = QtFormatSetting.GetQtFormatSettingByCache();

                    if (Base.WeightUomList.ContainsKey(name))
                    {
                        if (string.IsNullOrEmpty(defaultValue))
                        {
                            defaultValue = loginUserFormatSetting.DefaultWeightUom;
                        }
                        // The matching numeric box is the name with "_UOM" removed: WEIGHT_UOM
                        // drives #WEIGHT. Choosing value 1 multiplies the current number by 1000;
                        // any other value multiplies it by 0.001.
                        sb.Append($"$('#{name}').change(function (){{ var dis=$('#{name}').data('kendoDropDownList').value(); $('#{name.Replace("_UOM", "")}').data('kendoNumericTextBox').value($('#{name.Replace("_UOM", "")}').data('kendoNumericTextBox').value()*(dis==1?1000:0.001)); }});");
                    }
                    else if (Base.LengthUomList.ContainsKey(name))
                    {
                        if (string.IsNullOrEmpty(defaultValue))
                        {
                            defaultValue = loginUserFormatSetting.DefaultLengthUom;
                        }
                        // Same pairing for length units: choosing 1 multiplies by 0.01, and any
                        // other value multiplies by 100.
                        sb.Append($"$('#{name}').change(function (){{ var dis=$('#{name}').data('kendoDropDownList').value(); $('#{name.Replace("_UOM", "")}').data('kendoNumericTextBox').value($('#{name.Replace("_UOM", "")}').data('kendoNumericTextBox').value()*(dis==1?0.01:100)); }});");
                    }
                }
            }

            if (isNeedEmpty)
            {
                // optionLabel ' ' adds a blank first entry. The initial value is defaultValue, or
                // selectedValue when defaultValue is empty. Each option fragment ends with a
                // comma, which leaves a trailing comma in the object literal.
                sb.Append("$('#" + name + "').kendoDropDownList({ optionLabel: ' '," + GetDdlDefaultValue(!string.IsNullOrEmpty(defaultValue) ? defaultValue : selectedValue) + GetDdlFilter(isFilter) + GetOtherOption(otherOptions) + " });");
            }
            else
            {
                sb.Append("$('#" + name + "').kendoDropDownList({" + GetDdlDefaultValue(!string.IsNullOrEmpty(defaultValue) ? defaultValue : selectedValue) + GetDdlFilter(isFilter) + GetOtherOption(otherOptions) + "});");
            }


            if (isReadOnly)
            {
                // Read-only is applied after setup because it needs the widget instance.
                sb.Append(" $(\"#" + name + "\").data(\"kendoDropDownList\").readonly();");
            }

            if (!string.IsNullOrEmpty(textCopyID))
            {
                // On each change, the selected option's text is copied into the input with id
                // textCopyID.
                sb.Append(" $(\"#" + name + "\").data(\"kendoDropDownList\").bind(\"change\", function(){$(\"#" + textCopyID + "\").val(this.text())});");
            }

            sb.Append("</script>");

            if (isRequired)
            {
                sb.Append("<span class=\"k-invalid-msg\"  data-for=\"" + name + "\" ></span>");
            }

            if (!string.IsNullOrEmpty(description))
            {
                // The description becomes the title of a tip span tied to the field.
                sb.AppendFormat("<span class=\"k-tip\"  data-for=\"" + name + "\" title=\"{0}\"></span>", description);
            }

            return sb;
        }

        /// <summary>
        /// Lighter variant for UDF lists. A label is written only when the resolved label text is
        /// non-empty, and there is no required, filter, help or unit handling. The id is escaped in
        /// the selector because UDF names contain the characters . [ ].
        /// </summary>
        static StringBuilder DropDownList(
            string name,
            string defaultValue = "",
            string laberName = "",
            Dictionary<string, string> dic = null,
            bool isNeedEmpty = true,
            string defaultStyle = "bigSelectbox", Dictionary<string, string> otherOptions = null, string selectedValue = null)
        {
            var sb = new StringBuilder();

            laberName = CacheResources.GetResourceName(laberName, true, true);

            if (!string.IsNullOrEmpty(laberName))
            {
                sb.Append($"<span id='lbl_{name}' for='{name}' class='normal-label'>" + laberName + ":</span>");
            }

            //单选下拉框
            sb.Append("<select name=\"" + name + "\" id=\"" + name + "\" ");
            sb.Append(" class=\"" + defaultStyle + "\">");

            if (dic != null)
            {
                foreach (var item in dic)
                {
                    sb.Append("<option value=\"" + WebUtility.HtmlEncode(item.Key) + "\">" + WebUtility.HtmlEncode(item.Value) + "</option>");
                }
            }

            sb.Append("</select>");

            sb.Append("<script>");//defaultValue

            if (isNeedEmpty)
            {
                sb.Append("$('#" + name.Replace(".", @"\\.").Replace("[", @"\\[").Replace("]", @"\\]") + "').kendoDropDownList({ optionLabel: ' '," + GetDdlDefaultValue(!string.IsNullOrEmpty(defaultValue) ? defaultValue : selectedValue) + GetOtherOption(otherOptions) + "});");
            }
            else
            {
                sb.Append("$('#" + name.Replace(".", @"\\.").Replace("[", @"\\[").Replace("]", @"\\]") + "').kendoDropDownList({" + GetDdlDefaultValue(!string.IsNullOrEmpty(defaultValue) ? defaultValue : selectedValue) + GetOtherOption(otherOptions) + "});");
            }

            sb.Append("</script>");
            return sb;
        }

        #region 企业标准

        /// <summary>
        /// Returns either an empty string or a complete option fragment ending with a comma, ready
        /// for concatenation.
        /// </summary>
        static string GetDdlFilter(bool isFilter) => isFilter ? "filter: 'contains'," : "";
        /// <summary>
        /// Null becomes value: ''. The value is JavaScript-encoded, so quotes in a key cannot end
        /// the script string.
        /// </summary>
        static string GetDdlDefaultValue(string defaultValue) => $"value: '{JavaScriptEncoder.Default.Encode(defaultValue ?? "")}',";

        public static HtmlString QtDropDownList(this IHtmlHelper htmlHelper, string name, Dictionary<string, string> dic, bool isReadOnly = false, bool isFilter = false, string defaultValue = "", bool isRequired = false, bool isCreateLaber = false, bool isNeedEmpty = true, Dictionary<string, string> otherOptions = null, string defaultStyle = "bigSelectbox", string textCopyID = "")
        {
            // Passes no selectedValue, description or help key.
            return new HtmlString(DropDownList(name, isFilter, defaultValue, isRequired, isReadOnly, isCreateLaber, dic, isNeedEmpty, defaultStyle, otherOptions, null, "", false, null, textCopyID).ToString());
        }

        public static HtmlString QtDropDownList(this IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, string value, Dictionary<string, string> dic)
        {
            // Uses the DTOEditAttribute-driven overload, with a label and the bigSelectbox style.
            return new HtmlString(DropDownList(property, attr, value, dic).ToString());
        }

        public static HtmlString QtDropDownListForUdf(this IHtmlHelper htmlHelper, string name, Dictionary<string, string> dic,
            string defaultValue = "", string laberName = "", bool isNeedEmpty = true, Dictionary<string, string> otherOptions = null, string defaultStyle = "bigSelectbox")
        {
            // Leaves selectedValue null, so only defaultValue can pick the initial entry.
            return new HtmlString(DropDownList(name, defaultValue, laberName, dic, isNeedEmpty, defaultStyle, otherOptions).ToString());
        }

        #endregion

        /// <summary>
        /// Options come from the property's ConvertValueAttribute. The initial value is the model
        /// value, or, on a new form only, the DefaultValueAttribute value; a null default value
        /// becomes empty.
        /// </summary>
        internal static string QtMuiltSelect(this IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            ConvertValueAttribute selectValues = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(property, "ConvertValueAttribute");
            var dictionary = new Dictionary<string, string>();
            if (selectValues != null)
            {
                dictionary = selectValues.GetKeyNameDictionary();
            }

            var value = string.Empty;
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            if (model != null)
            {
                value = model.ToString();
            }
            else if (htmlHelper.ViewData.Model == null && ReflectionTool.GetCustomAttributeEx<DefaultValueAttribute>(property, "DefaultValueAttribute") != null)
            {
                value = ReflectionTool.GetCustomAttributeEx<DefaultValueAttribute>(property, "DefaultValueAttribute").Value?.ToString() ?? "";
            }

            var defaultValue = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                // Splits on commas without trimming: "A,C" gives ["A","C"], while "A, C" gives
                // ["A"," C"], whose second item matches no key.
                defaultValue = value.Split(',').ToList();
            }

            var rule = GetValidateRule(property, property.DeclaringType);
            // Width and the maximum number of choices come from attr. Required comes only from
            // RequiredAttribute.
            return QtMuiltSelect(htmlHelper, property.Name, rule.Required, true, dictionary, defaultValue, attr.Width, attr.MaxSeleted, attr.Alias).ToString();
        }

        public static HtmlString QtMuiltSelect(this IHtmlHelper htmlHelper, string name, Dictionary<string, string> dic, List<string> defaultValue = null, bool isRequired = false, int width = 150, int maxSeleted = 10000)
        {
            // The default maximum here is 10000 choices, with no label.
            return QtMuiltSelect(htmlHelper, name, isRequired, false, dic, defaultValue, width, maxSeleted);
        }

        /// <summary>
        /// Writes the visible multiple select as multi_&lt;name&gt;, a hidden input named
        /// &lt;name&gt; that receives the comma-joined values, and the multiselect setup script.
        /// </summary>
        public static HtmlString QtMuiltSelect(this IHtmlHelper htmlHelper, string name, bool isRequired, bool isCreateLaber, Dictionary<string, string> dic, List<string> defaultValue, int width, int maxSelected = 100, string laberName = null)
        {
            laberName = CacheResources.GetResourceName(laberName, true, true);
            if (string.IsNullOrEmpty(laberName))
            {
                laberName = CacheResources.GetResourceName(name, true, true);
            }

            // Width snaps to two sizes: 150 or 180 becomes 175, while 181 or 200 becomes 455.
            width = width <= 180 ? 175 : 455;

            var sb = new StringBuilder();
            if (isCreateLaber)
            {
                sb.Append($"<span id='lbl_{name}' for='{name}' class='" + (isRequired ? "requird-laber" : "normal-label") + "'>" + laberName + ":</span>");
            }

            //多选下拉框
            sb.Append("<select name=\"multi_" + name + "\" id=\"multi_" + name + "\" ");

            if (isRequired)
            {
                sb.Append(" required ");
            }

            sb.Append(" class=\"bigSelectbox\" multiple=\"multiple\">");

            if (dic != null)
            {
                foreach (var item in dic)
                {
                    string selected = "";
                    // Matching is exact on the option key.
                    if (defaultValue != null && defaultValue.Contains(item.Key))
                    {
                        selected = "selected=\"selected\"";
                    }
                    sb.Append("<option value=\"" + WebUtility.HtmlEncode(item.Key) + "\" " + selected + ">" + WebUtility.HtmlEncode(item.Value) + "</option>");
                }
            }

            sb.Append("</select>");

            sb.Append($"<input id=\"{name}\" name=\"{name}\" hidden=\"hidden\" />");

            //初始化
            sb.Append(JsInitMultiselectTemplate.Replace("$maxSelected$", maxSelected.ToString()).Replace("$ID$", name).Replace("$WIDTH$", width.ToString()));

            if (isRequired)
            {

                // The message targets the visible select, multi_<name>, because that element
                // carries the required attribute.
                sb.Append("<span class=\"k-invalid-msg\"  data-for=\"multi_" + name + "\" ></span>");
            }

            return new HtmlString(sb.ToString());
        }

        /// <summary>
        /// Renders one UDF select: options come from the set line's DdlSource, the label from its
        /// DisplayName, and the value and record id from the model. The trailing script runs
        /// kendoDropDownList again through a selector scoped to formId.
        /// </summary>
        public static string QtDropDownList(this IHtmlHelper htmlHelper, UdfRecordSetLine property, int i, string formId)
        {
            string name = $"ListUdfRecords[{i}].RecordValue";
            string defaultValue = "";
            string recordID = "";
            string setLineTTID = property.TTID;
            string setLineName = property.Name;
            string setLineTypeName = property.TypeName;
            string setLineDisplayName = property.DisplayName;
            var setLineSource = property.DdlSource;

            GetUdfValueFormModel(htmlHelper, property, out defaultValue, out recordID);

            return $"{(QtDropDownListForUdf(htmlHelper, name, setLineSource, defaultValue, setLineDisplayName).Value)}{UdfInputProperty(recordID, i.ToString(), setLineTTID, setLineName, setLineTypeName)}<script>$('#{formId} #{name.Replace(".", @"\\.").Replace("[", @"\\[").Replace("]", @"\\]")}').kendoDropDownList();</script>";
        }

        #endregion

        #region AutoComplate 自动补全文本框

        /// <summary>
        /// Item shape with a display Name, Value, Key and extra Data.
        /// </summary>
        public class AutoComplateItem//显示的列表的ITEM项
        {
            public string Name { get; set; }//文本
            public string Value { get; set; }//值
            public string Key { get; set; }//值
            public object Data { get; set; }//附加的列表数据
        }

        /// <summary>
        /// Shared options for the autocomplete field; the derived type's values are serialized into
        /// the markup.
        /// </summary>
        public class AutoComplateBaseParams
        {
            public string SourceUrl { get; set; }//数据源
            public bool IsMatch { get; set; }//是否精确匹配
            public bool IsAdvancedSearch { get; set; }//是否启用高级检索
            public Type AdvancedSearchType { get; set; }//高级检索DTO类型
            public string AdvancedSearchAction { get; set; }//高级检索Action
            public Dictionary<string, object> OtherOption { get; set; }
        }

        /// <summary>
        /// Id is both the input id and its name, and DefaultText is the initial text. SndID and
        /// AutoComplateCallBack are passed to the advanced-search call on double-click.
        /// </summary>
        public class AutoComplateParams : AutoComplateBaseParams
        {
            public string Id { get; set; }
            public string DefaultText { get; set; }
            public bool IsRequired { get; set; }
            public string SndID { get; set; }
            public List<string> LocalData { get; set; }
            public string AutoComplateContrller { get; set; }

            public string AutoComplateCallBack { get; set; }//回调函数
        }

        /// <summary>
        /// Minimal overload: only the id and source URL are set, so the field is neither required
        /// nor uses advanced search.
        /// </summary>
        public static HtmlString QtAutoComplate(this IHtmlHelper htmlHelper, string textBoxId, string sourceUrl)
        {
            //处理参数
            AutoComplateParams advancedParams = new AutoComplateParams()
            {
                Id = textBoxId,
                SourceUrl = sourceUrl,
            };
            return QtAutoComplate(htmlHelper, advancedParams, null);
        }

        /// <summary>
        /// Renders the input from AutoCompalteTeamplate. The whole parameter object is serialized
        /// to JSON, HTML-encoded and placed in a hidden code element after the input.
        /// </summary>
        public static HtmlString QtAutoComplate(this IHtmlHelper htmlHelper, AutoComplateParams advancedParams, Dictionary<string, string> htmlAttributes = null)
        {
            //处理必输验证
            string inputRequired = advancedParams.IsRequired ? "required" : "";

            if (advancedParams.IsAdvancedSearch)
            {
                //处理参数
                if (htmlAttributes == null)
                {
                    htmlAttributes = new Dictionary<string, string>();
                }
                if (!htmlAttributes.ContainsKey("readonly"))
                {
                    // Double-click opens advanced search unless the field is readonly.
                    // AdvancedSearchType must be set when IsAdvancedSearch is true, because its
                    // AssemblyQualifiedName is read here.
                    htmlAttributes.Add("ondblclick", "Allevik.OpenAdvancedSearch(this, \"" + advancedParams.AdvancedSearchType.AssemblyQualifiedName + "\",\"" + advancedParams.AdvancedSearchAction + "\", \"" + advancedParams.SndID + "\",\"" + advancedParams.AutoComplateCallBack + "\")");
                }
            }
            string attr = Base.GetHtmlAttributes(htmlAttributes);

            //参数Json
            var advancedParamsJson = JsonConvert.JsonSerializer(advancedParams, false);

            //进行替换
            string autoHtml =
                AutoCompalteTeamplate.Replace("$name$", advancedParams.Id).Replace("$htmlAttribute$", attr)
                .Replace("$defaultText$", WebUtility.HtmlEncode(advancedParams.DefaultText)).Replace("$required$", inputRequired).Replace("$option$", WebUtility.HtmlEncode(advancedParamsJson));
            return new HtmlString(autoHtml);
        }

        /// <summary>
        /// Template tokens are $name$, $defaultText$, $required$, $htmlAttribute$ and $option$. The
        /// input also carries a fixed class and a k-type marker.
        /// </summary>
        private const string AutoCompalteTeamplate = @"<input id=""$name$"" name=""$name$"" value=""$defaultText$"" $required$ $htmlAttribute$ class=""AutoInputbox"" k-type=""kendoAutoComplete"" /><code style='display:none'>$option$</code><span class='k-invalid-msg'  data-for='$name$' ></span>";


        #endregion

        #region CheckBox 复选框

        /// <summary>
        /// The input's value attribute is always checkedValue, so a checked box posts checkedValue
        /// and an unchecked one posts nothing. When value equals checkedValue, a "checked" entry is
        /// added; Dictionary.Add throws ArgumentException if the caller's dictionary already has
        /// that key.
        /// </summary>
        public static HtmlString QtCheckBox(this IHtmlHelper htmlHelper, string name, string value, ValidateRule validateRule, bool isCreateLaber, Dictionary<string, string> htmlAttributes = null, string checkedValue = "Y", string laberName = null)
        {
            //判断htmlAttributes是否为空
            if (htmlAttributes == null)
            {
                htmlAttributes = new Dictionary<string, string>();
            }
            if (value == checkedValue)
            {
                htmlAttributes.Add("checked", "checked");
            }
            string id = htmlAttributes.ContainsKey("id") ? htmlAttributes["id"] : "";
            id = string.IsNullOrEmpty(id) ? name : id;
            var sb = CreateInputHtml(name, checkedValue, "checkbox", validateRule, htmlAttributes, id);

            //加入lable
            if (isCreateLaber)
            {
                string resourceName = null;
                laberName = CacheResources.GetResourceName(laberName, true, true);
                if (string.IsNullOrEmpty(laberName))
                {
                    resourceName = CacheResources.GetResourceName(name, true, true);
                }
                // Label text order: the resolved alias, then the resource for the name when the
                // alias resolved to null or empty, then the raw name. The label's for attribute
                // points at the id.
                sb.Insert(0, $"<span id='lbl_{name}' for='{id}' class='" + ((validateRule != null && validateRule.Required) ? "requird-laber" : "normal-label") + "'>" + (laberName ?? resourceName ?? name) + ":</span>");
            }
            return new HtmlString("<div class=\"checkBoxDiv\">" + sb + "</div>");
        }


        #endregion

        #region Hidden 隐藏框

        /// <summary>
        /// The value is HTML-encoded, while the name is written as given into both the name and the
        /// id.
        /// </summary>
        public static HtmlString QtHidden(this IHtmlHelper htmlHelper, string name, string value)
        {
            return new HtmlString($"<input type='hidden' name='{name}' id='{name}' value='{WebUtility.HtmlEncode(value)}'/>");
        }

        #endregion

        #region Label 标签框

        /// <summary>
        /// Read-only display of a long value. Without a related property, the raw value is replaced
        /// by its ConvertValueAttribute display name. With one, the related property's raw value
        /// and display name are fetched and the shorter labelShort class is used.
        /// </summary>
        internal static string QtLongLabel(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string defaultValue = model == null ? "" : model.ToString();
            var htmlAttributes = new Dictionary<string, string>();
            string original = defaultValue;
            string relatedValue = string.Empty, originalRelatedValue = string.Empty;
            //获取属性相关有关的其他属性的值
            if (!string.IsNullOrEmpty(attr.RelatedProperty))
            {
                htmlAttributes.Add("class", "labelShort");
                originalRelatedValue = Base.GetModelDataByPropertyName(htmlHelper, attr.RelatedProperty)?.ToString() ?? "";

                // The display name comes from the related property's own ConvertValueAttribute. It
                // is null when that attribute is absent, and then no related text is shown.
                relatedValue = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(ReflectionTool.GetPropertyInfoFromCache(t, attr.RelatedProperty), "ConvertValueAttribute")?.GetName(originalRelatedValue);
            }
            else
            {
                htmlAttributes.Add("class", "labelLongContent");
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    // 进行转换
                    ConvertValueAttribute convertValue = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(property, "ConvertValueAttribute");
                    if (convertValue != null) defaultValue = convertValue.GetName(defaultValue);
                }
            }

            // Both branches can add the same readonly entry. The disabled check only makes the
            // lock independent of the edit and AddOnly state.
            if (attr.Disabled)
            {
                htmlAttributes.Add("readonly", "readonly");
            }
            else
            {
                if (attr.ReadOnly || htmlHelper.ViewData.Model != null && attr.AddOnly)
                {
                    htmlAttributes.Add("readonly", "readonly");
                }
            }

            return QtLongLabel(property.Name, defaultValue, original, htmlAttributes, true, attr.Alias, attr.RelatedProperty, relatedValue, originalRelatedValue).Value;
        }

        /// <summary>
        /// Writes the display text, a second span for related text (prefixed with a space when
        /// present), and hidden inputs.
        /// </summary>
        private static HtmlString QtLongLabel(string name, string value, string original, Dictionary<string, string> htmlAttributes = null,
            bool isCreateLaber = false, string laberName = null, string relatedName = null, string relatedValue = null, string originalRelatedValue = null)
        {
            //判断htmlAttributes是否为空
            htmlAttributes = htmlAttributes ?? new Dictionary<string, string>
            {
                { "class", "labelLongContent" }
            };

            string id = htmlAttributes.ContainsKey("id") ? htmlAttributes["id"] : "";
            id = string.IsNullOrEmpty(id) ? name : id;

            var sb = new StringBuilder();
            sb.Append("<span");
            sb.Append(Base.GetHtmlAttributes(htmlAttributes));
            sb.Append(">");
            sb.Append(WebUtility.HtmlEncode(value));
            sb.Append("</span>");
            sb.Append("<span");
            sb.Append(Base.GetHtmlAttributes(htmlAttributes));
            sb.Append(">");
            sb.Append(!string.IsNullOrEmpty(relatedValue) ? (" " + WebUtility.HtmlEncode(relatedValue)) : "");
            sb.Append("</span>");
            // The hidden input posts the original raw value, not the converted display text.
            sb.Append("<input type='hidden' name='" + name + "' id='" + id + "' value='" + WebUtility.HtmlEncode(original) + "'/>");
            if (!string.IsNullOrEmpty(relatedName)) sb.Append("<input type='hidden' name='" + relatedName + "' id='" + relatedName + "' value='" + WebUtility.HtmlEncode(originalRelatedValue) + "'/>");
            //加入lable
            if (isCreateLaber)
            {
                laberName = CacheResources.GetResourceName(laberName, true, true);
                if (string.IsNullOrEmpty(laberName))
                {
                    laberName = CacheResources.GetResourceName(name, true, true);
                }
                sb.Insert(0, $"<span id='lbl_{name}' class='normal-label'>" + (laberName ?? name) + ":</span>");
            }
            return new HtmlString(sb.ToString());
        }

        /// <summary>
        /// Same value and related-property handling as QtLongLabel, plus attr.MaxLength for
        /// truncation and attr.Decimals for rounding.
        /// </summary>
        internal static string QtLabel(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string defaultValue = model == null ? "" : model.ToString();

            var htmlAttributes = new Dictionary<string, string>();
            string original = defaultValue;
            string relatedValue = string.Empty, originalRelatedValue = string.Empty;
            //获取属性相关有关的其他属性的值
            if (!string.IsNullOrEmpty(attr.RelatedProperty))
            {
                htmlAttributes.Add("class", "labelShort");
                originalRelatedValue = Base.GetModelDataByPropertyName(htmlHelper, attr.RelatedProperty)?.ToString() ?? "";
                relatedValue = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(ReflectionTool.GetPropertyInfoFromCache(t, attr.RelatedProperty), "ConvertValueAttribute")?.GetName(originalRelatedValue);
            }
            else
            {
                htmlAttributes.Add("class", "labelContent");
                if (!string.IsNullOrEmpty(defaultValue))
                {
                    // 进行转换
                    ConvertValueAttribute convertValue = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(property, "ConvertValueAttribute");
                    if (convertValue != null) defaultValue = convertValue.GetName(defaultValue);
                }
            }

            return QtLabel(property.Name, defaultValue, original, htmlAttributes, true, attr.Alias, attr.RelatedProperty, relatedValue, originalRelatedValue, attr.MaxLength, attr.Decimals).Value;
        }

        public static HtmlString QtLabel(this IHtmlHelper htmlHelper, string name, string value = "", int maxLength = 30)
        {
            // original is empty here, so the hidden input posts an empty value.
            return QtLabel(name, value, "", null, false, "", null, null, null, maxLength);
        }

        public static HtmlString QtLabel(this IHtmlHelper htmlHelper, string name, string value = "", string original = "", Dictionary<string, string> htmlAttributes = null,
            bool isCreateLaber = false, string laberName = "", string relatedName = null, string relatedValue = null, string originalRelatedValue = null, int maxLength = 30)
        {
            //判断htmlAttributes是否为空
            htmlAttributes ??= new Dictionary<string, string>
            {
                { "class", "labelContent" }
            };
            // The default class applies only when no attributes are passed.
            return QtLabel(name, value, original, htmlAttributes, isCreateLaber, laberName, relatedName, relatedValue, originalRelatedValue, maxLength);
        }

        /// <summary>
        /// Formats and, when needed, truncates a read-only value, and keeps the original in a
        /// hidden input.
        /// </summary>
        private static HtmlString QtLabel(string name, string value, string original, Dictionary<string, string> htmlAttributes = null,
            bool isCreateLaber = false, string laberName = null, string relatedName = null, string relatedValue = null, string originalRelatedValue = null, int maxLength = 30, string decimals = "")
        {
            //判断htmlAttributes是否为空
            htmlAttributes = htmlAttributes ?? new Dictionary<string, string>();
            // The leading space in " label-tip" matters, because CheckAndAddInputClass joins class
            // names without a separator.
            htmlAttributes = CheckAndAddInputClass(htmlAttributes, " label-tip");
            string id = htmlAttributes.ContainsKey("id") ? htmlAttributes["id"] : "";
            id = string.IsNullOrEmpty(id) ? name : id;

            string decimalPlaces = "";
            string maxStr = "";


            //数据限制length (避免修改浏览器允许足够长的输入框)
            FormatSetting(name, ref decimalPlaces, ref maxStr);

            if (!string.IsNullOrEmpty(decimals))
            {
                decimalPlaces = decimals;
            }

            if (decimalPlaces != "")
            {
                // Numeric values are rounded away from zero unless the field is LINE_ID or
                // OM_LINE_ID. For example, "3.14159" with decimals "2" becomes "3.141590" and then
                // 3.14; "2.345" becomes 2.35. The result uses invariant-culture formatting.
                if (decimal.TryParse(value, out decimal result) && name != "LINE_ID" && name != "OM_LINE_ID")
                {
                    value = result.ToString("##.000000");
                    value = Math.Round(Convert.ToDecimal(value), int.Parse(decimalPlaces), MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
                }
            }

            var sb = new StringBuilder();

            //处理是label类型
            string valueShort = value;

            // Zero or negative lengths fall back to 30.
            if (maxLength <= 0)
            {
                maxLength = 30;
            }

            // A 35-character value with maxLength 30 shows its first 30 characters plus "...". The
            // full text sits in a hidden span tied by destFor to the name, and the display span
            // calls Allevik.LabelTip on hover.
            if (value != null && value.Length > maxLength)
            {
                valueShort = value.Substring(0, maxLength) + "...";
                sb.AppendFormat("<span onmouseover=\"Allevik.LabelTip(this)\" id=\"v_{0}\" {1}>{2}</span><span destFor=\"{0}\" style=\"display:none\"><p style=\"text-align:left;word-break:break-all \">{3}</p></span>", name, Base.GetHtmlAttributes(htmlAttributes), WebUtility.HtmlEncode(valueShort), WebUtility.HtmlEncode(value));
            }
            else
            {
                sb.AppendFormat("<span id=\"v_{0}\" {1}>{2}</span>", name, Base.GetHtmlAttributes(htmlAttributes), WebUtility.HtmlEncode(value));
            }

            sb.Append("<span");
            sb.Append(Base.GetHtmlAttributes(htmlAttributes));
            sb.Append(">");
            sb.Append(!string.IsNullOrEmpty(relatedValue) ? (" " + WebUtility.HtmlEncode(relatedValue)) : "");
            sb.Append("</span>");
            sb.Append("<input type='hidden' name='" + name + "' id='" + id + "' value='" + WebUtility.HtmlEncode(original) + "'/>");
            if (!string.IsNullOrEmpty(relatedName)) sb.Append("<input type='hidden' name='" + relatedName + "' id='" + relatedName + "' value='" + WebUtility.HtmlEncode(originalRelatedValue) + "'/>");
            //加入lable
            if (isCreateLaber)
            {
                laberName = CacheResources.GetResourceName(laberName, true, true);
                if (string.IsNullOrEmpty(laberName))
                {
                    laberName = CacheResources.GetResourceName(name, true, true);
                }
                sb.Insert(0, $"<span id='lbl_{name}' class='normal-label'>" + (laberName ?? name) + ":</span>");
            }

            return new HtmlString(sb.ToString());
        }

        #endregion

        #region NumericText 数值框单位

        /// <summary>
        /// Renders a numeric box followed by a unit select named &lt;name&gt;_UOM, so that
        /// DropDownList's weight and length handlers can find the box when the name is in those
        /// lists.
        /// </summary>
        public static HtmlString QtNumericWithUom(this IHtmlHelper htmlHelper,
            string name,
            string numericValue = null,
            bool isDigits = false,
            Dictionary<string, string> numericHtmlAttributes = null,


            Dictionary<string, string> dic = null,
            bool isNeedEmpty = true,
            Dictionary<string, string> otherOptions = null,
            string selectedValue = null,
            bool isRequired = false, bool isReadOnly = false, bool IsNegativeNumber = false)
        {
            ValidateRule validateRule = isRequired ? new ValidateRule() { Required = true } : null;

            numericHtmlAttributes = CheckAndAddInputClass(numericHtmlAttributes, "smallNumericInput");

            if (otherOptions != null)
            {
                // Dictionary.Add throws ArgumentException if the caller already supplied a
                // dataBound option. The added handler sizes the list to its content.
                otherOptions.Add("dataBound", "function(e) {e.sender.list.width('auto');}");
            }
            else
            {
                otherOptions = new Dictionary<string, string>()
                {
                    {"dataBound", "function(e) {e.sender.list.width('auto');}"}
                };
            }
            string decimals = string.Empty;
            // A "decimals" entry is read for the Kendo setup, and it stays in the attributes, so
            // it is also rendered on the input.
            if (numericHtmlAttributes.ContainsKey("decimals"))
            {
                decimals = numericHtmlAttributes["decimals"];
            }


            if (isReadOnly)
            {
                if (!numericHtmlAttributes.ContainsKey("readonly")) numericHtmlAttributes.Add("readonly", "readonly");
            }

            // The select has no blank entry. Its initial value comes from selectedValue, because
            // defaultValue is passed as empty.
            string autoHtml =
                      QtNumericText(name, numericValue, isDigits, false, IsNegativeNumber, string.Empty/*minValue*/, string.Empty/*maxValue*/, decimals, validateRule, numericHtmlAttributes)
                       + DropDownList(name + "_UOM", false, string.Empty/*defaultValue*/, isRequired, isReadOnly, false/*isCreateLaber*/, dic, false/*isNeedEmpty*/, "smallSelectbox", otherOptions, selectedValue).ToString();
            return new HtmlString(autoHtml);
        }

        /// <summary>
        /// Requires attr.RelatedProperty to name a property of t that carries a DTOEditAttribute.
        /// That property supplies the select's current value and its options, and the select uses
        /// the related property's required and read-only settings.
        /// </summary>
        internal static string QtNumericWithUom(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            string selectValue = string.Empty;

            if (!string.IsNullOrEmpty(attr.RelatedProperty))
            {
                object defaultModel = Base.GetModelDataByPropertyName(htmlHelper, attr.RelatedProperty);
                selectValue = defaultModel == null ? "" : defaultModel.ToString();
            }
            //获取属性相关有关的其他属性的值
            ConvertValueAttribute selectValues = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(ReflectionTool.GetPropertyInfoFromCache(t, attr.RelatedProperty), "ConvertValueAttribute");
            var dictionary = new Dictionary<string, string>();
            if (selectValues != null)
            {
                dictionary = selectValues.GetKeyNameDictionary();
            }

            string numeric = QtNumericText(htmlHelper, property, attr, t, "smallNumericInput");

            StringBuilder select = DropDownList(t.GetProperty(attr.RelatedProperty), ReflectionTool.GetCustomAttributeEx<DTOEditAttribute>(ReflectionTool.GetPropertyInfoFromCache(t, attr.RelatedProperty), "DTOEditAttribute"), selectValue, dictionary, false, "smallSelectbox", null,
                                new Dictionary<string, string>()
                                {
                                    {"dataBound", "function(e) {e.sender.list.width('auto');}"}
                                });
            // The numeric part uses the view-model numeric builder with the smaller style.
            return numeric + select;
        }

        #endregion

        #region 私有方法

        #region EasyUI

        /// <summary>
        /// Returns the same dictionary when one is given, changing it in place. className is
        /// appended directly: an existing "a" plus "b" gives "ab", so callers pass a leading space
        /// when they need one.
        /// </summary>
        static Dictionary<string, string> CheckAndAddInputClass(Dictionary<string, string> htmlAttributes, string className)
        {
            if (htmlAttributes != null)
            {
                if (htmlAttributes.ContainsKey("class"))
                {
                    htmlAttributes["class"] += className;
                }
                else
                {
                    htmlAttributes.Add("class", className);
                }
            }
            else
            {
                htmlAttributes = new Dictionary<string, string>()
                {
                    {"class", className}
                };
            }

            return htmlAttributes;
        }

        /// <summary>
        /// Convenience overload with type last, so it can default to text.
        /// </summary>
        private static StringBuilder CreateInputHtml(string name, string value, ValidateRule validateRule = null,
            Dictionary<string, string> htmlAttributes = null, string id = null, string type = "text")
        {
            return CreateInputHtml(name, value, type, validateRule, htmlAttributes, id);
        }

        /// <summary>
        /// Writes one input tag with autocomplete off, then the caller's attributes and the
        /// validation attributes.
        /// </summary>
        private static StringBuilder CreateInputHtml(string name, string value, string type, ValidateRule validateRule = null,
            Dictionary<string, string> htmlAttributes = null, string id = null)
        {
            //替换引号
            string newValue = "";
            if (!string.IsNullOrEmpty(value))
            {
                // Only double and single quotes are replaced with numeric character references;
                // all other characters are written as given.
                newValue = value.Replace("\"", "&#34;").Replace("'", "&#39;");
            }

            StringBuilder sb = new StringBuilder();
            sb.Append($"<input type=\"" + type + "\" id=\"" + id + "\" name=\"" + name + "\" value=\"" + newValue + "\" autocomplete='off' ");
            sb.Append(Base.GetHtmlAttributes(htmlAttributes));//特性结束
            sb.Append(GetValidateRule(validateRule));//验证规则

            sb.Append(" />");

            return sb;
        }

        #endregion

        #region 下拉列表

        /// <summary>
        /// Each option with a non-empty value becomes " key:value, ". The value is written as raw
        /// JavaScript, for example a function, not as a quoted string.
        /// </summary>
        private static string GetOtherOption(Dictionary<string, string> dic)
        {
            var sb = new StringBuilder();
            return dic == null ? sb.ToString() :
                dic.Where(item => !string.IsNullOrEmpty(item.Value))
                .Aggregate(sb, (current, item) => current.AppendLine($" {item.Key}:{item.Value}, ")).ToString();
        }

        #endregion
        #endregion

        #region 验证--------------------------------------------------------------------------------


        /// <summary>
        /// Same member-access precondition as the expression overloads that render fields.
        /// </summary>
        static ValidateRule GetValidateRule<TModel, TProperty>(System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression)
        {
            string name = ((System.Linq.Expressions.MemberExpression)expression.Body).Member.Name;
            ValidateRule validateRule = GetValidateRule<TModel>(name);

            return validateRule;
        }

        static ValidateRule GetValidateRule<TModel>(string propertyName)
        {
            var type = typeof(TModel);
            return GetValidateRule(type, propertyName);
        }

        static ValidateRule GetValidateRule(Type t, string propertyName)
        {
            var property = ReflectionTool.GetPropertyInfoFromCache(t, propertyName);
            return GetValidateRule(property, t);
        }

        /// <summary>
        /// Starts from the attribute-based rule and copies the DTOEditAttribute validation flags
        /// onto it.
        /// </summary>
        static ValidateRule GetValidateRule(Type t, string propertyName, DTOEditAttribute attr)
        {
            var rule = GetValidateRule(t, propertyName);
            rule.IsEmail = attr.ValidateIsEmail;
            rule.IsMobile = attr.ValidateIsMobile;
            rule.DisableSpecialCharacter = attr.ValidateSpecialCharacter;
            rule.IsPeriod = attr.ValidateIsPeriod;
            rule.CharacterType = attr.CharacterType;
            return rule;

        }

        /// <summary>
        /// A null property gives an empty rule. Required follows the presence of RequiredAttribute,
        /// and MaxLength comes from the OraModelAttribute length lookup.
        /// </summary>
        static ValidateRule GetValidateRule(PropertyInfo proInfo, Type t)
        {
            var rule = new ValidateRule();
            if (proInfo != null)
            {
                rule.Required = (ReflectionTool.GetCustomAttributeEx<RequiredAttribute>(proInfo, "RequiredAttribute") != null);
                rule.MaxLength = AttrTool.GetStringLengthFromAttribute(typeof(OraModelAttribute), proInfo, t);
            }
            return rule;
        }

        /// <summary>
        /// 根据当前ValidateRule输出可用html
        /// </summary>
        /// <param name="validateRule"></param>
        /// <returns></returns>
        private static string GetValidateRule(ValidateRule validateRule)
        {
            // Builds attribute text: required, maxlength, and then at most one type check, in this
            // priority order: special characters (Code128), mobile, email, period, a custom
            // CharacterType, and finally a raw pattern with its message. A null rule gives an
            // empty string.
            StringBuilder sb = new StringBuilder();
            if (validateRule != null)
            {
                //生成必填规则
                if (validateRule.Required)
                {
                    sb.Append(" required ");
                }

                // Lengths of 0 or 1 produce no maxlength attribute; 2 or more does.
                if (validateRule.MaxLength > 1)//定义了特殊类型的字符串验证时候可以脱离maxlength去添加验证。
                {
                    sb.Append(" maxlength='" + validateRule.MaxLength + "' ");
                }

                //根据类型添加验证
                //对于Email Mobile DisableSpecialCharacter IsPreriod进行兼容
                if (validateRule.DisableSpecialCharacter)//禁止输入特殊字符，其实也就是验证数字+字母+下横线的组合。添加此方法是为了code128编码扫描。
                {
                    sb.Append(StringUtil.BuidValidateAtt(CharacterType.Code128));
                }
                else if (validateRule.IsMobile)//手机号验证
                {
                    sb.Append(StringUtil.BuidValidateAtt(CharacterType.Mobile));
                }
                else if (validateRule.IsEmail)//Email验证
                {
                    sb.Append(StringUtil.BuidValidateAtt(CharacterType.Email));
                }
                else if (validateRule.IsPeriod)//时间段验证
                {
                    sb.Append(StringUtil.BuidValidateAtt(CharacterType.Period));
                }
                else if (validateRule.CharacterType != CharacterType.None)
                {
                    //使用自定义验证
                    sb.Append(StringUtil.BuidValidateAtt(validateRule.CharacterType));
                }
                else if (!string.IsNullOrEmpty(validateRule.Pattern))
                {
                    //自己指定pattern 留作特别类型使用
                    sb.AppendFormat(" pattern='{0}' validationMessage='{1}' ", validateRule.Pattern, validateRule.ValidationMessage);
                }
            }
            return sb.ToString();
        }

        #endregion

        #region 自动关联DTO


        /// <summary>
        /// The "udfedit" ViewData key lifts the AddOnly lock on edit, while ReadOnly always locks
        /// the field.
        /// </summary>
        internal static string QtPassword(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string defaultValue = model == null ? "" : model.ToString();

            var rule = GetValidateRule(t, property.Name);
            //判断htmlAttributes是否为空
            Dictionary<string, string> htmlAttributes = new Dictionary<string, string>();
            if (attr.ReadOnly || (htmlHelper.ViewData.Model != null && attr.AddOnly && !htmlHelper.ViewData.ContainsKey("udfedit")))
            {
                htmlAttributes.Add("readonly", "readonly");
                htmlAttributes.Add("class", "bigInputbox k-input ");
            }
            else
            {
                htmlAttributes.Add("class", "bigInputbox k-input");
            }

            htmlAttributes.Add("autocomplete", "off"); //提示密码框不能自动提示以往的密码

            return QtStringText(property.Name, defaultValue, rule, true, htmlAttributes, "Password", attr.Alias).Value;
        }

        /// <summary>
        /// Disabled and ReadOnly produce the same readonly attribute. attr.MaxLength &gt; 0 adds
        /// its own maxlength attribute alongside the rule's.
        /// </summary>
        internal static string QtStringText(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string defaultValue = model == null ? "" : model.ToString();

            var rule = GetValidateRule(t, property.Name, attr);

            //判断htmlAttributes是否为空
            Dictionary<string, string> htmlAttributes = new Dictionary<string, string>();
            if (attr.Disabled)
            {
                htmlAttributes.Add("readonly", "readonly");
                htmlAttributes.Add("class", "bigInputbox k-input ");
            }
            else
            {
                if (attr.ReadOnly || (htmlHelper.ViewData.Model != null && attr.AddOnly && !htmlHelper.ViewData.ContainsKey("udfedit")))
                {
                    htmlAttributes.Add("readonly", "readonly");
                    htmlAttributes.Add("class", "bigInputbox k-input ");
                }
                else
                {
                    htmlAttributes.Add("class", "bigInputbox k-input");
                }
            }

            if (attr.MaxLength > 0)
            {
                htmlAttributes.Add("maxlength", attr.MaxLength.ToString());
            }

            return QtStringText(property.Name, defaultValue, rule, true, htmlAttributes, "text", attr.Alias).Value;
        }

        /// <summary>
        /// With no model value, the default is "N". On a new form, attr.DefaultValue replaces it
        /// when set. On edit with AddOnly, onclick returns false, so clicks do not change the box.
        /// </summary>
        internal static string QtCheckBox(IHtmlHelper htmlHelper, PropertyInfo property, bool isDefaultCheck, DTOEditAttribute attr, Type t)
        {
            var model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            var htmlAttributes = new Dictionary<string, string>();
            var defaultValue = model == null ? "N" : model.ToString();

            if (htmlHelper.ViewData.Model == null && !string.IsNullOrEmpty(attr.DefaultValue))
            {
                defaultValue = attr.DefaultValue;
            }

            if (attr.AddOnly && htmlHelper.ViewData.Model != null)
            {
                htmlAttributes.Add("onclick", "return false");
            }

            // String properties check on "Y"; all others on "1". An int value of 1 renders "1" and
            // is checked.
            string defaultCheckValue = property.PropertyType == typeof(string) ? "Y" : "1";

            ValidateRule rule = GetValidateRule(t, property.Name);
            return QtCheckBox(htmlHelper, property.Name, defaultValue, rule, true, htmlAttributes, defaultCheckValue, attr.Alias).Value;
        }

        /// <summary>
        /// On a new form only, the initial selection comes from DefaultValueAttribute, or failing
        /// that from attr.DropDownListDefaultValue. On edit, the model value is used instead.
        /// </summary>
        internal static string QtDropDownList(IHtmlHelper htmlHelper, PropertyInfo property, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, property.Name);
            string value = model == null ? "" : model.ToString();
            string selectedValue = string.Empty;

            if (htmlHelper.ViewData.Model == null)
            {
                if (ReflectionTool.GetCustomAttributeEx<DefaultValueAttribute>(property, "DefaultValueAttribute") != null)
                {
                    selectedValue = ReflectionTool.GetCustomAttributeEx<DefaultValueAttribute>(property, "DefaultValueAttribute").Value?.ToString() ?? "";
                }
                else if (!string.IsNullOrEmpty(attr.DropDownListDefaultValue))
                {
                    selectedValue = attr.DropDownListDefaultValue;
                }
            }
            StringBuilder sb = CreateSelectHtmlTag(property, attr, value, selectedValue);

            return sb.ToString();
        }

        /// <summary>
        /// Values missing from the option list are added with the value as their own text, so the
        /// widget can still show them. For example, value "X9" becomes the option X9/X9.
        /// </summary>
        private static StringBuilder CreateSelectHtmlTag(PropertyInfo property, DTOEditAttribute attr, string value, string selectedValue = null)
        {
            ConvertValueAttribute selectValues = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(property, "ConvertValueAttribute");
            var dictionary = new Dictionary<string, string>();
            if (selectValues != null)
            {
                dictionary = selectValues.GetKeyNameDictionary();
            }

            //当下拉框不包含传入值 的情况下 添加选项
            if (!string.IsNullOrEmpty(selectedValue) && !dictionary.ContainsKey(selectedValue))
            {
                dictionary.Add(selectedValue, selectedValue);
            }
            if (!string.IsNullOrEmpty(value) && !dictionary.ContainsKey(value))
            {
                dictionary.Add(value, value);
            }

            //创建数据的html
            StringBuilder sb = DropDownList(property, attr, value, dictionary, true, "bigSelectbox", selectedValue);

            return sb;
        }

        /// <summary>
        /// The hidden field posts the model value as a string.
        /// </summary>
        public static string QtHidden(IHtmlHelper htmlHelper, PropertyInfo pi, DTOEditAttribute attr)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, pi.Name);
            string defaultValue = model == null ? "" : model.ToString();

            // A DateTime property named ts in any letter case is written with six fractional
            // digits, so the round-tripped value keeps sub-second precision that the default
            // ToString drops.
            if (pi.PropertyType.ToString() == "System.DateTime" && pi.Name.ToLower() == "ts")
            {
                if (model != null)
                {
                    defaultValue = ((DateTime)model).ToString("yyyy-MM-dd HH:mm:ss.ffffff");
                }
            }

            return QtHidden(htmlHelper, pi.Name, defaultValue).Value;
        }

        /// <summary>
        /// The format comes from attr.DateTimeFormat when set, else from the system or user
        /// settings. A locked field gets "readOnly" in the casing the private builder checks, so no
        /// picker is attached.
        /// </summary>
        public static string QtDatePickerText(IHtmlHelper htmlHelper, PropertyInfo pi, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, pi.Name);
            string defaultValue = model == null ? "" : model.ToString();
            var rule = GetValidateRule(t, pi.Name, attr);
            // Any value text containing "0001", such as the text of DateTime.MinValue, is cleared
            // so that an unset date shows as empty.
            if (defaultValue.Contains("0001"))
            {
                defaultValue = "";
            }
            string name = pi.Name;
            var htmlAttributes = new Dictionary<string, string>();
            if (attr.Disabled)
            {
                htmlAttributes.Add("readOnly", "readOnly");
            }
            else
            {
                if (attr.ReadOnly || htmlHelper.ViewData.Model != null && attr.AddOnly && !htmlHelper.ViewData.ContainsKey("udfedit"))
                {
                    htmlAttributes.Add("readOnly", "readOnly");
                }
            }
            htmlAttributes.Add("class", "bigInputbox k-input");

            string sysID = ConfigurationManager.AppSettings["SysID"];
            var sys_formatModel = UdfSysFormatSet.GetUdfSysFormatCache(sysID, name);
            string formatString = string.Empty;
            if (sys_formatModel != null)
                formatString = sys_formatModel.COL_FORMAT;
            else
                formatString = QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            string format = string.IsNullOrEmpty(attr.DateTimeFormat) ? formatString : attr.DateTimeFormat;

            return QtDatePickerText(name, defaultValue, format, true, rule, htmlAttributes, attr.Alias).Value;
        }

        /// <summary>
        /// Maps DTOEditAttribute settings into the private numeric builder; on edit, AddOnly locks
        /// the field unless "udfedit" is present.
        /// </summary>
        internal static string QtNumericText(IHtmlHelper htmlHelper, PropertyInfo pi, DTOEditAttribute attr, Type t, string defaultStyle = "bigNumericInput")
        {

            if (pi.PropertyType == typeof(int) || pi.PropertyType == typeof(int?))
            {
                // This changes the shared attribute instance, so IsDigits stays true for later
                // uses of the same attr.
                attr.IsDigits = true;
            }

            object model = Base.GetModelDataByPropertyName(htmlHelper, pi.Name);
            string defaultValue = model == null ? "" : model.ToString();
            var rule = GetValidateRule(t, pi.Name);

            var htmlAttributes = new Dictionary<string, string>();
            htmlAttributes.Add("class", defaultStyle);
            if (attr.ReadOnly || (htmlHelper.ViewData.Model != null && attr.AddOnly && !htmlHelper.ViewData.ContainsKey("udfedit")))
            {
                htmlAttributes.Add("readonly", "readonly");
            }
            // An empty model value falls back to attr.DefaultValue, which may also be empty.
            if (string.IsNullOrEmpty(defaultValue))
            {
                defaultValue = attr.DefaultValue;
            }
            string result = QtNumericText(pi.Name, defaultValue, attr.IsDigits, true, attr.IsNegativeNumber, attr.MinValue, attr.MaxValue, attr.Decimals, rule, htmlAttributes, attr.Alias, attr.MaxLength);
            return result;
        }

        /// <summary>
        /// Renders a text input through QtStringText and then turns it into a Kendo numeric box.
        /// The jQuery selector uses the raw name.
        /// </summary>
        private static string QtNumericText(string name,
            string value,
            bool isDegits,
            bool isCreateLaber,
            bool IsNegativeNumber,
            string minValue,
            string maxValue,
            string decimals,
            ValidateRule rule,
            Dictionary<string, string> htmlAttribute,
            string laberName = null,
            int maxLength = 0)
        {
            // The length cap is 8 for whole numbers and 10 otherwise, replacing any MaxLength
            // already on the rule. A positive maxLength then overrides it.
            if (rule == null)
            {
                rule = new ValidateRule()
                {
                    MaxLength = isDegits ? 8 : 10
                };
            }
            else
            {
                rule.MaxLength = isDegits ? 8 : 10;
            }
            if (maxLength > 0)
            {
                rule.MaxLength = maxLength;
            }
            string autoHtml = QtStringText(name, value, rule, isCreateLaber, htmlAttribute, "text", laberName).Value;
            string decimalPlaces = isDegits ? "0" : "2";

            string maxStr = "";
            // By default the minimum is 0. Negative numbers remove the minimum, and otherwise a
            // given minValue replaces it.
            string min = ",min:0";
            if (IsNegativeNumber)
            {
                min = "";
            }
            else if (!string.IsNullOrEmpty(minValue))
            {
                min = ",min:" + minValue;
            }
            //数据限制length (避免修改浏览器允许足够长的输入框)
            FormatSetting(name, ref decimalPlaces, ref maxStr);

            // A positive maxLength drops the maximum derived from the decimal places.
            maxStr = maxLength > 0 ? "" : maxStr;

            if (!string.IsNullOrEmpty(decimals))
            {
                decimalPlaces = decimals;
            }

            // maxStr follows the decimal places FormatSetting produced, before an explicit
            // decimals value is applied, while an explicit maxValue replaces it.
            var max = string.IsNullOrEmpty(maxValue) ? maxStr : ",max:" + maxValue;

            // For example, with no login, isDegits false and no explicit settings, the script
            // options are {format: 'n2',decimals:2,min:0,max:99999999.99}.
            autoHtml += "<script>$('#" + name + "').kendoNumericTextBox({format: 'n" + decimalPlaces + "',decimals:" + decimalPlaces + min + max + "});</script>";

            return autoHtml;
        }
        /// <summary>
        /// 数据长度限制
        /// </summary>
        /// <param name="name"></param>
        /// <param name="decimals"></param>
        /// <param name="maxStr"></param>
        private static void FormatSetting(string name, ref string decimals, ref string maxStr)
        {
            // Settings are looked up only for a logged-in user. A per-system COL_FORMAT for this
            // field wins; otherwise the field name is matched against the property name lists in
            // order, and the first match sets the decimals. When nothing matches, decimals keeps
            // the value passed in.
            if (UserContext.IsLogin())
            {
                DTO_LOGIN_USER_INFO userInfo = UserContext.GetLoginUser();

                if (userInfo != null)
                {
                    var sysID = ConfigurationManager.AppSettings["SysID"];
                    var sys_formatModel = UdfSysFormatSet.GetUdfSysFormatCache(sysID, name);
                    if (sys_formatModel != null)
                    {
                        decimals = sys_formatModel.COL_FORMAT.ToString();
                    }
                    else
                    {
                        QtFormatSetting loginUserFormatSetting = QtFormatSetting.GetQtFormatSettingByCache();
                        if (Base.QuantityPropertyNameList.ContainsKey(name))
                            decimals = loginUserFormatSetting.Quantity;
                        else if (Base.WeightVolumePropertyNameList.ContainsKey(name))
                            decimals = loginUserFormatSetting.WeightVolume;
                        else if (Base.UnitPricePropertyNameList.ContainsKey(name))
                            decimals = loginUserFormatSetting.UnitPrice;
                        else if (Base.MoneyPropertyNameList.ContainsKey(name))
                            decimals = loginUserFormatSetting.Money;
                        else if (Base.AgingPropertyNameList.ContainsKey(name))
                            decimals = loginUserFormatSetting.Aging;
                        else if (Base.TemperaturePropertyNameList.ContainsKey(name))
                            decimals = loginUserFormatSetting.Temperature;
                    }
                }
            }

            // Decimals "0" to "6" give an 8-digit integer maximum with that many decimal nines.
            // Any other value leaves maxStr unchanged.
            switch (decimals)
            {
                case "0":
                    maxStr = ",max:99999999";
                    break;

                case "1":
                    maxStr = ",max:99999999.9";
                    break;

                case "2":
                    maxStr = ",max:99999999.99";
                    break;

                case "3":
                    maxStr = ",max:99999999.999";
                    break;

                case "4":
                    maxStr = ",max:99999999.9999";
                    break;

                case "5":
                    maxStr = ",max:99999999.99999";
                    break;

                case "6":
                    maxStr = ",max:99999999.999999";
                    break;
            }
        }
        /// <summary>
        /// Builds the label here, passes the validation text through the attribute dictionary, and
        /// adds a message span after the autocomplete markup.
        /// </summary>
        internal static string QtAutoComplate(IHtmlHelper htmlHelper, PropertyInfo pi, DTOEditAttribute attr, Type t)
        {
            object model = Base.GetModelDataByPropertyName(htmlHelper, pi.Name);
            string defaultValue = model == null ? "" : model.ToString();

            string propertyName = pi.Name;

            var rule = GetValidateRule(t, propertyName);

            Dictionary<string, string> htmlAttributes = new Dictionary<string, string>();
            // The "g" value opens with a quote and ends with " g='", with the rule's attribute
            // text in between, so the required and maxlength text is carried into the rendered
            // attributes through Base.GetHtmlAttributes.
            htmlAttributes.Add("g", "'  " + GetValidateRule(rule) + " g='");
            if (attr.ReadOnly || (htmlHelper.ViewData.Model != null && attr.AddOnly && !htmlHelper.ViewData.ContainsKey("udfedit")))
            {
                htmlAttributes.Add("readonly", "readonly");
            }

            string autoHtml =
                    htmlHelper.QtAutoComplate(new AutoComplateParams()
                    {
                        IsMatch = attr.AutoComplateIsMatch,
                        AdvancedSearchAction = attr.AutoComplateAdvancedSearchAction,
                        AutoComplateContrller = attr.AutoComplateContrller,
                        AdvancedSearchType = attr.AutoComplateAdvancedSearchType,
                        DefaultText = defaultValue,
                        Id = propertyName,
                        IsAdvancedSearch = attr.AutoComplateIsAdvancedSearch,
                        IsRequired = rule.Required,
                        SourceUrl = attr.AutoComplateSourceUrl,
                        SndID = attr.AutoComplateSndID,
                        AutoComplateCallBack = attr.AutoComplateCallBack
                    }
                    , htmlAttributes).Value;
            string laberName = attr.Alias;

            laberName = CacheResources.GetResourceName(laberName, true, true);
            if (string.IsNullOrEmpty(laberName))
            {
                laberName = CacheResources.GetResourceName(propertyName, true, true);
            }

            // The label class follows the rule's Required flag, and the label has no for
            // attribute.
            return $"<span id='lbl_{propertyName}' class='" + (rule.Required ? "requird-laber" : "normal-label") + "'>" + (laberName) + ":</span>" + autoHtml + "<span class=\"k-invalid-msg\"  data-for=\"" + propertyName + "\" ></span>";
        }



        #endregion
    }
}
