/*
 * Builds the HTML and script for the main application frame: a header with logo, menu bar and
 * warehouse text, above a tabbed content area in which each tab hosts an iframe. QtFrameBody calls
 * BuildBody, which renders the menu tree through the mutually recursive CreateLiTag and
 * CreateUlTag, optionally adds a quick-search autocomplete entry, and fills the placeholders of
 * BodyContentHtml. The result is followed by ScriptBlock with the default tab's URL and title
 * substituted. All values are spliced in with string Replace or concatenation. The element ids
 * shared by the markup and the scripts must stay in step.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Allevik.FrameWorkCore.WebUI.QtTextInput;

namespace Allevik.FrameWorkCore.WebUI {
    public static class QtFrame {
        /// <summary>
        /// The ids divHeaderMenu, MainTabsParent and MainTabs are looked up by ScriptBlock, so
        /// renaming one here needs the same change there. The empty ul inside MainTabs is the
        /// navigation list that jQuery UI tabs build on.
        /// </summary>
        const string BodyContentHtml = @"<div id='divHeader'><div style=""background: url('$Logo$') no-repeat;float: left; width: 100%;height: 50px;"">
                                                    <div style='float: right;padding-top: 5px;'>
                                                        <ul id='divHeaderMenu' >
                                                            $LiTagString$
                                                        </ul>
                                                    </div>
                                                 <div class='whTitle' style='float: right;padding-top:5px; padding-right:5px;'>$WareHouseInfo$</div>
                                                </div>
                                                 </div>
                                                 <div id='MainTabsParent' style='padding-bottom: 1px; clear: both;'>
                                                    <div id='MainTabs'>
                                                        <ul></ul>
                                                    </div>
                                                </div>";

        /// <summary>
        /// $Style$ follows the fixed padding declaration, so IconStyle should be a CSS declaration
        /// list. For example, "color:red;" yields "float: left; padding-right: 2px;color:red;".
        /// </summary>
        const string MuneItemImgTag = "<span class='$ClassName$' style='float: left; padding-right: 2px;$Style$'></span>";

        /// <summary>
        /// On ready it makes divHeaderMenu a Kendo menu, sizes MainTabsParent now and on every
        /// window resize, and builds the tabs. Activation assumes each panel holds an iframe; a
        /// panel without one makes the handler throw. The iframe's own resize, the frozen jqGrid
        /// top (moved to 45px when under 5px) and the optional tabOnActivate hook are each wrapped
        /// in try/catch, so an error inside the frame doesn't stop tab switching. Closing a tab
        /// blanks and empties the iframe before removing it and its panel, then refreshes the tabs.
        /// </summary>
        const string ScriptBlock = @"<script>
                                                function QtFrameAutoLayout(){
                                                    $('#MainTabsParent').height(Allevik.GetTabsHeight());
                                                    $('#MainTabsParent').width(Allevik.GetTabsWidth());
                                                }
                                                $(window).resize(function () {
                                                    QtFrameAutoLayout();
                                                });
                                                $(document).ready(function() {
                                                    $('#divHeaderMenu').kendoMenu();
                                                    var defaultUrl = '$DefaultAction$';
                                                    var defaultTitle = '$DefaultTitle$';
                                                    //设置tab 的高度，宽度是自适应的
                                                    QtFrameAutoLayout();
                                                    //加载多tab框架
                                                    var tabs = $('#MainTabs').tabs({
                                                        activate: function( event, ui ) {
                                                                var contentWin = $('iframe',ui.newPanel)[0].contentWindow;
                                                                if(contentWin.$){
                                                                    contentWin.$(contentWin.window).trigger('resize');
                                                                   //锁定列，列高问题
                                                                   try {
                                                                            if (contentWin.$(""div[class='frozen-bdiv ui-jqgrid-bdiv']"").length>0) {
                                                                                        var _top = contentWin.$(""div[class='frozen-bdiv ui-jqgrid-bdiv']"")[0].style.top;
                                                                                        var intTop = parseInt(_top.replace('px', ''));
                                                                                        if (intTop< 5) {
                                                                                            contentWin.$(""div[class='frozen-bdiv ui-jqgrid-bdiv']"")[0].style.top = '45px';
                                                                                        }
                                                                            }
                                                                        }
                                                                        catch (e) { 
                                                                        }

                                                                try {
                                                                        if(typeof contentWin.tabOnActivate != 'undefined' && typeof(contentWin.tabOnActivate)=='function')//定义了tabOnActivate则激活时调用
                                                                        {
                                                                            contentWin.tabOnActivate();
                                                                        } 
                                                                    }
                                                                    catch (e) { 
                                                                    }
                                                                }
                                                        }
                                                    });
                                                    tabs.find('.ui-tabs-nav').sortable({
                                                        axis: 'x',
                                                        stop: function () {
                                                            tabs.tabs('refresh');
                                                        }
                                                    });
                                                    if (defaultUrl.length > 0) {
                                                        Allevik.AddTab(defaultTitle, defaultUrl);
                                                    }
                                                    // 注册关闭Tab按钮的事件
                                                    tabs.delegate('span.ui-icon-close', 'click', function () {
                                                        var panelId = $(this).closest('li').remove().attr('aria-labelledby');
                                                        var tabContent = $(""div[aria-labelledby='"" + panelId + ""']"");
                                                        var jframe = $('iframe', tabContent);
                                                        if (jframe.length) {
                                                            
                                                            var frame = jframe[0];
                                                            frame.src = ""about:blank"";
                                                            try {
                                                                $('body',frame.contentWindow.document).append('<input id=""CrashChromeHack"" type=""textbox"">');
                                                                $('#CrashChromeHack',frame.contentWindow.document).focus();
                                                                frame.contentWindow.document.write('');
                                                            }
                                                            catch (e) {

                                                            }
                                                            if (typeof (CollectGarbage) == 'function') {
                                                                CollectGarbage();
                                                            }
                                                            jframe.remove();
                                                        }
                                                        tabContent.remove();
                                                        tabs.tabs('refresh');
                                                    });


                                                    tabs.tabs('option', 'heightStyle', 'fill');
                                                    $('#MainTabs').resizable({
                                                         disabled:'true',
                                                         handles: 's',
                                                         alsoResize: '.ui-tabs-panel'
                                                     });
                                                });
                                            </script>";

        /// <summary>
        /// DefaultAction lands inside a single-quoted script literal, so it must not contain a
        /// single quote. If it is null, Replace drops the placeholder, defaultUrl becomes '', and
        /// no default tab opens.
        /// </summary>
        public static HtmlString QtFrameBody(this IHtmlHelper htmlHelper, QtFrameParameter para) {
            string content = BuildBody(para);

            return new HtmlString(content + ScriptBlock.Replace("$DefaultAction$", para.DefaultAction).Replace("$DefaultTitle$", C.R(para.DefaultTitle)));
        }

        /// <summary>
        /// Menu items are rendered first and the quick-search box last, so the search box ends up
        /// rightmost in the header list. MenuItemList must not be null, or the foreach throws.
        /// </summary>
        private static string BuildBody(QtFrameParameter para) {
            StringBuilder sb = new StringBuilder();

            StringBuilder sbLiTag = new StringBuilder();

            foreach (var menu in para.MenuItemList) {
                sbLiTag.Append(CreateLiTag(menu));
            }
            // The search box appears only when both actions are non-empty; either one null or
            // empty skips it entirely.
            if (!string.IsNullOrEmpty(para.QuickSerachSelectAction) && !string.IsNullOrEmpty(para.QuickSerachAction)) {
                // The id is fixed, so only one frame per page can carry this box. The select
                // option receives QuickSerachSelectAction as script text, and the change handler
                // empties the box after each pick.
                AutoComplateParams quickSerachParams = new AutoComplateParams() {
                    Id = "txtQuickNavigation", //暂时写死 全局
                    SourceUrl = para.QuickSerachAction,
                    OtherOption = new Dictionary<string, object>()
                        {
                        {"select",para.QuickSerachSelectAction },
                        {"change","function(e){this.value('');}" },
                        }
                };
                // The helper is called as a static method with a null IHtmlHelper. The -4px top
                // margin lines the input up with the neighbouring menu entries.
                sbLiTag.Append("<li style=\"margin-top: -4px;\">" + QtTextInput.QtAutoComplate((IHtmlHelper)null, quickSerachParams, new Dictionary<string, string>() {
                    {"placeholder",C.R("按单号查询")},
                }) + "</li>");

            }

            // Logo ends up inside url('...') in a style attribute, so it must not contain quotes.
            // A null Logo or WareHouseInfo simply removes that placeholder.
            sb.Append(BodyContentHtml.Replace("$LiTagString$", sbLiTag.ToString()).Replace("$Logo$", para.Logo).Replace("$WareHouseInfo$", para.WareHouseInfo));


            // This script precedes ScriptBlock in the output, so its ready handler is registered
            // first. The zero-delay timeout pushes InitTabMenu to a later task, after the tabs
            // have been set up.
            sb.Append(@"<script>$(document).ready(function() {setTimeout(function() {Allevik.InitTabMenu();}, 0);});</script>");

            return sb.ToString();
        }

        /// <summary>
        /// Recurses with CreateLiTag, one nested ul per tree level. The caller checks that
        /// ChildMenuItems is non-empty first. A menu item that appears among its own descendants
        /// would recurse without end.
        /// </summary>
        private static string CreateUlTag(MenuItem menuItem) {
            StringBuilder sb = new StringBuilder();
            sb.Append("<ul>");
            foreach (var menu in menuItem.ChildMenuItems) {
                sb.Append(CreateLiTag(menu));
            }
            sb.Append("</ul>");
            return sb.ToString();
        }

        /// <summary>
        /// Url picks one of three forms. An empty Url gives a container entry, which may carry a
        /// ChildMenuItems submenu, a ChildMenuByHtml submenu or both. A Url containing "javascript"
        /// in any letter case becomes the onclick as is; "/Report/JavaScriptHelp" would also match.
        /// Any other Url opens a tab. Entries with a Url never render children.
        /// </summary>
        private static string CreateLiTag(MenuItem menuItem) {
            StringBuilder sb = new StringBuilder();
            if (string.IsNullOrEmpty(menuItem.Url)) {
                sb.Append("<li>" + GetMenuIconHtml(menuItem) + C.R(menuItem.MenuText) + (menuItem.ChildMenuItems == null || menuItem.ChildMenuItems.Count <= 0 ? "" : CreateUlTag(menuItem)) + (string.IsNullOrEmpty(menuItem.ChildMenuByHtml) ? "" : CreateCustomTag(menuItem)) + "</li>");
            }
            else if (menuItem.Url.ToLower().Contains("javascript")) {
                sb.Append("<li onclick=\"" + menuItem.Url + "\">" + GetMenuIconHtml(menuItem) + C.R(menuItem.MenuText) + "</li>");
            }
            else {
                // For example, Url "/Order/Index" with a null OPEN_TARGET yields onclick
                // "javascript:Allevik.AddTab('<text>','/Order/Index',null,null,null,null,'')",
                // because null concatenates as empty. The text and Url sit in single-quoted
                // literals, so they must not contain single quotes.
                sb.Append("<li onclick=\"javascript:Allevik.AddTab('" + C.R(menuItem.MenuText) + "','" + menuItem.Url + "',null,null,null,null,'" + menuItem.OPEN_TARGET + "')\">" + GetMenuIconHtml(menuItem) + C.R(menuItem.MenuText) + "</li>");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns "" unless IconClass or IconStyle is non-empty. A missing half becomes empty:
        /// IconClass "k-icon" with a null IconStyle gives class='k-icon' and only the fixed style.
        /// </summary>
        private static string GetMenuIconHtml(MenuItem menuItem) {
            string htmlString = "";
            if (!string.IsNullOrEmpty(menuItem.IconClass) || !String.IsNullOrEmpty(menuItem.IconStyle)) {
                htmlString = MuneItemImgTag.Replace("$ClassName$", menuItem.IconClass ?? "").Replace("$Style$", menuItem.IconStyle ?? "");
            }

            return htmlString;
        }

        /// <summary>
        /// ChildMenuByHtml is inserted as raw markup. It follows any ChildMenuItems submenu, so an
        /// entry with both gets two sibling ul elements.
        /// </summary>
        private static string CreateCustomTag(MenuItem menuItem) {
            return "<ul><li>" + menuItem.ChildMenuByHtml + "</li></ul>";
        }
    }

    /// <summary>
    /// Only MenuItemList is required. A null string property removes its placeholder, and quick
    /// search needs both QuickSerach properties.
    /// </summary>
    public class QtFrameParameter {
        public List<MenuItem> MenuItemList { get; set; }

        public string Logo { get; set; }
        public string DefaultAction { get; set; }
        public string DefaultTitle { get; set; }
        public string QuickSerachAction { get; set; }
        public string QuickSerachSelectAction { get; set; }
        public string WareHouseInfo { get; set; }
    }

    /// <summary>
    /// Forms a tree through ChildMenuItems. OPEN_TARGET is passed only for entries whose Url opens
    /// a tab, and ChildMenuItems and ChildMenuByHtml are rendered only when Url is empty.
    /// </summary>
    public class MenuItem {
        public string MenuText { get; set; }
        public string IconClass { get; set; }
        public string IconStyle { get; set; }
        public string Url { get; set; }

        public string OPEN_TARGET { get; set; }
        public List<MenuItem> ChildMenuItems { get; set; }
        public string ChildMenuByHtml { get; set; }
    }
}
