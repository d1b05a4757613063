/*
 * Renders toolbar buttons as HTML for Razor views and filters them by the logged-in user's button
 * roles. QtButtonGroup writes a positioned container with the permitted buttons, then the
 * user-defined buttons found in the cache for the view's entity type, then a script that makes
 * Kendo buttons and wires the "more" dropdown. QtButtonSingle pushes one button through the same
 * filter without the container. A permitted button goes either into the visible row or, when
 * IsDefaultHidden is set, into a "more" dropdown. User-defined buttons get click scripts that
 * carry the model's primary key, which is read by mapping the model onto its entity type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Html;
using Allevik.FrameWorkCore.Reflection;

namespace Allevik.FrameWorkCore.WebUI
{
    public static class QtButton
    {
        /// <summary>
        /// 使用一个已经传入的ButtonParamters单独生成一个按钮（cshtml中界面特有的代码）
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="para"></param>
        /// <returns></returns>
        public static HtmlString QtButtonSingle(this IHtmlHelper htmlHelper, QtButton.ButtonParamters para)
        {
            // Controller, view and system id are filled in by Base.GetViewControllerSysInfo and
            // then used for the role match in GetButtonHtml.
            string viewName = string.Empty, sysID = string.Empty, controllerName = string.Empty;
            Base.GetViewControllerSysInfo(htmlHelper, ref controllerName, ref viewName, ref sysID);
            StringBuilder sbAppenderButtonDiv = new StringBuilder();
            // The single button goes through the same permission and hidden-button logic as a
            // group, so a button the user may not see yields only the script.
            sbAppenderButtonDiv.Append(GetButtonHtml(new List<QtButton.ButtonParamters> { para }, sysID, controllerName, viewName));
            // The script is added without the FixPosition call.
            sbAppenderButtonDiv.Append(GetJsTemplate(false));

            return new HtmlString(sbAppenderButtonDiv.ToString());
        }

        private static string GetJsTemplate(bool isFixPosition)
        {
            // true inserts the Allevik.FixPosition call for the buttonGroupDiv container; false
            // removes the placeholder.
            return isFixPosition ? JsTemplate.Replace("@IsFixPosition@", "Allevik.FixPosition('buttonGroupDiv');") : JsTemplate.Replace("@IsFixPosition@", "");
        }

        /// <summary>
        /// Runs on jQuery ready. It turns every button element on the page into a Kendo button,
        /// shifts the "more" menu list down by one pixel, and opens that menu on hover after
        /// calling Allevik.CheckIsOutScreen.
        /// </summary>
        private const string JsTemplate = @"<script>$(function() {
                $(""button"").kendoButton();
                $('#buttonGroupDiv > .more > ul').css('margin-top','1px');
                $('#buttonGroupDiv > .more').on('mouseover',function(){Allevik.CheckIsOutScreen(this);$(this).addClass('open')}).on('mouseout',function(){$(this).removeClass('open')}); 
                @IsFixPosition@
            });</script>";

        /// <summary>
        /// 按钮
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="listPara">参数，不可为空</param>
        /// <param name="isFixPosition">按钮组是否固定浮动</param>
        /// <returns></returns>
        public static HtmlString QtButtonGroup(this IHtmlHelper htmlHelper, List<QtButton.ButtonParamters> listPara, bool isFixPosition = true, string sysId="")
        {
            string viewName = string.Empty, controllerName = string.Empty;
            // sysId is passed by reference, so this call can replace the caller's value as well as
            // fill the controller and view names.
            Base.GetViewControllerSysInfo(htmlHelper, ref controllerName, ref viewName, ref sysId);

            StringBuilder sbAppenderButtonDiv = new StringBuilder();
            // The container is absolutely positioned at the right edge. Its id is the one the
            // script and FixPosition refer to.
            sbAppenderButtonDiv.Append("<div id='buttonGroupDiv' style='position:absolute;text-align: right;z-index: 2;right:0px'>");
            // A null or empty list still yields the container, any user-defined buttons and the
            // script.
            if (listPara != null && listPara.Count > 0)
            {
                sbAppenderButtonDiv.Append(GetButtonHtml(listPara, sysId, controllerName, viewName));
            }
            // User-defined buttons are added after the configured ones, inside the same container.
            AppendUdfButton(htmlHelper, sysId, sbAppenderButtonDiv);

            sbAppenderButtonDiv.Append("</div>");

            sbAppenderButtonDiv.Append(GetJsTemplate(isFixPosition));

            return new HtmlString(sbAppenderButtonDiv.ToString());
        }

        #region 内部方法
        private static string GetButtonHtml(List<QtButton.ButtonParamters> para, string sysID, string controllerName, string viewName)
        {
            StringBuilder sbAppender = new StringBuilder();

            StringBuilder sbHidenAppender = new StringBuilder();//将隐藏按键组，构造成一个自由关闭菜单
            foreach (QtButton.ButtonParamters button in para)
            {
                // The id is read by reflection from an "id" property on HtmlAttributes, so
                // anonymous objects work. Without one, the button Name serves as the id and as the
                // key for the role match.
                string id = ReflectionTool.GetPropertyValue("id", button.HtmlAttributes)?.ToString() ?? "";
                id = string.IsNullOrEmpty(id) ? button.Name : id;
                bool bolCheck = false;
                // Buttons marked IsNotCheck are shown without any role lookup, and so is every
                // button when no user is logged in.
                if (button.IsNotCheck || !UserSession.UserContext.IsLogin())
                {
                    bolCheck = true;
                }
                else
                {
                    if (UserSession.UserContext.IsLogin())
                    {
                        var loginUser = UserSession.UserContext.GetLoginUser();
                        // A sys user sees every button, except on "wms", "tms" and "configration"
                        // (compared in lower case), where role entries decide. An entry matches
                        // when its system, view, controller and name all equal the page values,
                        // ignoring case; entries with any null field never match. Example: sysID
                        // "abc" with IsSys true shows the button.
                        if (sysID.ToLower() != "wms" && sysID.ToLower() != "tms" && sysID.ToLower() != "configration" && loginUser.IsSys)
                            bolCheck = true;
                        else if (loginUser.GetListButtonRoles() != null && loginUser.GetListButtonRoles()
                            .Any(a => a.SysID != null && a.ViewName != null && a.ControllerName != null && a.Name != null
                                    && a.SysID.ToLower() == sysID.ToLower() && a.ViewName.ToLower() == viewName.ToLower()
                                    && a.ControllerName.ToLower() == controllerName.ToLower() && a.Name.ToLower() == id.ToLower()))
                            bolCheck = true;
                    }
                }
                if (bolCheck)
                {
                    // Enabled unless CheckRoleFunction is set and returns false for FunctionId.
                    // Such a button is rendered disabled rather than left out.
                    bool itemBtnEnable = !(button.CheckRoleFunction != null && !button.CheckRoleFunction(button.FunctionId));
                    // Buttons hidden by default are collected separately for the "more" dropdown.
                    if (button.IsDefaultHidden)
                        GetHidenButtonHtml(sbHidenAppender, id, button, itemBtnEnable);
                    else
                        GetButtonHtml(sbAppender, id, button, itemBtnEnable);
                }
            }

            // The dropdown appears whenever the input list contains an IsDefaultHidden button,
            // even if the role check removed every one of them.
            List<QtButton.ButtonParamters> listHidenButton = para.Where(a => a.IsDefaultHidden).ToList();
            if (listHidenButton.Any())
            {
                // The dropdown button opens the list of items built in sbHidenAppender.
                sbAppender.Append("<div class='dropdown more k-button'  ><button  id='btnMore' name='btnMore' type='button' class='dropdownMenu' data-toggle='dropdown' aria-haspopup='true' aria-expanded='true' >" + C.R("更多") + "<span class='caret'></span></button>");
                sbAppender.Append("<ul class='dropdown-menu'>");
                sbAppender.Append(sbHidenAppender);
                sbAppender.Append("</ul>");
                sbAppender.Append("</div>");
            }

            string result = sbAppender.ToString();

            return result;
        }

        /// <summary>
        /// 构造自由的隐藏按钮的html
        /// </summary>
        /// <param name="sbButton">隐藏按钮的HTML字符串</param>
        /// <param name="id">界面加载时赋予ID标识</param>
        /// <param name="button">button参数</param>
        /// <param name="enable">按钮是否可用</param>
        private static void GetHidenButtonHtml(StringBuilder sbButton, string id, QtButton.ButtonParamters button, bool enable)
        {
            // An enabled entry gets the OnClick script; a disabled one gets the disabled class and
            // no handler.
            sbButton.Append("<li " + (enable ? "onclick='" + button.OnClick + "'" : "class='disabled'") + "><a>" + C.R(button.Text) + "</a></li>");
        }

        /// <summary>
        /// 构造按钮html
        /// </summary>
        /// <param name="sbButton"></param>
        /// <param name="id"></param>
        /// <param name="button"></param>
        /// <param name="enable"></param>
        private static void GetButtonHtml(StringBuilder sbButton, string id, QtButton.ButtonParamters button, bool enable)
        {
            // The id falls back to Name when it is null.
            sbButton.Append("<button  id='" + (id ?? button.Name) + "' name='" + button.Name + "' type='button' accesskey='" + button.AccessKey + "'  ");
            // IsPrimary adds the Kendo k-primary class.
            if (button.IsPrimary)
                sbButton.Append("class='k-primary'");

            if (!enable)
                sbButton.Append("disabled='disabled'");

            if (!string.IsNullOrEmpty(button.OnClick))
                sbButton.Append("onclick='" + button.OnClick + "'");

            // Extra attributes from HtmlAttributes are written by Base.GetHtmlAttributes after the
            // fixed ones.
            sbButton.Append(Base.GetHtmlAttributes(button.HtmlAttributes));

            // The access key is shown after the text returned by C.R: AccessKey "S" appends "
            // (S)", and an empty key appends nothing.
            sbButton.Append(" >" + (C.R(button.Text) + (string.IsNullOrEmpty(button.AccessKey) ? "" : " (" + button.AccessKey + ")")) + "</button>");
        }

        //追加自定义按钮
        private static void AppendUdfButton(IHtmlHelper htmlHelper, string sysID, StringBuilder sb)
        {
            //添加自定义按钮
            if (UserSession.UserContext.IsLogin())
            {
                var user = UserSession.UserContext.GetLoginUser();
                Cache.Interface.ICache ch = Cache.CacheManager.GetCache();

                // User-defined buttons are read from the cache under the user's TTID followed by
                // "_UdfButton". Nothing is rendered when that entry is missing or empty.
                List<Allevik.FrameWorkCore.WebUI.UDF.UdfButton> lstUdfButton = ch.Get<List<Allevik.FrameWorkCore.WebUI.UDF.UdfButton>>(user.TTID + "_UdfButton");

                if (lstUdfButton != null && lstUdfButton.Count > 0)
                {
                    // The model type is the first generic argument of the ViewData object's
                    // runtime type, so it is known even when Model is null.
                    var modelType = htmlHelper.ViewData.GetType().GetGenericArguments()[0];
                    var oraModelAttr = ReflectionTool.GetCustomAttributeEx<AttributeTool.OraModelAttribute>(modelType);
                    var validateModelAttr = ReflectionTool.GetCustomAttributeEx<AttributeTool.ValidateModelAttribute>(modelType);
                    //如果是Udf DTO
                    if ((modelType.BaseType == typeof(UDF.UdfDTO) || (modelType.BaseType != null && modelType.BaseType.BaseType == typeof(UDF.UdfDTO))) && oraModelAttr != null && oraModelAttr.OraModel != null)
                    {
                        // The entity's short assembly-qualified name is the key compared with each
                        // cached button's TypeName.
                        var typeName = Base.GetShortAssemblyQualifiedName(oraModelAttr.OraModel);
                        // A button is kept when it belongs to this type and system, and the user
                        // is either a sys user or has a role whose name equals the button name,
                        // ignoring case.
                        var udfButtons = lstUdfButton.Where(a => a.TypeName == typeName && a.SysID == sysID && (user.IsSys
                                                            || (user.GetListButtonRoles() != null && user.GetListButtonRoles().Any(b=>b.Name.ToLower()==a.Name.ToLower())))).ToList();
                        // More than four buttons go into a dropdown; four or fewer are written
                        // inline. Example: five matches give one dropdown with five items, and
                        // four give four buttons.
                        if (udfButtons.Count > 4)
                        {
                            string placeworkStr = "$udfButtons$";
                            // $udfButtons$ marks where the list items are inserted.
                            string ulStr = "<div class='dropdown more k-button' onclick='Allevik.CheckIsOutScreen(this)'><button  id='btnUdfButtonList' name='btnUdfButtonList' type='button' class='dropdownMenu' data-toggle='dropdown' aria-haspopup='true' aria-expanded='true' >" + C.R("自定义") + "<span class='caret'></span></button><ul class='dropdown-menu'>" + placeworkStr + "</ul></div>";
                            StringBuilder sbTemp = new StringBuilder();
                            foreach (var item in udfButtons)
                            {
                                // The key is the same for every item, yet it is looked up again on
                                // each pass.
                                var primaryKey = GetModelPrimaryKey(htmlHelper, oraModelAttr, validateModelAttr);
                                // Names and texts are HTML-encoded; the click handler comes from
                                // GetUdfClickScript.
                                sbTemp.Append("<li id='" + WebUtility.HtmlEncode(item.Name) + "' " + GetUdfClickScript(item, primaryKey) + "> <a>" + WebUtility.HtmlEncode(item.Text) + "</a></li>");
                            }
                            sb.Append(ulStr.Replace(placeworkStr, sbTemp.ToString()));
                        }
                        else
                        {
                            foreach (var item in udfButtons)
                            {
                                var primaryKey = GetModelPrimaryKey(htmlHelper, oraModelAttr, validateModelAttr);
                                sb.Append("<button  id='" + WebUtility.HtmlEncode(item.Name) + "' name='" + WebUtility.HtmlEncode(item.Name) + "' type='button' " + GetUdfClickScript(item, primaryKey) + " >" + WebUtility.HtmlEncode(item.Text) + "</button>");
                            }
                        }
                    }
                }
            }
        }
        private static string GetUdfClickScript(Allevik.FrameWorkCore.WebUI.UDF.UdfButton button, string primaryKey)
        {
            // InvokeType is upper-cased, so "job" and "Job" both select JOB. Any other value
            // yields no onclick, leaving the button inert.
            switch (button.InvokeType.ToUpper())
            {
                case "JOB":
                    // Each argument is JavaScript-string encoded and wrapped in double quotes
                    // inside the single-quoted onclick attribute.
                    return "onclick='Allevik.CallJobFromForm(\"" + System.Web.HttpUtility.JavaScriptStringEncode(button.Name) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(button.JobClass) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(primaryKey) + "\")'";
                case "PROC":
                    return "onclick='Allevik.CallProcFromForm(\"" + System.Web.HttpUtility.JavaScriptStringEncode(button.ProcName) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(primaryKey) + "\")'";
                case "LINK":
                    // The URL is URL-encoded rather than JavaScript-encoded, and the third
                    // argument passed to CallOpenUrl is null.
                    return "onclick='Allevik.CallOpenUrl(\"" + System.Web.HttpUtility.UrlEncode(button.Url) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(button.Text) + "\",null,\"" + System.Web.HttpUtility.JavaScriptStringEncode(primaryKey) + "\")'";
                case "API":
                    return "onclick='Allevik.CallOpenWebApiForm(\"" + System.Web.HttpUtility.JavaScriptStringEncode(button.Url) + "\",\"" + System.Web.HttpUtility.JavaScriptStringEncode(primaryKey) + "\")'";
                default:
                    return "";
            }
        }
        /// <summary>
        /// 获得model的主键
        /// </summary>
        /// <returns></returns>
        private static string GetModelPrimaryKey(IHtmlHelper htmlHelper, AttributeTool.OraModelAttribute attrOraModel, AttributeTool.ValidateModelAttribute validateModel)
        {
            // Returns "" when the model is null or both lookups fail. Unlike QtBar's
            // GetPrimaryKey, the OraModel entity is tried before the ValidateModel one.
            var keyValue = "";
            try
            {
                var model = htmlHelper.ViewData.Model;
                if (model != null)
                {
                    //先尝试从OraModel中获取主键
                    keyValue = TryGetKey(attrOraModel.DbContext, attrOraModel.OraModel, model);
                    //如果OraModel没有主键，则尝试从ValidateModel获取
                    if (string.IsNullOrEmpty(keyValue) && validateModel != null)
                    {
                        keyValue = TryGetKey(validateModel.DbContext, validateModel.OraModel, model);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception raised while reading the model or the attributes is logged, and
                // the empty key is returned.
                Allevik.FrameWorkCore.Log.LogEx.LogError(ex);
            }
            return keyValue;
        }

        private static string TryGetKey(Type context, Type oraModel, object obj)
        {
            try
            {
                Type dbContext = context;
                // A throwaway DbContext is created through its parameterless constructor for each
                // lookup and disposed afterwards.
                using (Microsoft.EntityFrameworkCore.DbContext dbContxt = Activator.CreateInstance(dbContext) as Microsoft.EntityFrameworkCore.DbContext)
                {
                    var entity = Activator.CreateInstance(oraModel);
                    // AutoMapper copies the view model onto a new instance of the entity type so
                    // that the key helper can read the key values from it.
                    entity = AutoMapper.Mapper.Map(obj, entity, obj.GetType(), entity.GetType());//获得Ora Model数据
                    var oraKeyValue = Allevik.FrameWorkCore.EFEx.Udf.EntityKeyHelper.Instance.GetKeys(entity, dbContxt, oraModel);
                    // Composite keys are joined with "|": keys 10 and "A" give "10|A", and a
                    // single key gives its plain value.
                    return string.Join("|", oraKeyValue);
                }
            }
            catch (Exception ex)
            {
                Allevik.FrameWorkCore.Log.LogEx.LogError(ex);
                // Any failure is logged and gives "", which makes GetModelPrimaryKey fall back to
                // the ValidateModel entity.
                return "";
            }
        }
        #endregion


        /// <summary>
        /// 用于设置按钮参数
        /// </summary>
        public class ButtonParamters : BaseButtonParameter
        {
            /// <summary>
            /// Renders the button with the k-primary class.
            /// </summary>
            public bool IsPrimary { get; set; }

            /// <summary>
            /// Read by reflection for an "id" property and rendered through Base.GetHtmlAttributes,
            /// so an anonymous object can be used.
            /// </summary>
            public object HtmlAttributes { get; set; }
            /// <summary>
            /// Passed to CheckRoleFunction to decide whether the button is enabled.
            /// </summary>
            public string FunctionId { get; set; }
        }
    }
}
