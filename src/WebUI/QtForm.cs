/*
 * Renders a complete HTML edit form, plus an optional tab strip, for a DTO type. The controls come
 * from the type's DTOEditAttribute-marked properties and its UDF record lines, and per-user field
 * configuration can reshape them. QtEditForm calls BuildForm, which gets the group order from
 * GetListGroup and then calls BuildGroupContent. BuildGroupContent renders every control once into
 * a name-to-HTML dictionary in GetAllControlItem, then builds each group's list by looking names
 * up in it. Hidden inputs are appended after the groups, and a last pass rewrites the assembled
 * markup to add required and readonly attributes. Field configuration is read only for a logged-in
 * user, and never when the form id is "udfform" with an empty guid.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;


namespace Allevik.FrameWorkCore.WebUI
{
    public static class QtForm
    {
        #region Form
        /// <summary>
        /// Outer wrapper for the grouped layout; BuildForm fills $quickNav$ and $formDom$, and the
        /// editPage id is the element that QuickNavItem buttons pass to Allevik.MyScrollTo.
        /// </summary>
        const string FormDiv = @"<div id=""editPage"" style='padding-top: 10px;'>
                                    $quickNav$
                                    $formDom$
                                    </div>";
        /// <summary>
        /// Form shell; BuildForm fills $formAction$, $formID$ and $formContent$, and string.Replace
        /// swaps every occurrence of each placeholder.
        /// </summary>
        const string FormDom = @"<form action=""$formAction$"" id=""$formID$"" method=""post"" novalidate=""novalidate"">
                                    $formContent$
                                    <div style=""clear:both;""></div>
                                    </form>";
        /// <summary>
        /// Button bar filled by BuildQuickNav with one QuickNavItem per group; each button passes
        /// its group text to Allevik.MyScrollTo together with the editPage id.
        /// </summary>
        const string QuickNav = @"<div id=""topButton"" style=""position: absolute; top: 0px; left: 10px;z-index:1;"">   $quickNavItem$    </div>";
        const string QuickNavItem = @"<input type=""button"" name=""toNormalData"" id=""toNormalData"" onclick=""Allevik.MyScrollTo('editPage', '$groupName$')"" 
                                               value=""$groupName$"" title=""$groupName$"" />";
        /// <summary>
        /// Clickable banner above a group's list; $index$ must equal the index used in GroupContent
        /// so Allevik.HiddenGroup is handed the matching qt-ulBanner list, and srcGroupName keeps
        /// the raw group name while $groupName$ receives the R() form.
        /// </summary>
        const string GroupContentHeader = "<div class=\"qt-groupBanner\" id=\"qt-groupBanner$index$\" onclick=\"Allevik.HiddenGroup(this,'qt-ulBanner$index$')\" srcGroupName=\"$srcGroupName$\">$groupName$<div class=\"k-icon k-i-arrow-s\"></div></div>";//div
        const string GroupContent = @"<ul class=""qt-groupInfo"" id=""qt-ulBanner$index$"">
                                                $groupContentItem$
                                            </ul>";
        /// <summary>
        /// Wrapper for one control built in GetAllControlItem; $style$ and $className$ come from
        /// GetControlLiStyle and GetControlLiClass, and the closing li is where
        /// BuildUdfRequiredAndReadOnlyItem inserts the validation message span.
        /// </summary>
        const string GroupContentItem = @"<li propName=""$propName$"" class=""$className$"" cnName=""$cnName$"" style=""$style$"">$inputHtml$</li>";//li

        /// <summary>
        /// 建立编辑表单，会生成模块切换按钮
        /// 正式平台会根据菜单配置的解释显示和隐藏，替换
        /// 正式平台的全局样式右侧没有悬浮按钮保存
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public static HtmlString QtEditForm(this IHtmlHelper htmlHelper, QtFormParameter para)
        {
            // The UdfInnerFormAttribute on the DTO type picks the layout: with it BuildForm emits
            // a bare form holding one ungrouped list, without it the grouped layout inside the
            // editPage div.
            UdfInnerFormAttribute innerForm = para.T.GetCustomAttribute<UdfInnerFormAttribute>();

            string str = BuildForm(htmlHelper, para, innerForm != null);

            return new HtmlString(str);
        }

        /// <summary>
        /// Tab strip templates; $TabsId$ is shared by the ul and by TabsJs, so the script binds to
        /// the anchors of this strip only.
        /// </summary>
        const string TabsHtml = "<ul id = '$TabsId$' class='nav nav-tabs my-nav-tabs'>$TabsContent$</ul>";
        const string TabsOneHtml = "<li $IsActive$><a href = '#$TabId$' data-toggle='tab' $OnClick$>$TabText$</a></li>";
        /// <summary>
        /// On document ready the script passes the strip id to Allevik.FixPosition, calls
        /// Allevik.ScrollToIframeTop on each tab click, fires a window resize 200 ms after the
        /// click, and sets a 45px top margin on .my-tab-content.
        /// </summary>
        const string TabsJs = @"<script>
        $(function(){
            Allevik.FixPosition('$TabsId$');
            $('#$TabsId$ a').on('click',Allevik.ScrollToIframeTop);
            $('#$TabsId$ a').on('click',function(){setTimeout(function(){$(window).trigger('resize')},200)});
            $('.my-tab-content').css('margin-top','45px');
        });</script>";

        /// <summary>
        /// 表单Tab页签
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public static HtmlString QtEditFormTabs(this IHtmlHelper htmlHelper, QtFormTabsParameter para)
        {
            var viewTabHtml = new StringBuilder();

            // Sub-module configuration rows for the DTO type; a row with IsShow 0 hides every tab
            // whose ContentId appears in its ModuleIds.
            var subModuleHide = UdfDisplayForEditSet.GetUdfSubModuleInCache(para.T, "");

            for (int i = 0; i < para.TabsParameters.Count; i++)
            {
                QtFormTabOneParameter tabOne = para.TabsParameters[i];
                // A tab is skipped when any IsShow 0 row lists its ContentId; GetHideUdfSubModule
                // reads the same rows to hide the matching content elements by id.
                if (subModuleHide.Any(a => a.ModuleIds.Contains(tabOne.ContentId) && a.IsShow == 0))
                    continue;

                // The active class is tied to position 0 of TabsParameters rather than to the
                // first tab written, so when that first tab is skipped no tab gets it; an empty
                // OnClick produces no onclick attribute at all.
                viewTabHtml.Append(TabsOneHtml.Replace("$TabText$", tabOne.Text)
                    .Replace("$OnClick$", string.IsNullOrEmpty(tabOne.OnClick) ? "" : "onclick='" + tabOne.OnClick + "'")
                    .Replace("$TabId$", tabOne.ContentId)
                    .Replace("$IsActive$", i == 0 ? "class='active'" : ""));
            }//for

            var dic = new System.Collections.Generic.Dictionary<string, string>()
            {
                {"$TabsId$", para.TabsId },
                {"$TabsContent$", viewTabHtml.ToString() }
            };

            // Both templates go through Base.ReplaceKeysFileds with the same dictionary, and the
            // script is appended after the ul.
            string str = Base.ReplaceKeysFileds(TabsHtml, dic);
            str += Base.ReplaceKeysFileds(TabsJs, dic);

            return new HtmlString(str);
        }

        /// <summary>
        /// Returns the form's inner content in a fixed order: group banners and lists, hidden DTO
        /// inputs, hidden configured inputs, then the required/readonly rewrite. The rewrite has to
        /// run last because it finds each control by its exact original HTML inside the assembled
        /// string.
        /// </summary>
        private static string BuildGroupContent(IHtmlHelper htmlHelper, IEnumerable<string> listGroup, Type t, string fromId, string fromGuid, bool innerForm = false)
        {
            // DTO type names for which BuildGroupContentItem and BuildUdfRequiredAndReadOnlyItem
            // ignore field configuration and use the attribute layout; GetListGroup and
            // BuildUdfHiddenItem do not check this list.
            var dontLoadUdfPage = new List<string>() { "ShipmentBasicInfoDTO", "OrInvoiceAdjustDTO" };

            var groupHtml = new StringBuilder();
            //通过私有方法获取所有控件的列表 以后查找时不需要再遍历
            var allControl = GetAllControlItem(htmlHelper, t, fromId);

            // Banner and list ids start at 1. The counter advances for every non-empty group name
            // even when that group renders nothing, so groups A, B, C with an empty B produce ids
            // 1 and 3.
            int index = 1;//页面上第一个是快捷按钮 所以需要从1开始计数

            //将每个分组渲染后添加入组
            if (innerForm)
            {
                // Inner form: one list with index 1, no banner, and group name "", so
                // BuildGroupContentItem collects fields whose group is exactly "" (or blank in
                // configuration) plus UDF lines; listGroup is null here and is not read.
                groupHtml.Append(GroupContent.Replace("$index$", "1").Replace(
                    "$groupContentItem$", BuildGroupContentItem(allControl, "", t, dontLoadUdfPage, fromId, fromGuid, innerForm)));
            }
            else
            {
                // Null or empty group names are dropped here, including a blank key that
                // GetListGroup can produce from configuration rows.
                foreach (string item in listGroup.Where(a => !string.IsNullOrEmpty(a)))
                {
                    var tempGroupRender = BuildGroupContentItem(allControl, item, t, dontLoadUdfPage, fromId, fromGuid, innerForm);
                    // A group whose lookups all returned empty strings gets neither a banner nor a
                    // list.
                    if (!string.IsNullOrEmpty(tempGroupRender))
                    {
                        groupHtml.Append(GroupContentHeader.Replace("$groupName$", item.R()).Replace("$srcGroupName$", item).Replace("$index$", index.ToString()));
                        groupHtml.Append(GroupContent.Replace("$index$", index.ToString()).Replace(
                            "$groupContentItem$", tempGroupRender));
                    }
                    index++;
                }//foreach
            }

            //Udf的隐藏字段
            groupHtml.Append(BuildGroupHiddenItem(htmlHelper, t));
            // Configured hidden fields go into a display:none list after the visible groups, so
            // their inputs remain inside the form and are submitted with it.
            groupHtml.Append(BuildUdfHiddenItem(allControl, t, fromId, fromGuid));
            //不显示ItemForm
            var sbresult = BuildUdfRequiredAndReadOnlyItem(allControl, t, groupHtml.ToString(), dontLoadUdfPage, fromId, fromGuid).ToString();

            return sbresult;
        }

        /// <summary>
        /// 处理隐藏的UDF的字段，但是还需要合并的UDF字段
        /// </summary>
        /// <param name="dicAllControl"></param>
        /// <param name="t"></param>
        /// <param name="fromId"></param>
        /// <param name="fromGuid"></param>
        /// <returns></returns>
        private static string BuildUdfHiddenItem(Dictionary<string, string> dicAllControl, Type t, string fromId, string fromGuid)
        {
            // Collects the controls of configuration rows marked IsHidden 1 for this DTO's short
            // type name. Nothing is collected unless the type carries OraModelAttribute and
            // configuration rows exist, and a name with no rendered control adds an empty string.
            var Udfs = new StringBuilder();
            //Udf 快速开发平台特有
            //绑定其他系统的WmsFields 配置
            var orModelAttr = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(t);

            #region HiddenUdfField
            // Same gate as the other configuration readers: logged in, and not the "udfform" id
            // (compared case-insensitively) with an empty guid; when the gate fails the method
            // still returns an empty hidden ul.
            if (UserContext.IsLogin() && !(fromId.ToLower() == "udfform" && string.IsNullOrEmpty(fromGuid)))
            {
                //获取WmsFields配置
                var typeName = Base.GetOraModelAssemblyByShort(t);
                var wmsFields = UdfDisplayForEditSet.GetUdfEditInCache(typeName, fromGuid);

                if (orModelAttr != null && wmsFields != null && wmsFields.Any(a => a.TypeName == typeName && a.IsHidden == 1))
                {
                    var dicWmsHiddenFields = wmsFields.Where(a => a.TypeName == typeName && a.IsHidden == 1).ToList();
                    foreach (var proinfo in dicWmsHiddenFields)
                    {
                        Udfs.Append(GetDicValue(dicAllControl, proinfo.PropName));
                    }
                }

            }
            #endregion

            string strResult = "<ul class='qt-groupInfo' style='display:none'>" + Udfs + "</ul>";

            return strResult;
        }

        /// <summary>
        /// 找到UDFWmsFields标记的字段，和模块属性配置的BILLCOLUMN_REAL_NAME来对控件进行增加required label标签、','
        /// </summary>
        /// <param name="dicAllControl">控件列表</param>
        /// <param name="t">DTO类型</param>
        /// <param name="sbGroupHtml"></param>
        /// <param name="dontLoadUdfPage"></param>
        /// <param name="fromId"></param>
        /// <param name="guid"></param>
        /// <returns></returns>
        private static string BuildUdfRequiredAndReadOnlyItem(Dictionary<string, string> dicAllControl, Type t, string sbGroupHtml, List<string> dontLoadUdfPage, string fromId, string guid)
        {
            //判断类型是否为生成器生成的DTO
            var orModelAttr = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(t);

            //判断是新增还是修改
            if (UserContext.IsLogin() && dontLoadUdfPage.Contains(t.Name) == false && !(fromId.ToLower() == "udfform" && string.IsNullOrEmpty(guid)))
            {
                //获取WmsFields配置（后台获取的，已经转化为简名）
                var typeName = Base.GetOraModelAssemblyByShort(t);
                // Rewrites the assembled group HTML rather than the dictionary, so each change
                // lands wherever the control was placed; it runs only for a logged-in user, a type
                // outside dontLoadUdfPage, a type with OraModelAttribute, and non-empty
                // configuration.
                var wmsFields = UdfDisplayForEditSet.GetUdfEditInCache(typeName, guid);
                if (orModelAttr != null && wmsFields != null && wmsFields.Any(a => a.TypeName == typeName && (a.IsRequired == 2 || a.IsReadonly == 1)))
                {
                    // IsRequired 2 and IsReadonly 1 are the flag values acted on; a field can
                    // carry both, in which case readonly is applied first and required second, on
                    // the same working copy.
                    var requiredOrReadonlyFields = wmsFields.Where(a => a.IsRequired == 2 || a.IsReadonly == 1).ToList();
                    foreach (var fields in requiredOrReadonlyFields)
                    {
                        // The control's original HTML from GetAllControlItem serves as both the
                        // search key and the starting point of the rewrite; a field with no
                        // rendered control is skipped.
                        var currentControlInput = GetDicValue(dicAllControl, fields.PropName);

                        if (!string.IsNullOrEmpty(currentControlInput))
                        {
                            //必填项处理
                            var tempControl = currentControlInput;
                            if (fields.IsReadonly == 1)
                            {
                                var readonlyAttr = " readonly='readonly' ";
                                // Readonly is inserted directly after the name attribute, in both
                                // quote styles, so it lands on the input named after the property.
                                // Example: name='Qty' becomes name='Qty' readonly='readonly' .
                                tempControl = tempControl.Replace("name='" + fields.PropName + "'", "name='" + fields.PropName + "'" + readonlyAttr);
                                tempControl = tempControl.Replace("name=\"" + fields.PropName + "\"", "name=\"" + fields.PropName + "\"" + readonlyAttr);
                                // Strips any onclick beginning with WdatePicker,
                                // case-insensitively and non-greedily up to the next single quote,
                                // so the readonly date input loses that click handler.
                                var patternDate = new Regex(@" onclick='WdatePicker[\S\s]*?'", RegexOptions.IgnoreCase);
                                tempControl = patternDate.Replace(tempControl, "");

                                // Inputs whose attribute value ends in .RecordValue followed by a
                                // quote and a space get the same attribute, which reaches controls
                                // that are not named after the bare property.
                                tempControl = tempControl.Replace(".RecordValue' ", ".RecordValue' " + readonlyAttr);
                                tempControl = tempControl.Replace(".RecordValue\" ", ".RecordValue\" " + readonlyAttr);
                            }
                            if (fields.IsRequired == 2)
                            {
                                var requiredAttr = "  required='required' ManualRequired='true' ";
                                var requiredLaber = " class='requird-laber' ";

                                // A control that already has the requird-laber class is left
                                // unchanged, so the attributes and message span are never added
                                // twice.
                                if (currentControlInput.Contains("class='requird-laber'") == false)
                                {
                                    tempControl = tempControl.Replace("name='" + fields.PropName + "'", "name='" + fields.PropName + "'" + requiredAttr);
                                    tempControl = tempControl.Replace("name=\"" + fields.PropName + "\"", "name=\"" + fields.PropName + "\"" + requiredAttr);
                                    tempControl = tempControl.Replace(".RecordValue' ", ".RecordValue' " + requiredAttr);
                                    tempControl = tempControl.Replace(".RecordValue\" ", ".RecordValue\" " + requiredAttr);
                                    // The label's normal-label class is swapped for requird-laber,
                                    // and a k-invalid-msg span bound through data-for to the
                                    // property name is inserted before the closing li.
                                    tempControl = tempControl.Replace("' class='normal-label'", "' " + requiredLaber);
                                    tempControl = tempControl.Replace("</li>", "<span class=\"k-invalid-msg\"  data-for=\"" + fields.PropName + "\" ></span></li>");
                                }
                            }

                            // Every occurrence of the original control HTML is replaced, so a
                            // control emitted in several groups is rewritten in each; if an
                            // earlier row already rewrote it, the search finds nothing and the
                            // HTML stays as it is.
                            sbGroupHtml = sbGroupHtml.Replace(currentControlInput, tempControl);
                        }
                    }//foreach
                }//if wmscolumn is not null
            }//if UserContext.IsLogin

            return sbGroupHtml;
        }

        private static string GetDicValue(Dictionary<string, string> dicAllControl, string key)
        {
            // A missing name yields an empty string, so callers can append lookups for unrendered
            // or skipped fields without any checks.
            return dicAllControl.ContainsKey(key) ? dicAllControl[key] : "";
        }


        /// <summary>
        /// 处理Hidden的组合
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private static string BuildGroupHiddenItem(IHtmlHelper htmlHelper, Type t)
        {
            // Renders each DTO property whose control type is Hidden, ordered by SortID, through
            // QtTextInput.QtHidden, and appends the results bare, outside any group list.
            StringBuilder groupHtml = new StringBuilder();

            var properties = ReflectionTool.GetPropertyInfosFromCache(t).ToList();

            var dtoProperties = properties.Where(a => a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute") != null && a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").CType == DTOEditAttribute.ControlType.Hidden)
                .OrderBy(a => a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").SortID).ToList();

            foreach (var field in dtoProperties)
            {
                DTOEditAttribute attrti = field.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute");

                groupHtml.Append(QtTextInput.QtHidden(htmlHelper, field, attrti));
            }
            return groupHtml.ToString();
        }
        /// <summary>
        /// 反射类型
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="t"></param>
        /// <returns></returns>
        private static Dictionary<string, string> GetAllControlItem(IHtmlHelper htmlHelper, Type t, string formId)
        {
            // Builds the lookup of ready-made li items keyed by field name, UDF record lines first
            // and DTOEditAttribute properties second. Names must be unique across both sources,
            // because Dictionary.Add throws ArgumentException on a repeated key.
            Dictionary<string, string> dicAllControl = new Dictionary<string, string>();

            List<UdfRecordSetLine> recordSetLineAll = Base.GetUdfRecordSetLine(t);
            #region 1. 处理Udf display_for_inquiry字段(recordSetLineAll)
            for (int i = 0; i < recordSetLineAll.Count; i++)
            {
                // DataType is switched on its integer value: 0 text, 1 numeric, 2 date, 3
                // checkbox, 4 drop-down; any other value gets no entry, so later lookups for that
                // line return an empty string.
                int type = (int)recordSetLineAll[i].DataType;
                // UDF lines get an empty style and class, their DisplayName fills cnName, and the
                // loop index i is passed to each control builder.
                string srcHtml = GroupContentItem.Replace("$propName$", recordSetLineAll[i].Name).Replace("$cnName$", recordSetLineAll[i].DisplayName).
                    Replace("$style$", "").Replace("$className$", "");
                switch (type)
                {
                    //文本
                    case 0:
                        dicAllControl.Add(recordSetLineAll[i].Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtStringText(htmlHelper, recordSetLineAll[i], i)));
                        break;
                    //数值
                    case 1:
                        dicAllControl.Add(recordSetLineAll[i].Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtNumericText(htmlHelper, recordSetLineAll[i], i, formId)));
                        break;
                    //日期
                    case 2:
                        dicAllControl.Add(recordSetLineAll[i].Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtDatePickerText(htmlHelper, recordSetLineAll[i], i)));
                        break;
                    //复选
                    case 3:
                        dicAllControl.Add(recordSetLineAll[i].Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtCheckBox(htmlHelper, recordSetLineAll[i], i)));
                        break;
                    //枚举
                    case 4:
                        dicAllControl.Add(recordSetLineAll[i].Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtDropDownList(htmlHelper, recordSetLineAll[i], i, formId)));
                        break;
                    default:
                        break;
                }
            }
            #endregion
            #region 2. 获取DTO类的所有标有DTOEditAttribute特性的属性，并按照SortID排序
            var properties = ReflectionTool.GetPropertyInfosFromCache(t).ToList();
            var listLoadList = properties.Where(a => a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute") != null).OrderBy(a => a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").SortID).ToList();
            var listLoadListDTOEdit = listLoadList.Select(a => a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute")).ToList();
            // Names referenced by any property's RelatedProperty, uppercased so the match below
            // ignores case; the properties they name get no control of their own.
            var needRemoveDto = listLoadListDTOEdit.Where(a => !string.IsNullOrEmpty(a.RelatedProperty)).ToList().ConvertAll(a => a.RelatedProperty.ToUpper());
            #endregion
            #region 3. 反射主DTO的字段，并加入dicAllControl(listLoadList)
            foreach (var field in listLoadList)
            {
                #region 1.控件初始化
                // Example: if one attribute sets RelatedProperty to "uom", a property named Uom is
                // skipped here, and its later lookup returns an empty string.
                if (needRemoveDto.Contains(field.Name.ToUpper()))//如果字段存在与对应的相关属性里则不处理
                    continue;

                DTOEditAttribute attrti = field.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute");

                var tempControlStyle = GetControlLiStyle(attrti);
                var tempControlClass = GetControlLiClass(attrti);
                #endregion

                // The label text for cnName comes from CacheResources.GetResourceName on the
                // property name, while propName keeps the property name itself.
                var srcHtml = GroupContentItem.Replace("$propName$", field.Name).Replace("$cnName$", CacheResources.GetResourceName(field.Name, true, true)).
                    Replace("$style$", tempControlStyle).Replace("$className$", tempControlClass);
                switch (attrti.CType)
                {
                    case DTOEditAttribute.ControlType.Password:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtPassword(htmlHelper, field, attrti, t)));
                        break;
                    // A TextBox is chosen by property type: decimal and int, nullable or not,
                    // become numeric inputs with the bigNumericInput argument; DateTime and
                    // DateTime? become date pickers; all other types, including long and double,
                    // become plain text inputs.
                    case DTOEditAttribute.ControlType.TextBox:
                        //NumericBox
                        if (field.PropertyType == typeof(decimal?) || field.PropertyType == typeof(decimal) ||
                            field.PropertyType == typeof(int) || field.PropertyType == typeof(int?))
                        {
                            dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtNumericText(htmlHelper, field, attrti, t, "bigNumericInput")));
                        }
                        //DateTime				
                        else if (field.PropertyType == typeof(DateTime?) || field.PropertyType == typeof(DateTime))
                        {
                            dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtDatePickerText(htmlHelper, field, attrti, t)));
                        }
                        else//String
                        {
                            dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtStringText(htmlHelper, field, attrti, t)));
                        }
                        break;
                    case DTOEditAttribute.ControlType.LongTextBox:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtStringLongText(htmlHelper, field, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.Textarea:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtTextarea(htmlHelper, field, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.CheckBox:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtCheckBox(htmlHelper, field, true, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.DropDownList:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtDropDownList(htmlHelper, field, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.DateTime:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtDatePickerText(htmlHelper, field, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.AutoComplate:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtAutoComplate(htmlHelper, field, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.StatusBar:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtBar.QtStatusBar(htmlHelper, field, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.StrongStatusBar:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtBar.QtWmsStatusBar(htmlHelper, field, attrti, t)));
                        break;
                    //纯文本
                    case DTOEditAttribute.ControlType.Label:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtLabel(htmlHelper, field, attrti, t)));
                        break;
                    //纯文本XL
                    case DTOEditAttribute.ControlType.LongLabel:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtLongLabel(htmlHelper, field, attrti, t)));
                        break;
                    case DTOEditAttribute.ControlType.NumericWithUom:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtNumericWithUom(htmlHelper, field, attrti, t)));
                        break;

                    case DTOEditAttribute.ControlType.MuiltSelect:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtMuiltSelect(htmlHelper, field, attrti, t)));
                        break;

                    case DTOEditAttribute.ControlType.Address:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtAddress(htmlHelper, field, attrti, t)));
                        break;
                    // Hidden and every control type not listed above are rendered as plain text
                    // inputs; BuildGroupContentItem's DTO loops leave Hidden properties out, and
                    // BuildGroupHiddenItem renders those separately.
                    default:
                        dicAllControl.Add(field.Name, srcHtml.Replace("$inputHtml$", QtTextInput.QtStringText(htmlHelper, field, attrti, t)));
                        break;
                }
            }
            #endregion

            return dicAllControl;
        }



        /// <summary>
        /// 对于地址类型，需要放在新增一行。
        /// </summary>
        /// <param name="attr">目标字段特性配置</param>
        /// <returns></returns>
        private static string GetControlLiClass(DTOEditAttribute attr)
        {
            //现阶段只有地址是这样的
            if (attr.CType == DTOEditAttribute.ControlType.Address)
            {
                // Address is the only control type given a class; every other type gets an empty
                // class value.
                return "addressBar";
            }

            return "";
        }

        /// <summary>
        /// 根据当前DTO控件类型，对目标li设置样式
        /// </summary>
        /// <param name="attr"></param>
        /// <returns></returns>
        private static string GetControlLiStyle(DTOEditAttribute attr)
        {
            // Styles accumulate, so one type can match several rules. Example: Textarea gives
            // clear:both;height:80px;width:98%;, LongLabel with IsNewLine gives
            // clear:both;height:auto;width:98%;, and a TextBox without IsNewLine gives an empty
            // string.
            string style = "";

            //长类型的控件，都是如此。
            if (attr.CType == DTOEditAttribute.ControlType.LongTextBox || attr.CType == DTOEditAttribute.ControlType.Textarea ||
                attr.CType == DTOEditAttribute.ControlType.StatusBar || attr.CType == DTOEditAttribute.ControlType.StrongStatusBar || attr.IsNewLine)
            {
                style += "clear:both;";
            }

            //本身就是长控件
            if (attr.CType == DTOEditAttribute.ControlType.LongTextBox || attr.CType == DTOEditAttribute.ControlType.LongLabel)
            {
                style += "height:auto;width:98%;";
            }

            if (attr.CType == DTOEditAttribute.ControlType.Textarea)
            {
                style += "height:80px;width:98%;";
            }

            //新增状态栏控件，为了铺满，特殊处理
            if (attr.CType == DTOEditAttribute.ControlType.StatusBar || attr.CType == DTOEditAttribute.ControlType.StrongStatusBar)
            {
                style += "height:100%;width:98%;";
            }

            if (attr.CType == DTOEditAttribute.ControlType.MuiltSelect && attr.Width > 0)
            {
                // MuiltSelect width falls into two steps: Width 200 gives 550px, Width 180 or 100
                // gives 270px, and Width 0 or below adds no width at all.
                var width = attr.Width > 180 ? 550 : 270;
                style += "width:" + width + "px;";
            }

            return style;
        }

        /// <summary>
        /// 分组不为空的时候才执行Udf的逻辑
        /// </summary>
        /// <param name="allControl"></param>
        /// <param name="groupName"></param>
        /// <param name="t"></param>
        /// <param name="dontLoadUdfPage"></param>
        /// <param name="fromId"></param>
        /// <param name="guid"></param>
        /// <param name="innerForm"></param>
        /// <returns></returns>
        private static string BuildGroupContentItem(Dictionary<string, string> allControl, string groupName, Type t, List<string> dontLoadUdfPage, string fromId, string guid, bool innerForm)
        {
            // Returns one group's li items joined together. With configuration, the configured
            // visible fields come first by SortID, then unconfigured DTO fields of the group,
            // then, for 自定义 or inner forms, UDF lines that no row names, and that branch returns
            // early. Without configuration, the group's DTO fields come by SortID, then every UDF
            // line for 自定义 or inner forms.
            StringBuilder groupHtml = new StringBuilder();

            //判断类型是否为生成器生成的DTO
            var orModelAttr = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(t);

            #region 按WmsFields显示
            //判断能否显示快速开发平台的配置，显示快速开发平台的WmsFields.Display_For_Edit字段
            if (orModelAttr != null && UserContext.IsLogin() && !dontLoadUdfPage.Contains(t.Name) && !(fromId.ToLower() == "udfform" && string.IsNullOrEmpty(guid)))
            {
                //获取所有显示配置
                var typeName = Base.GetShortAssemblyQualifiedName(orModelAttr.OraModel);
                // The type name here is derived from the OraModel type stored in the attribute,
                // using GetShortAssemblyQualifiedName, whereas the other configuration readers
                // derive it from t with GetOraModelAssemblyByShort.
                var wmsFields = UdfDisplayForEditSet.GetUdfEditInCache(typeName, guid);

                // An empty configuration falls through to the attribute-driven layout below.
                if (wmsFields.Any())
                {
                    //按显示配置表顺序，生成显示配置表的内容
                    var visibleFields = wmsFields.Where(a => a.IsHidden != 1 && (a.GroupName == groupName || string.IsNullOrEmpty(a.GroupName))).OrderBy(a => a.SortID).ToList();

                    //在页面上显示Udf
                    foreach (var fields in visibleFields)
                    {
                        // Rows with a blank GroupName match every group, so such a field is
                        // appended in each group built; IsHidden 1 rows are left to
                        // BuildUdfHiddenItem.
                        groupHtml.Append(GetDicValue(allControl, fields.PropName));
                    }//for udf2

                    //根据字段属性顺序，生成字段属性的内容
                    var properties = ReflectionTool.GetPropertyInfosFromCache(t);
                    // DTO properties follow the order GetPropertyInfosFromCache returns, not
                    // SortID, and are added only when no configuration row has the same PropName.
                    foreach (var proinfo in properties)
                    {
                        var rightProp = proinfo.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute");

                        if (rightProp != null && rightProp.GroupName == groupName && rightProp.CType != DTOEditAttribute.ControlType.Hidden)
                        {
                            //如果未配置过UDF显示，则显示Dto字段
                            if (wmsFields.All(a => a.PropName != proinfo.Name))
                            {
                                groupHtml.Append(GetDicValue(allControl, proinfo.Name));
                            }
                        }
                    }//foreach DTO

                    var udfFileds = Base.GetUdfRecordSetLine(t);

                    // The 自定义 group and the inner form also receive, after everything else, the
                    // UDF lines that no configuration row names.
                    if (groupName == "自定义" | innerForm)//添加时，添加扩展字段
                    {
                        foreach (var fields in udfFileds)
                        {
                            //如果已经处理，则跳过
                            if (wmsFields.Select(x => x.PropName).ToList().Contains(fields.Name))
                                continue;

                            groupHtml.Append(GetDicValue(allControl, fields.Name));//因为没有在WmsEditUdfSorting里面配置，就还是显示在editForm的最后面，暂不做其他的处理
                        }//for each
                    }

                    var groupContent = groupHtml.ToString();
                    return groupContent;
                }
            }
            #endregion

            #region 按EditForm显示
            // Attribute-driven layout: the 自定义 group takes no DTO properties, only the UDF lines
            // added below.
            if (groupName != "自定义")//添加时，不用处理自定义
            {
                //EditForm中显示所有的字段（按DTO定义顺序）
                var properties = ReflectionTool.GetPropertyInfosFromCache(t).ToList();

                //式样属性中含有DTOEditAttribute的项目，从EditForm中读取，读取到内存中
                var listLoadProperties = properties.Where(a => a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute") != null &&
                    a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").GroupName == groupName &&
                    a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").CType != DTOEditAttribute.ControlType.Hidden)
                    .OrderBy(a => a.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").SortID).ToList();

                // Properties whose group equals groupName exactly and whose control type is not
                // Hidden, ordered by SortID.
                foreach (var field in listLoadProperties)
                {
                    groupHtml.Append(GetDicValue(allControl, field.Name));
                }
            }
            #endregion

            #region EditForm中显示Udf elementaries（仅限于添加时）
            //EditForm中没有该字段的Udf的定义，仅仅添加时需要添加
            if (groupName == "自定义" | innerForm)
            {
                // Every UDF line is appended here, with no configuration filter.
                var listRecordSetLine = Base.GetUdfRecordSetLine(t);
                foreach (var recordSet in listRecordSetLine)
                {
                    groupHtml.Append(GetDicValue(allControl, recordSet.Name));//因为没有在WmsEditUdfSorting里面配置，就还是显示在editForm的最后面，暂不做其他的处理
                }//for each
            }
            #endregion

            return groupHtml.ToString();
        }

        /// <summary>
        /// 建立Form表单
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="para"></param>
        /// <param name="innerForm"></param>
        /// <returns></returns>
        private static string BuildForm(IHtmlHelper htmlHelper, QtFormParameter para, bool innerForm = false)
        {
            // Fills the templates in place. The grouped layout keeps the FormDiv wrapper with
            // $quickNav$ emptied, and the inner form returns only the form element; in both cases
            // the focus script and the sub-module style follow it.
            string strResult = FormDiv;
            string formDom = FormDom;

            if (!innerForm)
            {
                var listGroup = GetListGroup(para.T, para.FormId, para.FormGuid);

                //宏观设置页面隐藏跳转按钮
                strResult = strResult.Replace("$quickNav$", "");
                // A non-null view model selects EditAction and a null one selects AddAction, so
                // the same helper can post to either.
                formDom = formDom.Replace("$formAction$", htmlHelper.ViewData.Model != null ? para.EditAction : para.AddAction);
                formDom = formDom.Replace("$formID$", para.FormId);
                //Form的元素
                formDom = formDom.Replace("$formContent$", BuildGroupContent(htmlHelper, listGroup, para.T, para.FormId, para.FormGuid));
                strResult = strResult.Replace("$formDom$", formDom);
            }
            else
            {//宏观设置
                formDom = formDom.Replace("$formAction$", htmlHelper.ViewData.Model != null ? para.EditAction : para.AddAction);
                formDom = formDom.Replace("$formID$", para.FormId);
                //Form的元素
                formDom = formDom.Replace("$formContent$", BuildGroupContent(htmlHelper, null, para.T, para.FormId, para.FormGuid, true));
                strResult = formDom;
            }

            // Focuses the first text input that is not readonly and not a .Wdate picker, found by
            // its id; if that input has no id, nothing is focused.
            var focusJs = "var focusTextName = $(\":text[readonly!='readonly'] \").not($(\".Wdate\")).first().attr(\"id\"); \r\n if(focusTextName!=null && focusTextName!=undefined && focusTextName!='') $(\"#\"+focusTextName).focus();";

            // Holds CSS from GetHideUdfSubModule for the style tag below; it is empty when nothing
            // is hidden or the user is not logged in.
            var kendoJs = GetHideUdfSubModule(para.T);

            //js
            string strJs = "  <script>  $(function () {  " + focusJs + "});</script>";
            string strCss = " <style>" + kendoJs + " </style>";

            return strResult + strJs + strCss;
        }

        private static string GetHideUdfSubModule(Type dto)
        {
            // Builds a single CSS rule covering all sub-modules with IsShow 0. Example: one row
            // with ModuleIds a and b plus another with c give #a,#b,#c{display:none;position:
            // absolute;left: -1000px;top: -1000px;} .
            if (UserContext.IsLogin() && dto != null)
            {
                var styleBuilder = new StringBuilder();
                //获取WmsFieldsSubModule配置
                var wmsSubModules = UdfDisplayForEditSet.GetUdfSubModuleInCache(dto, "");

                if (wmsSubModules.Any(a => a.IsShow == 0))
                {
                    wmsSubModules = wmsSubModules.Where(a => a.IsShow == 0).ToList();
                    List<string> ids = new List<string>();
                    foreach (var item in wmsSubModules)
                    {
                        ids.AddRange(item.ModuleIds.Select(a => "#" + a));
                    }
                    styleBuilder.Append(String.Join(",", ids));
                    styleBuilder.Append("{display:none;position: absolute;left: -1000px;top: -1000px;} ");
                }
                var styles = styleBuilder.ToString();
                return styles;
            }
            else
                return "";
        }
        /// <summary>
        /// 组合快速导航菜单
        /// </summary>
        /// <param name="listGroup"></param>
        /// <returns></returns>
        private static string BuildQuickNav(IEnumerable<string> listGroup)
        {
            // Emits one button per group inside the QuickNav bar; the button text and the scroll
            // argument both use the R() form of the group name.
            var sbQuickNavItem = new StringBuilder();
            foreach (var group in listGroup)
            {
                sbQuickNavItem.Append(QuickNavItem.Replace("$groupName$", group.R()));
            }

            return QuickNav.Replace("$quickNavItem$", sbQuickNavItem.ToString());
        }

        private static List<string> GetListGroup(Type t, string fromId, string fromGuid)
        {
            // Decides the group order. Configuration drives it when the user is logged in, the
            // form is not a guid-less udfform, the type has OraModelAttribute and rows come back;
            // otherwise DTOEditAttribute groups are used in property order.
            if (UserContext.IsLogin() && !(fromId.ToLower() == "udfform" && string.IsNullOrEmpty(fromGuid)))
            {
                var orModelAttr = ReflectionTool.GetCustomAttributeEx<OraModelAttribute>(t);
                var typeName = Base.GetOraModelAssemblyByShort(t);
                var wmsfields = UdfDisplayForEditSet.GetUdfEditInCache(typeName, fromGuid);

                //非编辑状态下不解析udf信息【临时方案】
                if (orModelAttr != null && wmsfields.Any())
                {
                    // Groups appear in the order of each name's first row after sorting by SortID:
                    // rows A(1), B(2), A(3) give A, B. A blank group name also becomes a key here,
                    // and BuildGroupContent drops it later.
                    var listGroup = wmsfields.OrderBy(a => a.SortID).GroupBy(a => a.GroupName).Select(a => a.Key).ToList();

                    //列出编辑界面上的，在udf上没有配置的组
                    var headerPropertyInfos = ReflectionTool.GetPropertyInfosFromCache(t);
                    // Only when a guid is given are the groups of DTO properties that no
                    // configuration row covers appended after the configured groups, in property
                    // order.
                    if (!string.IsNullOrEmpty(fromGuid))
                    {
                        foreach (var proinfo in headerPropertyInfos)
                        {
                            var rightProp = proinfo.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute");

                            if (rightProp == null || string.IsNullOrEmpty(rightProp.GroupName) || wmsfields.Any(a => a.TypeName == typeName && a.PropName == proinfo.Name))
                                continue;

                            if (!listGroup.Contains(rightProp.GroupName))
                                listGroup.Add(rightProp.GroupName);
                        }//foreach
                    }
                    //设置中的分组按设置顺序显示，Udf字段仍在"自定义"组
                    if (Base.GetUdfRecordSetLine(t).Count > 0 && !listGroup.Contains("自定义"))
                        listGroup.Add("自定义");
                    // By this point 自定义 has been appended if UDF lines exist and no row named it;
                    // a 自定义 group already present in configuration keeps its configured place.
                    return listGroup;
                }
            }

            var listResult = new List<string>();

            #region 1. 按属性分组 ...
            var properties = ReflectionTool.GetPropertyInfosFromCache(t);
            foreach (var item in properties)
            {
                DTOEditAttribute attrti = item.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute");

                // Each non-empty group name is added once, in the order its first property
                // appears.
                if (attrti != null && !listResult.Contains(attrti.GroupName) && !string.IsNullOrEmpty(attrti.GroupName))
                {
                    listResult.Add(attrti.GroupName);
                }
            }
            #endregion
            #region 2. 按Udf分组 ...
            var list = Base.GetUdfRecordSetLine(t);
            if (list.Count > 0)
            {
                // In this layout 自定义 always comes last, and only when the type has UDF lines;
                // BuildGroupContentItem fills it with those lines.
                listResult.Add("自定义");
            }
            #endregion

            return listResult;
        }
        #endregion
    }
}
