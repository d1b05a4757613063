/*
 * Builds the HTML and script snippets that Razor views emit for two widgets: a file-import control
 * with template-download buttons, and an audit side panel. QtImportFile picks one of two layouts.
 * One uses import templates cached for the user's TTID and warehouse, with extra buttons per
 * template. The other is a default single-button layout built by GetHtml. Both layouts take their
 * init script from GetScripts, then fill the `$...$` placeholders. AuditWidgetResult folds flat
 * audit log rows into a user/date → table/key → property tree, whose shape is exactly what the
 * script in AuditWidgetJs walks. QtAuditWidget emits that panel only for logged-in users who have
 * an app whose SysID is AUDIT.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq.Expressions;
using System.Linq;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.WebUI;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.WebUI
{
    public static class QtImport
    {
        /// <summary>
        /// Default layout. `$importID$` is appended to the input and button ids, so each import
        /// control on a page needs its own ImportId to keep element ids distinct.
        /// </summary>
        const string htmlImport = @"<div id=""$importID$"" style=""width: 100%; height: auto; vertical-align: top;list-style: none;"">
            <div style=""margin-left: 10px; width: 100%"">
                <input name=""files"" id=""files$importID$"" type=""file"" />
                <button id='filedownload$importID$' name='filedownload' onclick= ""$JsDownLoad$"" type='button'  class='k-button' role='button'>$DownLoadText$</button>
            </div>
        </div>";

        /// <summary>
        /// Template layout. `$templateID$` is the slot where QtImportFile inserts one extra
        /// download button per remaining template. The main button here is named 'filedownloads',
        /// so the jsIcon selector does not match it.
        /// </summary>
        const string htmlTemplateImport = @"<ul><li id=""$importID$"" style=""width: 100%; height: auto; vertical-align: top;"">
            <div style=""margin-left: 10px; width: 100%"">
                <input name=""files"" id=""files$importID$"" type=""file"" />
                <button id='filedownload$importID$' name='filedownloads' onclick= ""$JsDownLoad$"" type='button'  class='k-button' role='button'>$DownLoadText$</button>
            </div>
            <div style=""margin-left: 10px; width: 100%"">$templateID$</div>
        </li></ul>";

        /// <summary>
        /// `$InitJsUpload$` is replaced by the InitImport call from GetScripts, which then runs on
        /// DOM ready via jQuery's `$(function)` shorthand.
        /// </summary>
        const string jsImport = @"<script>$(function(){$InitJsUpload$});</script>";

        /// <summary>
        /// Turns every element named exactly filedownload into a Kendo button with an icon. On the
        /// template path that covers only the extra per-template buttons.
        /// </summary>
        const string jsIcon = @" <script>
                $(document).ready(function() {
                       $(""[name= filedownload]"").kendoButton({
                            imageUrl: ""../content/images/excel-icon.png""
                       });
                });
            </script>";

        /// <summary>
        /// Returns the template layout only when cached import templates exist for this user and
        /// warehouse. Otherwise it returns the default layout. Both outputs carry the same
        /// InitImport script.
        /// </summary>
        public static HtmlString QtImportFile(this IHtmlHelper htmlHelper, ImportParams paras)
        {
            StringBuilder importHtml = new StringBuilder();
            // Produces "FullName,AssemblyName", e.g. type X.Y in assembly Z gives "X.Y,Z".
            // Type.GetType can resolve that form, and the same string is passed to the client
            // download and init calls.
            var typeName = paras.T.FullName + "," + paras.T.Assembly.GetName().Name;
            bool ht = false;
            // Only DTO types whose full name contains this namespace text consult the template
            // cache. Every other type goes straight to the default layout.
            if (typeName.Contains("SCM.WMS7.DTO"))
            {
                var UserInfo = UserContext.GetLoginUser();
                var WareHouseInfo = CacheManager.GetCache().Session.GetSession<Allevik.FrameWorkCore.CommonModels.DTO_WMS_WAREHOUSE_INFO>("WmsWareHouses");
                // The key joins TTID, the session warehouse's WH_GID (or the user's WHID when
                // there is no session warehouse) and a fixed suffix. For example, TTID "T1" with
                // WH_GID "W9" gives "T1W9QtImportTemplate".
                string key = $"{UserInfo.TTID}{(WareHouseInfo != null ? WareHouseInfo.WH_GID : UserInfo.WHID)}QtImportTemplate";
                var templates = CacheManager.GetCache().Get<List<QtImportTemplate>>(key);
                if (templates != null)
                {
                    // If no cached template has ImportOperation "Import", ht stays false and the
                    // default layout is built below.
                    templates = templates.Where(q => q.ImportOperation == "Import").ToList();
                    if (templates.Count > 0)
                    {
                        // ht is set before filtering by type. So if no template matches this type,
                        // the template layout is still emitted, with no extra buttons.
                        ht = true;
                        var type = Type.GetType(typeName);
                        templates = templates.Where(s => s.ImportType == type.Name).ToList();
                        // The first ImportSettingID among this type's templates picks the default
                        // template. That template's id is bound to the main download button.
                        var importSettingID = templates.Select(q => q.ImportSettingID).Distinct().FirstOrDefault();
                        var currentTemplate = templates.Find(q => q.ImportTemplateID == importSettingID);
                        // The client receives "typeName|templateId". This differs from GetHtml,
                        // which sends typeName alone.
                        var jsDownLoadDefaultFunction = string.Format("Allevik.DownloadImportTemplate('{0}')", typeName + "|" + importSettingID);
                        importHtml.AppendLine(htmlTemplateImport.Replace("$JsDownLoad$", jsDownLoadDefaultFunction));
                        importHtml.AppendLine(GetScripts(paras, typeName));
                        // StringBuilder.Replace swaps every occurrence. This fills the id in the
                        // input, the main button and the li wrapper at once.
                        importHtml = importHtml.Replace("$importID$", paras.ImportId);
                        importHtml = importHtml.Replace("$DownLoadText$", C.R("下载模板"));
                        // Removing the default template stops it from being repeated as an extra
                        // button. If no default was found, Remove(null) removes nothing.
                        templates.Remove(currentTemplate);
                        StringBuilder builder = new StringBuilder();
                        foreach (var item in templates)
                        {
                            // A fresh GUID per button keeps the extra buttons' ids unique, since
                            // they have no ImportId of their own.
                            var newGuidId = Guid.NewGuid().ToString();
                            var templateFunction = string.Format("Allevik.DownloadImportTemplate('{0}')", typeName + "|" + item.ImportTemplateID);
                            // The template name is HTML-encoded before going into the button
                            // label.
                            builder.AppendFormat(@"<button id='filedownload{0}' name='filedownload' onclick= ""{1}"" type='button' class='k-button' role='button'>{2}</button>", newGuidId, templateFunction, System.Net.WebUtility.HtmlEncode(item.ImportTemplateName));
                        }
                        // Fills the slot with the concatenated buttons, or with an empty string
                        // when only the default template existed.
                        importHtml = importHtml.Replace("$templateID$", builder.ToString());
                        // The icon script is appended only on the template path.
                        importHtml.Append(jsIcon);
                    }
                }
            }
            // Fallback path. It is reached for non-matching namespaces, a missing cache entry, or
            // no "Import" templates.
            if (!ht)
            {
                importHtml.AppendLine(GetHtml(paras, typeName));
                importHtml.AppendLine(GetScripts(paras, typeName));
                importHtml = importHtml.Replace("$importID$", paras.ImportId);
                importHtml = importHtml.Replace("$DownLoadText$", C.R("下载模板"));
            }
            HtmlString htmlOptions = new HtmlString(importHtml.ToString());

            return htmlOptions;
        }





        #region Private 
        /// <summary>
        /// The download call carries only the type string, with no template id.
        /// </summary>
        public static string GetHtml(ImportParams paras, string typeName)
        {
            var jsDownLoadDefaultFunction = string.Format("Allevik.DownloadImportTemplate('{0}')", typeName);

            var result = htmlImport.Replace("$JsDownLoad$", jsDownLoadDefaultFunction);

            return result;
        }

        /// <summary>
        /// SaveAction and the type string are emitted as quoted JS strings. SuccessCallBackFunction
        /// is emitted unquoted, as a JS expression. For example, "onDone" yields
        /// `InitImport('imp1','/Save','X.Y,Z',onDone)`. When the callback is null or empty, the
        /// fourth argument is omitted entirely.
        /// </summary>
        public static string GetScripts(ImportParams paras, string typeName)
        {
            string Init = "";
            if (string.IsNullOrEmpty(paras.SuccessCallBackFunction))
            {
                Init = string.Format("Allevik.InitImport('{0}','{1}','{2}');", paras.ImportId, paras.SaveAction, typeName);
            }
            else
            {
                Init = string.Format("Allevik.InitImport('{0}','{1}','{2}',{3});", paras.ImportId, paras.SaveAction, typeName, paras.SuccessCallBackFunction);
            }
            var result = jsImport.Replace("$InitJsUpload$", Init);
            return result;
        }
        #endregion
    }

    /// <summary>
    /// T drives both the cache lookup and the type string sent to the client. ImportId becomes part
    /// of the element ids.
    /// </summary>
    public class ImportParams
    {
        public Type T { set; get; }
        public string SaveAction { set; get; }
        public string SuccessCallBackFunction { set; get; }
        public string ImportId { set; get; }
    }

    public class AuditWidgetParamters
    {
        /// <summary>
        /// 源Url 
        /// </summary>
        public string SourceUrl { get; set; }
    }

    public class AuditWidgetResult
    {
        /// <summary>
        /// Builds a two-level tree. Logs are grouped first by UserId, CreatedDate, IsSql and Sql,
        /// then by TableName and PrimaryKey. Each log row becomes one content line. Flag is true
        /// even for an empty list, leaving Details empty.
        /// </summary>
        public AuditWidgetResult(List<Allevik.FrameWorkCore.Audit.Model.GetAuditLogDto> logs)
        {
            Flag = true;
            Details = new List<AuditWidgetData>();
            // The cached date format is applied only when displaying CreatedDate. Grouping uses
            // the raw value.
            var formatSetting = Allevik.FrameWorkCore.CommonModels.QtFormatSetting.GetQtFormatSettingByCache();
            var dateFormat = formatSetting.DateFormatString;

            if (logs.Any())
            {
                // Anonymous-type keys compare all four members by value. So two logs from the same
                // user and time but with different Sql text form separate entries.
                var userIdAndDateGroupLogs = logs.GroupBy(a => new { a.UserId, a.CreatedDate, a.IsSql, a.Sql });

                foreach (var userIdAndDateConditionGroupLogs in userIdAndDateGroupLogs)
                {
                    var auditWidgetData = new AuditWidgetData()
                    {
                        UserId = userIdAndDateConditionGroupLogs.Key.UserId,
                        CreatedDate = userIdAndDateConditionGroupLogs.Key.CreatedDate.ToString(dateFormat),
                        IsSql = userIdAndDateConditionGroupLogs.Key.IsSql == 1,
                        Sql = userIdAndDateConditionGroupLogs.Key.Sql,
                        Lines = new List<AuditWidgetDataLineHeader>()
                    };

                    foreach (var tableNameAndXIDGroupLogs in userIdAndDateConditionGroupLogs.GroupBy(a => new { a.TableName, a.PrimaryKey }))
                    {
                        var lineHeader = new AuditWidgetDataLineHeader()
                        {
                            PrimaryKey = tableNameAndXIDGroupLogs.Key.PrimaryKey,
                            TableName = C.R(tableNameAndXIDGroupLogs.Key.TableName)
                        };

                        foreach (var objGroupLogs in tableNameAndXIDGroupLogs)
                        {
                            // For SQL entries, the statement goes into NewValue with empty
                            // OldValue and PropertyName. The client then renders it as " ,  ->
                            // statement".
                            if (objGroupLogs.IsSql == 1)
                            {
                                lineHeader.ListContent.Add(new AuditWidgetDataLineContent()
                                {
                                    NewValue = string.IsNullOrEmpty(objGroupLogs.Sql) ? "" : objGroupLogs.Sql,
                                    OldValue = "",
                                    PropertyName = ""
                                });
                            }
                            else
                            {
                                // Null or empty formatted values become "" so the client never
                                // shows "null".
                                lineHeader.ListContent.Add(new AuditWidgetDataLineContent()
                                {
                                    NewValue = string.IsNullOrEmpty(objGroupLogs.NewValueFormatted) ? "" : objGroupLogs.NewValueFormatted,
                                    OldValue = string.IsNullOrEmpty(objGroupLogs.OldValueFormatted) ? "" : objGroupLogs.OldValueFormatted,
                                    PropertyName = C.R(objGroupLogs.PropertyName)
                                });
                            }
                        }
                        auditWidgetData.Lines.Add(lineHeader);
                    }

                    Details.Add(auditWidgetData);
                }
            }
        }

        /// <summary>
        /// Leaves Flag false and Details null. The audit script treats Flag false as failure and
        /// shows Msg in an error notification.
        /// </summary>
        public AuditWidgetResult()
        {
        }

        public bool Flag { get; set; }

        public string Msg { get; set; }

        public List<AuditWidgetData> Details { get; set; }
    }

    public class AuditWidgetData
    {
        public string UserId { get; set; }

        public string CreatedDate { get; set; }

        public bool IsSql { get; set; }

        public string Sql { get; set; }

        public List<AuditWidgetDataLineHeader> Lines { get; set; }
    }

    public class AuditWidgetDataLineHeader
    {
        /// <summary>
        /// ListContent is created here so AuditWidgetResult can add lines right after construction.
        /// </summary>
        public AuditWidgetDataLineHeader()
        {
            ListContent = new List<AuditWidgetDataLineContent>();
        }

        public string PrimaryKey { get; set; }

        public string TableName { get; set; }

        public List<AuditWidgetDataLineContent> ListContent { get; set; }
    }

    public class AuditWidgetDataLineContent
    {
        public string PropertyName { get; set; }

        public string OldValue { get; set; }

        public string NewValue { get; set; }
    }

    public static class QtRightContextWidget
    {
        /// <summary>
        /// Static field initializers run once per type. So the C.R result embedded here is fixed at
        /// first use and does not change afterwards.
        /// </summary>
        public static string AuditWidgetHtml = @"<div id='AuditWidget' class='rightContextWidget'>
                                                    <h3>" + C.R("审计") + @"</h3>
                                                    <div>
                                                        <div class='rightContextWidgetContent'>
                                                            <div class='auditData'>加载中...</div>
                                                        </div>
                                                        <div style = 'clear: both' ></div>
                                                    </div>
                                                </div> ";
        /// <summary>
        /// Waits 3 seconds, then GETs `$SourceUrl$` and expects the AuditWidgetResult shape: Flag,
        /// Msg, Details[].Lines[].ListContent[]. Values are inserted with jQuery .text(), so they
        /// render as text. A second timer, one second after rendering, resizes the hosting iframe.
        /// The failure title is also fixed once at type initialization.
        /// </summary>
        public static string AuditWidgetJs = @" <script>
                                            ///ajax 获取审计
                                            setTimeout(function () {
                                                $.ajax({
                                                    type: 'GET',
                                                    url: '$SourceUrl$',
                                                    success: function(data)
                                                    {
                                                        if (data.Flag)
                                                        {
                                                            ///绑定界面UI
                                                            $('#AuditWidget .rightContextWidgetContent').empty();
                                                            for (var i = 0; i < data.Details.length; i++)
                                                            {
                                                                var auditData = data.Details[i];
                                                                var aUser = $(""<div class='auditUser'></div>"");
                                                                var aDate = $(""<div class='auditDate'></div>"");
                                                               
                                                                aUser.text(auditData.UserId);
                                                                aUser.append(aDate.text(auditData.CreatedDate));
                                                                
                                                                for (var j = 0; j < auditData.Lines.length; j++)
                                                                {
                                                                    var auditDataLine = auditData.Lines[j];
                                                                    var aHead = $(""<div class='auditDataHeader'></div>"");
                                                                    aUser.append(aHead.text('['+auditDataLine.TableName + '] '+auditDataLine.PrimaryKey ));                                                                        
                                                                    for (var k = 0; k < auditDataLine.ListContent.length; k++)
                                                                    {
                                                                        var lineContent = auditDataLine.ListContent[k];
                                                                        var aData = $(""<div class='auditData'></div>"");
                                                                        aUser.append(aData.text(lineContent.PropertyName + ' , ' + (lineContent.OldValue?lineContent.OldValue:"""") + ' -> ' + (lineContent.NewValue?lineContent.NewValue:"""")));
                                                                    }

                                                                }
                                                                
                                                                $('#AuditWidget .rightContextWidgetContent').append(aUser);
                                                            }
                                                            setTimeout(function() {
                                                                Allevik.ResetIframeHeightAndWidth();
                                                            }, 1000);
                                                        }
                                                        else
                                                        {
                                                            Allevik.Notification('" + C.R("审计加载失败") + @"', data.Msg, Allevik.NotificationType.Error);
                                                        }
                                                    }
                                                });
                                            }, 3000);
                                        </script>";

        /// <summary>
        /// Emits nothing, as an empty HtmlString, unless the user is logged in and any ListApps
        /// entry has SysID equal to "AUDIT" after ToUpper. For example, a SysID of "audit" also
        /// qualifies.
        /// </summary>
        public static HtmlString QtAuditWidget(this IHtmlHelper htmlHelper, AuditWidgetParamters para)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (Allevik.FrameWorkCore.UserSession.UserContext.IsLogin() && Allevik.FrameWorkCore.UserSession.UserContext.GetLoginUser().ListApps != null && Allevik.FrameWorkCore.UserSession.UserContext.GetLoginUser().ListApps.Any(a => a.SysID.ToUpper() == "AUDIT"))
            {
                stringBuilder.Append(AuditWidgetHtml);
                // SourceUrl is written as-is inside the script's single-quoted URL string.
                stringBuilder.Append(AuditWidgetJs.Replace("$SourceUrl$", para.SourceUrl));
            }
            return new HtmlString(stringBuilder.ToString());
        }
    }
}
