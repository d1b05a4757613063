/*
 * Drives the example web host through HttpClient, calls the framework's Razor helpers directly,
 * and matches fragments of the HTML, JSON and SQL they produce. Login posts to /Login and returns
 * a client whose later requests are expected to run as that user. As runs code on a pool thread
 * after storing a user and a language there, so helpers that read the current user or language see
 * them. Several tests write UDF, button, role and format settings into tenant "1"'s caches and
 * clear only some of them afterwards, so what one test leaves there can reach another test of this
 * class.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Allevik.Example.Models;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.WebUI
{
    /// <summary>
    /// The Razor helpers in the example's view (Views/Home/Form.cshtml), rule sets, labels, UDF settings and the UDF controller.
    /// One class: the tests share tenant "1"'s UDF caches.
    /// </summary>
    public class WebUITests
    {
        /// <summary>
        /// Used as the TypeName or TYPENAME of every UDF setting below, so those settings apply to
        /// DemoItem's form.
        /// </summary>
        private static readonly string DemoItemType = Base.GetShortAssemblyQualifiedName(typeof(DemoItem));

        private static HttpClient Login(string user)
        {
            // The login reply is awaited but not checked. A failed login shows up only later, as a
            // page without the expected content.
            var c = ExampleHost.Client();
            c.PostAsync("/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "userName", user }, { "password", "x" } })).Wait();
            return c;
        }

        /// <summary>
        /// Blocks on .Result and reads the body whatever the status code is; Post does the same and
        /// parses the body as a JSON object.
        /// </summary>
        private static string Get(HttpClient c, string url) => c.GetAsync(url).Result.Content.ReadAsStringAsync().Result;

        private static JObject Post(HttpClient c, string url, Dictionary<string, string> form) => JObject.Parse(c.PostAsync(url, new FormUrlEncodedContent(form)).Result.Content.ReadAsStringAsync().Result);

        /// <summary>
        /// Runs f in its own call context as the given user (of tenant "1") and language.
        /// </summary>
        private static T As<T>(DTO_LOGIN_USER_INFO user, string lang, Func<T> f) => Task.Run(() =>
        {
            // The user is stored under key "LU", where the tests expect the framework to find the
            // current user. A null user stores nothing, and f runs with the language only. .Result
            // blocks until f returns and passes its result back, or an AggregateException if it
            // throws.
            if (user != null) PerRequestData.SetValue("LU", user);
            UserContext.SetUserLanguages(lang);
            return f();
        }).Result;

        [Fact]
        public void EditFormRendersLabelsValidationDecimalsAndTheFormAction()
        {
            // Without an id the page is an add form posting to /Home/Add; with id=3 it becomes an
            // edit form with a hidden ID and the stored values.
            var c = Login("formuser");
            var add = Get(c, "/Home/Form");
            Assert.Contains("<form action=\"/Home/Add\" id=\"demoForm\"", add);
            Assert.Contains("<li propName=\"NAME\" class=\"\" cnName=\"名称\" style=\"\"><span id='lbl_NAME' class='requird-laber'>名称:</span><input type=\"text\" id=\"NAME\" name=\"NAME\" value=\"\"", add);
            Assert.Contains("required  maxlength='50'", add);
            // QTY's numeric box is expected with 0 decimals and a range of 0 to 99999999, PRICE's
            // with 3 decimals.
            Assert.Contains("$('#QTY').kendoNumericTextBox({format: 'n0',decimals:0,min:0,max:99999999});", add);
            Assert.Contains("$('#PRICE').kendoNumericTextBox({format: 'n3',decimals:3", add);
            Assert.Contains("<option value=\"N\">新建</option><option value=\"D\">完成</option>", add);
            Assert.Contains("name=\"EMAIL\" value=\"\" autocomplete='off'  class='bigInputbox k-input'  pattern='", add);
            Assert.Contains("srcGroupName=\"价格\"", add);
            Assert.Contains("<span id='lbl_REMARK' class='requird-laber'>备注:</span><input type=\"text\" id=\"REMARK\"", add);
            Assert.Contains("<table class=\"RuleContainer\" id=\"rules\">", add);
            // The rule field list puts the four fields shown by their own names before the two
            // shown by their labels.
            Assert.Contains("<option value=\"EMAIL\">EMAIL</option><option value=\"PRICE\">PRICE</option><option value=\"QTY\">QTY</option><option value=\"STATUS\">STATUS</option><option value=\"NAME\">名称</option><option value=\"REMARK\">备注</option>", add);
            // STATUS is the one drop-down field, listed with a trailing comma.
            Assert.Contains("<input type=\"hidden\" name=\"PropType_DropDown\" value=\"STATUS,\" />", add);

            var edit = Get(c, "/Home/Form?id=3");
            Assert.Contains("<form action=\"/Home/Edit\" id=\"demoForm\"", edit);
            Assert.Contains("<input type='hidden' name='ID' id='ID' value='3'/>", edit);
            Assert.Contains("name=\"NAME\" value=\"Item 3\"", edit);

            // The helper comes straight from the host's services, without a view context. Only the
            // first tab gets class active, and only a tab with OnClick gets an onclick attribute.
            var tabs = ExampleHost.App.Services.GetRequiredService<IHtmlHelper>().QtEditFormTabs(new QtFormTabsParameter
            {
                TabsId = "tabs", T = typeof(DemoItemDto),
                TabsParameters = new List<QtFormTabOneParameter> { new QtFormTabOneParameter { ContentId = "tabMain", Text = "Main" }, new QtFormTabOneParameter { ContentId = "tabLines", Text = "Lines", OnClick = "show()" } }
            }).ToString();
            Assert.StartsWith("<ul id = 'tabs' class='nav nav-tabs my-nav-tabs'><li class='active'><a href = '#tabMain' data-toggle='tab' >Main</a></li><li ><a href = '#tabLines' data-toggle='tab' onclick='show()'>Lines</a></li></ul>", tabs);
            Assert.Contains("Allevik.FixPosition('tabs');", tabs);

            // ToValidate gives one message per failing field, in this order: NAME has 51
            // characters against a limit of 50, STATUS X is not one of the options, EMAIL fails
            // the pattern, and REMARK, left null, is required.
            Assert.Equal("NAME:长度不能超过50个.;STATUS:X不存在,值必须为新建,完成等.;EMAIL:邮箱格式错误;REMARK:不能为空",
                string.Join(";", new DemoItemDto { NAME = new string('x', 51), STATUS = "X", EMAIL = "bad" }.ToValidate().Validators.Select(v => v.Field + ":" + v.ErrorMessage)));

            // An inner form of a DTO that leaves out DemoItem's NAME and QTY: it posts to the edit action, its status bar gets the entity key.
            var inner = ExampleHost.App.Services.GetRequiredService<IHtmlHelper>();
            ((IViewContextAware)inner).Contextualize(new ViewContext { ViewData = new ViewDataDictionary<InnerItemDto>(new EmptyModelMetadataProvider(), new ModelStateDictionary()) { Model = new InnerItemDto { ID = 5 } } });
            var form = inner.QtEditForm(new QtFormParameter { T = typeof(InnerItemDto), FormId = "inner", AddAction = "/Home/Add", EditAction = "/Home/Edit" }).ToString();
            Assert.Contains("<form action=\"/Home/Edit\" id=\"inner\"", form);
            Assert.Contains("<p>key 5<br />", form);
        }

        /// <summary>
        /// Maps the DTO to DemoItem in DemoDb as an inner form. Because it implements
        /// IConvertStatus and StatusBarConvertClass names its own type, it supplies the status-bar
        /// lines for its ID field itself.
        /// </summary>
        [UdfInnerForm, OraModel(typeof(DemoItem), typeof(DemoDb))]
        public class InnerItemDto : IConvertStatus
        {
            [DTOEdit("", CType = DTOEditAttribute.ControlType.StatusBar, StatusBarConvertClass = typeof(InnerItemDto))]
            public int ID { get; set; }

            /// <summary>
            /// Returns one status line, "key " followed by the key values joined by |, which
            /// renders as key 5 for ID 5.
            /// </summary>
            public List<QtBar.StatusBarPara> GetStatusBarParas(string statusType, params object[] keyValue) => new List<QtBar.StatusBarPara> { new QtBar.StatusBarPara { status = "key " + string.Join("|", keyValue) } };
        }

        [Fact]
        public void ButtonGroupFollowsTheRolesAndUdfButtonsCarryTheEntityKey()
        {
            // A user with no button roles gets a form without the save button.
            Assert.DoesNotContain("btnSave", Get(Login("norole"), "/Home/Form?id=3"));

            var c = Login("roleuser");
            // The roles are set after the login and before the page request that is expected to
            // read them for roleuser of tenant "1".
            new DTO_LOGIN_USER_INFO { TTID = "1", UserID = "roleuser", UserInfoId = 1 }.SetListButtonRoles(new[] { "btnSave", "btnPrint" }
                .Select(n => new ButtonRole { SysID = "demo", ControllerName = "Home", ViewName = "Form", Name = n }).ToList());
            // A UDF button in the tenant's cache for DemoItem adds btnPrint. Its onclick calls job
            // J with the entity key 3, taken from the id in the URL.
            CacheManager.GetCache().Set("1_UdfButton", new List<UdfButton> { new UdfButton { Name = "btnPrint", Text = "Print", InvokeType = "JOB", JobClass = "J", SysID = "demo", TypeName = DemoItemType } }, DateTime.Now.AddHours(1));
            var html = Get(c, "/Home/Form?id=3");
            Assert.Contains("<div id='buttonGroupDiv' style='position:absolute;text-align: right;z-index: 2;right:0px'><button  id='btnSave' name='btnSave' type='button' accesskey=''  class='k-primary' >保存</button><button  id='btnClose' name='btnClose' type='button' accesskey=''   >关闭</button>"
                + "<button  id='btnPrint' name='btnPrint' type='button' onclick='Allevik.CallJobFromForm(\"btnPrint\",\"J\",\"3\")' >Print</button></div>", html);
            Assert.Contains("Allevik.FixPosition('buttonGroupDiv');", html);
        }

        [Fact]
        public void ShellTreeImportStatusAndAuditWidgetsRender()
        {
            var h = ExampleHost.App.Services.GetRequiredService<IHtmlHelper>();
            // A menu item with children renders as a nested list, and a leaf renders as an li
            // whose click opens a tab with the leaf's text and Url.
            var frame = h.QtFrameBody(new QtFrameParameter
            {
                Logo = "/logo.png", DefaultAction = "/Home/Form", DefaultTitle = "备注", QuickSerachAction = "/Find", QuickSerachSelectAction = "onPick",
                MenuItemList = new List<MenuItem> { new MenuItem { MenuText = "Orders", ChildMenuItems = new List<MenuItem> { new MenuItem { MenuText = "List", Url = "/Order/List" } } } }
            }).ToString();
            Assert.Contains("<li>Orders<ul><li onclick=\"javascript:Allevik.AddTab('List','/Order/List',null,null,null,null,'')\">List</li></ul></li>", frame);
            Assert.Contains("<li style=\"margin-top: -4px;\"><input id=\"txtQuickNavigation\"", frame);
            Assert.Contains("var defaultUrl = '/Home/Form';", frame);
            Assert.Contains("var defaultTitle = '备注';", frame);

            // The quote in the group name comes out as &#39; inside the single-quoted value
            // attribute.
            var saved = h.QtRuleSetting(new RuleSetParams { T = typeof(DemoItemDto), ID = "saved", DefaultValues = new List<RuleSetValue> { new RuleSetValue { Group = "a'b", FiledValue = "NAME", Op = "==", Val = "x" } } }).ToString();
            Assert.Contains("value='a&#39;b'", saved);

            var tree = h.QtTreeview("menuTree", "[{id:'1',text:'Root'}]").ToString();
            Assert.StartsWith("<div id='menuTree'></div><script>$(function () {$(\"#menuTree\").kendoTreeView({checkboxes: {checkChildren: true},dataSource: [{id:'1',text:'Root'}]});});function findCheck", tree);

            var import = h.QtImportFile(new ImportParams { T = typeof(DemoItemDto), ImportId = "imp", SaveAction = "/Home/Import" }).ToString();
            Assert.Contains("<input name=\"files\" id=\"filesimp\" type=\"file\" />", import);
            Assert.Contains("Allevik.InitImport('imp','/Home/Import','Allevik.Example.Models.DemoItemDto,Allevik.Example');", import);

            // The default text goes into the page as text, in the value and in the options alike.
            var auto = h.QtAutoComplate(new QtTextInput.AutoComplateParams { Id = "firm", DefaultText = "R&D <Ltd>" }).ToString();
            Assert.Contains("value=\"R&amp;D &lt;Ltd&gt;\"", auto);
            Assert.DoesNotContain("<Ltd>", auto);

            // The first status has a showdate, so it is drawn lit, with its date and time split by
            // <br /> and the time given with seconds. The second has no showdate and shows its
            // status only. The hidden ST input carries the current value D.
            var bar = h.QtStatusBar("ST", "D", new List<QtBar.StatusBarPara> { new QtBar.StatusBarPara { status = "新建", date = "2024-01-02 10:00", showdate = "2024-01-02 10:00" }, new QtBar.StatusBarPara { status = "完成", date = "2024-01-01" } }).ToString();
            Assert.StartsWith("<div title=\"\" class=\"img_bar_line_light\"><i></i><p>新建<br />2024-01-02<br />10:00:00</p></div><div class=\"img_bar_line\"><i></i><p>完成</p></div><input type=\"hidden\" name=\"ST\" id=\"ST\" value=\"D\" />", bar);
            Assert.Contains("kendoProgressBar({", h.QtProgressBar("pb", "percent", 40).ToString());

            // The auditor's app list includes SysID audit. The widget renders its source URL for
            // that user and renders as an empty string when no user is set.
            var auditor = new DTO_LOGIN_USER_INFO { TTID = "1", UserID = "auditor", ListApps = new List<DTO_EX_SYS_INFO> { new DTO_EX_SYS_INFO { SysID = "audit" } } };
            Assert.Contains("url: '/Home/Audit'", As(auditor, "zh-cn", () => h.QtAuditWidget(new AuditWidgetParamters { SourceUrl = "/Home/Audit" }).ToString()));
            Assert.Equal("", As(null, "zh-cn", () => h.QtAuditWidget(new AuditWidgetParamters { SourceUrl = "/Home/Audit" }).ToString()));
            var at = new DateTime(2024, 1, 2, 3, 4, 0);
            // Four log rows. u1's three rows share one time, so they form one detail, split into
            // lines per table and key. NAME is shown by its label and QTY by its name, and a
            // missing old or new value leaves that side empty. u2's SQL row has no property, so
            // the statement DELETE stands as the new value.
            var audit = new AuditWidgetResult(new List<Allevik.FrameWorkCore.Audit.Model.GetAuditLogDto>
            {
                new Allevik.FrameWorkCore.Audit.Model.GetAuditLogDto { UserId = "u1", CreatedDate = at, TableName = "DEMO_ITEM", PrimaryKey = "1", PropertyName = "NAME", OldValueFormatted = "a", NewValueFormatted = "b" },
                new Allevik.FrameWorkCore.Audit.Model.GetAuditLogDto { UserId = "u1", CreatedDate = at, TableName = "DEMO_ITEM", PrimaryKey = "1", PropertyName = "QTY", NewValueFormatted = "2" },
                new Allevik.FrameWorkCore.Audit.Model.GetAuditLogDto { UserId = "u1", CreatedDate = at, TableName = "DEMO_ITEM", PrimaryKey = "2", PropertyName = "NAME" },
                new Allevik.FrameWorkCore.Audit.Model.GetAuditLogDto { UserId = "u2", CreatedDate = at, IsSql = 1, Sql = "DELETE", TableName = "DEMO_ITEM", PrimaryKey = "1" }
            });
            Assert.Equal(new[] { "u1:2024-01-02 03:04:DEMO_ITEM 1 名称 a->b,QTY ->2|DEMO_ITEM 2 名称 ->", "u2:2024-01-02 03:04:DEMO_ITEM 1  ->DELETE" },
                audit.Details.Select(d => d.UserId + ":" + d.CreatedDate + ":" + string.Join("|", d.Lines.Select(l => l.TableName + " " + l.PrimaryKey + " " + string.Join(",", l.ListContent.Select(x => x.PropertyName + " " + x.OldValue + "->" + x.NewValue))))));
        }

        [Theory]
        [InlineData("zh-cn")]
        [InlineData("en-us")]
        public void LoadJsAndCssByCultureListsTheIncludesOfTheLanguage(string lang)
        {
            // A bare ActionContext is enough. The output depends on the language set through As
            // and on the version string 7, which is appended as ?t=7 to every file.
            var ctx = new Microsoft.AspNetCore.Mvc.ActionContext(new Microsoft.AspNetCore.Http.DefaultHttpContext(), new Microsoft.AspNetCore.Routing.RouteData(), new Microsoft.AspNetCore.Mvc.Abstractions.ActionDescriptor());
            // Only en-us adds the English extension stylesheet, which comes between the two CSS
            // links and the scripts.
            var en = lang == "en-us" ? new[] { "<link href='/Content/theme/allevik.framework.extend.en.css?t=7'rel='stylesheet' />" } : new string[0];
            Assert.Equal(new[] { "<link href='/Content/theme/gray/Allevik.FrameWorkCore.WebUI.css?t=7' rel='stylesheet' />", "<link href='/Content/theme/Allevik.FrameWork.Extend.css?t=7' rel='stylesheet' />" }
                .Concat(en).Concat(new[] { "config", "i18n." + lang, "Extend", "WebUI" }.Select(js => "<script src='/Content/js/Allevik.FrameWorkCore." + js + ".js?t=7'></script>")),
                As(null, lang, () => Base.LoadJsAndCssByCulture(ctx, "7")).Split(Environment.NewLine));
        }

        /// <summary>
        /// Four rows with both statuses, a null NAME in row 4, and QTY values 1, 3, 5 and 2, so
        /// each rule case selects a different subset.
        /// </summary>
        private static readonly List<DemoItemDto> RuleRows = new List<DemoItemDto>
        {
            new DemoItemDto { ID = 1, NAME = "abc", QTY = 1, STATUS = "N" }, new DemoItemDto { ID = 2, NAME = "bcd", QTY = 3, STATUS = "D" },
            new DemoItemDto { ID = 3, NAME = "xyz", QTY = 5, STATUS = "D" }, new DemoItemDto { ID = 4, NAME = null, QTY = 2, STATUS = "N" }
        };

        /// <summary>
        /// One rule set, its three translations: the Dynamic LINQ predicate, the DataTable filter, and the SQL WHERE that the host's
        /// /Home/Rules answers for the posted "rulesValue" (RuleSetValueBinder), run on MariaDB.
        /// </summary>
        [Theory]
        [InlineData("[{'FiledValue':'NAME','Op':'⊂','Val':'b'},{'Logic':'and','FiledValue':'QTY','Op':'≥','Val':'2'}]", "2")]
        [InlineData("[{'SortId':1,'FiledValue':'QTY','Op':'in','Val':'1,5'},{'SortId':2,'Logic':'and','FiledValue':'STATUS','Op':'==','Val':'完成'}]", "3")]
        [InlineData("[{'FiledValue':'NAME','Op':'⊄','Val':'b'}]", "3,4")]
        [InlineData("[{'FiledValue':'NAME','Op':'⊂','Val':'y'},{'Logic':'Or','FiledValue':'STATUS','Op':'ni','Val':'完成'}]", "1,3,4")]
        [InlineData("[{'FiledValue':'NAME','Op':'==','Val':'x\\'y'}]", "")]
        [InlineData("[{'FiledValue':'QTY','Op':'==','Val':'2 or 3'}]", null)]
        public void RuleSetSelectsTheSameRowsAsLinqDataTableAndSql(string rules, string ids)
        {
            // Every call deserializes the rules anew, so each translation gets its own list.
            Func<List<RuleSetValue>> read = () => JsonConvert.DeserializeObject<List<RuleSetValue>>(rules);
            if (ids == null)
            {
                // A number field takes a number alone.
                Assert.Equal("rule val '2 or 3' set error", Assert.Throws<Exception>(() => QtRuleSet.BuildSqlWhereByRuleForDB(read(), typeof(DemoItemDto))).Message);
                return;
            }
            // Case 1, NAME contains b and QTY ≥ 2, keeps only row 2. In case 2, the STATUS option
            // text is compared as its value D, and QTY in 1,5 together with D gives row 3. Case 3,
            // not containing b, also keeps row 4, whose NAME is null. Case 4 ORs 'contains y' (row
            // 3) with 'STATUS not D' (rows 1 and 4). A value with a quote matches no row, so the
            // expected id list is empty.
            var linq = QtRuleSet.BuildSqlWhereByRule(read(), typeof(DemoItemDto)).ToString();
            // Dynamic LINQ runs the predicate string over the in-memory rows.
            Assert.Equal(ids, string.Join(",", RuleRows.AsQueryable().Where(linq).Select(r => r.ID)));

            var table = QtRuleSet.BuildDataTableByList(RuleRows);
            // Row 2's DataTable row starts with ID 2, NAME bcd, QTY 3, a fourth column holding 0,
            // and STATUS D.
            Assert.Equal("2,bcd,3,0,D", string.Join(",", QtRuleSet.BuildDataTableByObject(RuleRows[1], typeof(DemoItemDto)).Rows[0].ItemArray.Take(5)));
            // DataTable.Select takes the filter expression; the matched IDs are sorted before they
            // are compared.
            Assert.Equal(ids, string.Join(",", table.Select(QtRuleSet.BuildSqlWhereByRuleForDataTable(read(), typeof(DemoItemDto))).Select(r => (int)r["ID"]).OrderBy(i => i)));

            // The posted rules go through the host's binder, and the answer is the SQL WHERE text
            // that is run below.
            var where = Login("ruleuser").PostAsync("/Home/Rules", new FormUrlEncodedContent(new Dictionary<string, string> { { "rulesValue", JsonConvert.SerializeObject(read()) } })).Result.Content.ReadAsStringAsync().Result;
            using (var db = new DemoDb())
            {
                // CREATE IF NOT EXISTS and REPLACE INTO, keyed by ID, let every case and run seed
                // the same four rows again.
                db.Database.ExecuteSqlRaw("CREATE TABLE IF NOT EXISTS RULE_ITEM (ID INT PRIMARY KEY, NAME VARCHAR(50), QTY INT, STATUS VARCHAR(10))");
                foreach (var r in RuleRows)
                    db.Database.ExecuteSqlRaw("REPLACE INTO RULE_ITEM (ID, NAME, QTY, STATUS) VALUES ({0}, {1}, {2}, {3})", r.ID, r.NAME, r.QTY, r.STATUS);
                // The WHERE text is concatenated into the query. SqlQueryRaw<int> reads a single
                // column named Value, hence the alias.
                Assert.Equal(ids, string.Join(",", db.Database.SqlQueryRaw<int>("SELECT ID AS Value FROM RULE_ITEM WHERE " + where + " ORDER BY ID").ToList()));
            }
        }

        /// <summary>
        /// The host's Initlize registers the labels (GlobalStart.RegSomthing): looked up by the user's language, ignoring the key's case,
        /// from the local map or from the cache's copy; an unknown key gives itself, or null when asked so.
        /// </summary>
        [Fact]
        public void LabelsAreLookedUpInTheUsersLanguage()
        {
            // Reads App only to make sure the host has started before any lookup.
            _ = ExampleHost.App;
            // C.R ignores the key's case and gives an unknown key back as itself. GetResourceName
            // with true as its second flag gives null for an unknown key instead, and C.R(null)
            // gives an empty string.
            Assert.Equal(new[] { "名称", "名称", "NoSuchKey", null, "" }, As(null, "zh-cn", () => new[] { C.R("name"), CacheResources.GetResourceName("Name", true, true),
                C.R("NoSuchKey"), CacheResources.GetResourceName("NoSuchKey", false, true), C.R(null) }));
            Assert.Equal(new[] { "Remark", "Remark" }, As(null, "en-US", () => new[] { C.R("REMARK"), C.R("remark", true) }));
            string cached = null;
            // The lookup with both flags false is retried up to 50 times, 100 ms apart, until it
            // gives a value.
            for (var i = 0; i < 50 && cached == null; i++, System.Threading.Thread.Sleep(100))
                cached = As(null, "en-us", () => CacheResources.GetResourceName("NAME", false, false));
            Assert.Equal("Name", cached);
        }

        /// <summary>
        /// Tenant "1"'s UDF settings change the rendered form (hidden, read-only, required, decimals, an extra field) until cleared;
        /// the query columns merge the user's set with the system's hidden ones; menu buttons are kept per tenant.
        /// </summary>
        [Fact]
        public void UdfSettingsCachesShapeTheFormAndTheQueryColumns()
        {
            var c = Login("udfuser");
            // ROLE_IDS * applies the edit settings to every role. EMAIL is hidden, QTY is
            // read-only, PRICE is required with IsRequired 2, and QTY, PRICE and STATUS get
            // groups.
            UdfDisplayForEditSet.SetUdfEditInCache(new List<UdfDisplayForEditSet> { new UdfDisplayForEditSet { TTID = "1", TYPENAME = DemoItemType, ROLE_IDS = "*", ListUdfEdit = new List<UdfDisplayForEdit> {
                new UdfDisplayForEdit { TypeName = DemoItemType, PropName = "EMAIL", IsHidden = 1 }, new UdfDisplayForEdit { TypeName = DemoItemType, PropName = "QTY", IsReadonly = 1, GroupName = "基本信息" },
                new UdfDisplayForEdit { TypeName = DemoItemType, PropName = "PRICE", IsRequired = 2, GroupName = "价格" }, new UdfDisplayForEdit { TypeName = DemoItemType, PropName = "STATUS", GroupName = "其他" } } } });
            // The tenant's format for column QTY of system demo sets 2 decimals instead of the 0
            // the plain form shows.
            UdfSysFormatSet.SetUdfSysFormatInCache("1", new Sys_FormatModel { SYS_ID = "demo", FORMAT_COLUMN_NAME = "QTY", COL_FORMAT = "2" });
            // Adds a UDF field COLOR with data type 0. The form renders it with its label and
            // binds its value to ListUdfRecords[0].RecordValue.
            CacheManager.GetCache().Set("1_UdfSet", new List<UdfRecordSet> { new UdfRecordSet { TTID = "1", TypeName = DemoItemType, ListLine = new List<UdfRecordSetLine> {
                new UdfRecordSetLine { TTID = "1", TypeName = DemoItemType, Name = "COLOR", DisplayName = "颜色", DataType = 0 } } } }, DateTime.Now.AddHours(1));
            string html;
            // The caches are cleared in finally, so a failed request still leaves no settings
            // behind to shape the forms that other tests render.
            try
            {
                html = Get(c, "/Home/Form?id=3");
            }
            finally
            {
                UdfDisplayForEditSet.ClearUdfEditInCache("1", DemoItemType);
                UdfSysFormatSet.ClearUdfSysFormatInCache("1", "demo", "QTY");
                CacheManager.GetCache().Remove("1_UdfSet");
            }
            Assert.Contains("<ul class='qt-groupInfo' style='display:none'><li propName=\"EMAIL\"", html);
            Assert.Contains("name=\"QTY\" readonly='readonly'  value=\"2\"", html);
            Assert.Contains("format: 'n2',decimals:2", html);
            Assert.Contains("<span id='lbl_PRICE'  class='requird-laber' >PRICE:</span><input type=\"text\" id=\"PRICE\" name=\"PRICE\"  required='required' ManualRequired='true' ", html);
            Assert.Contains("srcGroupName=\"自定义\"", html);
            Assert.Contains("srcGroupName=\"其他\"", html);
            Assert.Contains("<li propName=\"COLOR\" class=\"\" cnName=\"颜色\" style=\"\">", html);
            Assert.Contains("name=\"ListUdfRecords[0].RecordValue\"", html);
            // Once the caches are cleared, the same page goes back to 0 decimals for QTY.
            Assert.Contains("format: 'n0',decimals:0", Get(c, "/Home/Form?id=3"));

            // Three query layouts for DemoQuery: a personal one (USE_TYPE 1) for queryuser, a role
            // layout (USE_TYPE 2) for roles 12 and 3, and one for every role. The every-role
            // layout hides QTY and lists PRICE.
            UdfDisplayForQuerySet.SetUdfQueryInCache(new List<UdfDisplayForQuerySet>
            {
                new UdfDisplayForQuerySet { TTID = "1", TYPENAME = "DemoQuery", GUID = "p", USE_TYPE = 1, USER_ID = "queryuser", ListUdfQuery = new List<UdfDisplayForQuery> { new UdfDisplayForQuery { PropName = "NAME" }, new UdfDisplayForQuery { PropName = "QTY" } } },
                new UdfDisplayForQuerySet { TTID = "1", TYPENAME = "DemoQuery", GUID = "r", USE_TYPE = 2, ROLE_IDS = "12,3", ListUdfQuery = new List<UdfDisplayForQuery> { new UdfDisplayForQuery { PropName = "NAME" }, new UdfDisplayForQuery { PropName = "QTY" } } },
                new UdfDisplayForQuerySet { TTID = "1", TYPENAME = "DemoQuery", GUID = "s", USE_TYPE = 2, ROLE_IDS = "*", ListUdfQuery = new List<UdfDisplayForQuery> { new UdfDisplayForQuery { PropName = "QTY", IsHidden = 1 }, new UdfDisplayForQuery { PropName = "PRICE" } } }
            });
            // A column the system hides is hidden once, over the personal or the role's layout; a role id matches only a whole id of the list.
            Func<string, string, string> columns = (u, role) => As(new DTO_LOGIN_USER_INFO { TTID = "1", UserID = u, Default_RoleID = role }, "zh-cn", () => string.Join(",", UdfDisplayForQuerySet.GetUdfQueryInCache("DemoQuery").Select(q => q.PropName + q.IsHidden)));
            // queryuser gets the personal layout with QTY hidden by the every-role set. A second
            // call gives the same result, so the hiding does not add up over calls.
            Assert.Equal(new[] { "NAME0,QTY1", "NAME0,QTY1" }, new[] { columns("queryuser", null), columns("queryuser", null) });
            // otheruser has no personal layout. With no role or with role 1 the lookup falls to
            // the * set, while role 3 matches the list 12,3; role 1 does not match the 12 in that
            // list.
            Assert.Equal(new[] { "QTY1,PRICE0", "NAME0,QTY1", "QTY1,PRICE0" }, new[] { columns("otheruser", null), columns("otheruser", "3"), columns("otheruser", "1") });
            UdfDisplayForEditSet.SetUdfEditInCache(new List<UdfDisplayForEditSet> { new UdfDisplayForEditSet { TTID = "1", TYPENAME = "RoleQuery", GUID = "r", ROLE_IDS = "12,3" }, new UdfDisplayForEditSet { TTID = "1", TYPENAME = "RoleQuery", GUID = "s", ROLE_IDS = "*" } });
            // Edit settings choose between role sets the same way: role 3 gets set r and role 1
            // gets the * set s.
            Assert.Equal(new[] { "r", "s" }, new[] { "3", "1" }.Select(role => As(new DTO_LOGIN_USER_INFO { TTID = "1", UserID = "otheruser", Default_RoleID = role }, "zh-cn", () => UdfDisplayForEditSet.GetUdfEditSetInCache("RoleQuery").GUID)));
            // With no user, the query layout lookup gives an empty sequence.
            Assert.Equal("", As(null, "zh-cn", () => string.Join(",", UdfDisplayForQuerySet.GetUdfQueryInCache("DemoQuery"))));

            var user = new DTO_LOGIN_USER_INFO { TTID = "1", UserID = "menuuser" };
            // Menu button order is stored and read through As because it is kept per tenant of the
            // current user; with no user the lookup gives null.
            As(user, "zh-cn", () => { MenuButtonSet.SetMenuButtonCache("demo", "demogrid", new List<MenuButtonSort> { new MenuButtonSort { Name = "btnSave", NewSort = 2, IsTop = true } }); return 0; });
            Assert.Equal("btnSave2", As(user, "zh-cn", () => MenuButtonSet.GetMenuButtonCache("demo", "demogrid").Select(m => m.Name + m.NewSort).Single()));
            Assert.Null(As(null, "zh-cn", () => MenuButtonSet.GetMenuButtonCache("demo", "demogrid")));
        }

        /// <summary>
        /// DemoUdfController (UdfController&lt;DemoDb&gt;): search templates keep date ranges as day offsets; CallJob and
        /// CallUdfPrintTemplate reach a CommonUdfButtonJobDLL named by type; CallProc runs a procedure with the key and the user.
        /// </summary>
        [Fact]
        public void UdfControllerKeepsTemplatesAndCallsJobsTemplatesAndProcedures()
        {
            var c = Login("udfcaller");
            // Dates are written as yy/MM/dd with the invariant culture. The range runs from three
            // days ago at 08:00 to today at 18:30.
            Func<DateTime, string> day = d => d.ToString("yy/MM/dd", System.Globalization.CultureInfo.InvariantCulture);
            var range = day(DateTime.Today.AddDays(-3)) + " 08:00~" + day(DateTime.Today) + " 18:30";
            // IsOffset Y makes the controller store the range as day offsets from today,
            // -3T08:00~0T18:30. GetUdfSearchTemplate turns the offsets back into dates of the day
            // it is read, which here gives the original range.
            var saved = Post(c, "/DemoUdf/SaveUdfSearchTemplate", new Dictionary<string, string> { { "GridId", "demogrid" }, { "TemplateName", "last days" }, { "IsOffset", "Y" },
                { "Values[0].Key", "CREATED" }, { "Values[0].Op", "between" }, { "Values[0].Value", range }, { "Values[1].Key", "NAME" }, { "Values[1].Value", "abc" } });
            Assert.True((bool)saved["Flag"]);
            var guid = (string)saved["Msg"]["Guid"];
            var list = JObject.Parse(Get(c, "/DemoUdf/GetUdfSearchTemplateList?gridId=demogrid"))["values"];
            Assert.Equal("last days", (string)list.Single(t => (string)t["Guid"] == guid)["TemplateName"]);
            Assert.Equal(new[] { "-3T08:00~0T18:30", "abc" }, list.Single(t => (string)t["Guid"] == guid)["Values"].Select(v => (string)v["Value"]));
            Assert.Equal(new[] { range, "abc" }, JObject.Parse(Get(c, "/DemoUdf/GetUdfSearchTemplate?guid=" + guid))["values"].Select(v => (string)v["Value"]));
            Assert.True((bool)JObject.Parse(Get(c, "/DemoUdf/DeleteUdfSearchTemplate?guid=" + guid))["Flag"]);
            Assert.DoesNotContain(guid, Get(c, "/DemoUdf/GetUdfSearchTemplateList?gridId=demogrid"));

            var job = typeof(DemoPrintJob).AssemblyQualifiedName;
            // id is a comma-separated key list. DemoPrintJob gets the standard template and the
            // keys, and returns the template text, a colon and the keys joined by |.
            var done = Post(c, "/DemoUdf/CallJob", new Dictionary<string, string> { { "id", "7001,7002" }, { "jobName", job }, { "buttonId", "btnPrint" } });
            Assert.Equal("standard btnPrint:7001|7002", (string)done["Msg"]);
            // A type that is not a CommonUdfButtonJobDLL is refused with Flag false.
            var refused = Post(c, "/DemoUdf/CallJob", new Dictionary<string, string> { { "id", "1" }, { "jobName", typeof(WebUITests).AssemblyQualifiedName } });
            Assert.False((bool)refused["Flag"]);

            // isStatand=Y asks for the standard template. The file name comes back in the
            // filename* parameter of Content-Disposition.
            var file = c.GetAsync("/DemoUdf/CallUdfPrintTemplate?isStatand=Y&buttonId=btnPrint&jobName=" + Uri.EscapeDataString(job)).Result;
            Assert.Equal("standard btnPrint", file.Content.ReadAsStringAsync().Result);
            Assert.Equal("标准模板.frx", file.Content.Headers.ContentDisposition.FileNameStar);
            Assert.Equal("操作失败,错误原因：此打印不支持模板下载！", (string)JObject.Parse(Get(c, "/DemoUdf/CallUdfPrintTemplate?jobName=" + Uri.EscapeDataString(typeof(WebUITests).AssemblyQualifiedName)))["Msg"]);

            using (var db = new DemoDb())
            {
                // The procedure writes the user into NAME for key p_id. Row 7001 is deleted first,
                // so the final check sees this call's write.
                db.Database.ExecuteSqlRaw("CREATE TABLE IF NOT EXISTS DEMO_ITEM (ID INT PRIMARY KEY, NAME VARCHAR(50), QTY INT)");
                db.Database.ExecuteSqlRaw("DELETE FROM DEMO_ITEM WHERE ID = {0}", 7001);
                db.Database.ExecuteSqlRaw("CREATE OR REPLACE PROCEDURE SET_ITEM_NAME(p_id VARCHAR(50), p_user VARCHAR(50)) REPLACE INTO DEMO_ITEM (ID, NAME, QTY) VALUES (p_id, p_user, 0)");
            }
            // @pkid@ and @user@ are filled with the posted id and the logged-in user. A procName
            // carrying a second statement after ; is refused with Flag false.
            Assert.True((bool)Post(c, "/DemoUdf/CallProc", new Dictionary<string, string> { { "id", "7001" }, { "procName", "SET_ITEM_NAME(@pkid@,@user@)" } })["Flag"]);
            Assert.False((bool)Post(c, "/DemoUdf/CallProc", new Dictionary<string, string> { { "id", "7001" }, { "procName", "SET_ITEM_NAME(@pkid@,@user@); SET_ITEM_NAME(7001,'x')" } })["Flag"]);
            using (var db = new DemoDb())
                Assert.Equal("udfcaller", db.DemoItems.AsNoTracking().Single(i => i.ID == 7001).NAME);
        }

        /// <summary>
        /// A print job of the example's UDF buttons: the standard template, as no custom one is set.
        /// </summary>
        public class DemoPrintJob : CommonUdfButtonJobDLL
        {
            /// <summary>
            /// Returns the template's text, a colon and the keys joined by |, e.g. standard
            /// btnPrint:7001|7002.
            /// </summary>
            public override string ExcuteDetail(Stream stream, List<string> listObject, string buttonId) => new StreamReader(stream).ReadToEnd() + ":" + string.Join("|", listObject);

            public override Stream GetCustomTemplate(string buttonId) => null;

            public override Stream GetStatandTemplate(string buttonId) => new MemoryStream(Encoding.UTF8.GetBytes("standard " + buttonId));
        }
    }
}
