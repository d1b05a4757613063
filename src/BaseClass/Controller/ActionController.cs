/*
 * Serves a grid's user-defined features as MVC actions: saving, listing, loading and deleting
 * search filter templates, and running button actions as job classes, print-template downloads or
 * stored procedures. Templates for every grid are kept together as one JSON list under a single
 * cache key, so each save or delete reads the whole list, changes it and writes it back. When a
 * template has IsOffset set to "Y", its date-range values become day offsets from today on save
 * and turn back into dates on load, so the filter's dates move with the current day. Button calls
 * resolve a type by name, or build a CALL statement on a DbContext of type T.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore;
using Allevik.FrameWorkCore.Utility;
using System.Globalization;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.WebUI.UDF;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.EntityFrameworkCore.Storage;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.Cache.Interface;
using Allevik.FrameWorkCore.UserSession;
namespace Allevik.FrameWorkCore.BaseClass.Controller
{
    /// <summary>
    /// 基础Controller类，所有业务Controller从此类出发
    /// </summary>
    [Obsolete("该类应用场景废了，请勿引用")]
    public class QtActionController
    {
    }

    /// <summary>
    /// UDF接口控制器
    /// </summary>
    public class UdfController<T> : BaseController where T : DbContext, new()
    {
        /// <summary>
        /// Shared store for templates; every template method reads and writes the same
        /// "JqGridQueryTemplate" entry in it.
        /// </summary>
        private readonly ICache _cache;
        public UdfController()
        {
            _cache = CacheManager.GetCache();
        }

        /// <summary>
        /// 保存过滤模板
        /// </summary>
        /// <returns></returns>
        public ActionResult SaveUdfSearchTemplate(QtGridUdfSearchTemplate searchTemplate)
        {
            // The template is changed in place before saving, so the cached copy holds relative
            // offsets, and Msg returns the template with its new Guid and converted values.
            EncryptDateTime(searchTemplate);
            SaveSerachTemplate(searchTemplate);
            return Json(new SimpleJsonData() { Flag = true, Msg = searchTemplate });
        }

        /// <summary>
        /// Rewrites each value that looks like a date range (contains both "~" and "/"), and only
        /// when IsOffset is "Y"; other values are left as they are.
        /// </summary>
        public static void EncryptDateTime(QtGridUdfSearchTemplate searchTemplate)
        {
            foreach (var item in searchTemplate.Values)
            {
                if (item.Value != null && item.Value.Contains("~") && item.Value.Contains("/") && searchTemplate.IsOffset == "Y")
                {
                    item.Value = ConvertDateTime2Offset(item.Value);
                }
            }
        }

        /// <summary>
        /// Offset strings contain no "/", so only "~" and the IsOffset flag decide which values are
        /// converted back.
        /// </summary>
        public static void DecryptDateTime(QtGridUdfSearchTemplate searchTemplate)
        {
            foreach (var item in searchTemplate.Values)
            {
                if (item.Value != null && item.Value.Contains("~") && searchTemplate.IsOffset == "Y")
                {
                    item.Value = ConvertOffset2DateTime(item.Value);
                }
            }
        }

        /// <summary>
        /// Each side of "from~to" gets "20" prepended to make a four-digit year, is parsed with the
        /// current culture and becomes whole days from today plus "T" and the time; "*" passes
        /// through. Example: a side three days before today at 08:30 becomes "-3T08:30", and today
        /// at 17:00 becomes "0T17:00".
        /// </summary>
        private static string ConvertDateTime2Offset(string value)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                string[] strDates = value.Split('~');
                string fromDate = strDates[0];
                string toDate = strDates[1];

                sb.Append(fromDate == "*" ? fromDate : Convert.ToDateTime("20" + fromDate).Date.Subtract(DateTime.Today).Days.ToString(CultureInfo.InvariantCulture) + "T" + Convert.ToDateTime("20" + fromDate).ToString("HH:mm"));
                sb.Append("~");
                sb.Append(toDate == "*" ? toDate : Convert.ToDateTime("20" + toDate).Date.Subtract(DateTime.Today).Days.ToString(CultureInfo.InvariantCulture) + "T" + Convert.ToDateTime("20" + toDate).ToString("HH:mm"));
            }
            catch (Exception ex)
            {
                // A parse error or a missing second part is only logged; whatever was appended so
                // far, possibly an empty string, is returned and replaces the value.
                LogEx.LogError(ex);
            }

            return sb.ToString();
        }

        /// <summary>
        /// The number before "T" is added as days to today and formatted as "yy/MM/dd", then a
        /// space and the time after "T" follow. Example: "-3T08:30" becomes the date three days
        /// before today plus " 08:30"; "*" stays "*".
        /// </summary>
        private static string ConvertOffset2DateTime(string value)
        {
            StringBuilder sb = new StringBuilder();

            try
            {
                string[] strDates = value.Split('~');
                string fromDate = strDates[0];
                string toDate = strDates[1];

                sb.Append(fromDate == "*" ? fromDate : DateTime.Today.AddDays(Convert.ToDouble(fromDate.Split('T')[0])).ToString("yy/MM/dd") + " " + fromDate.Split('T')[1]);
                sb.Append("~");
                sb.Append(toDate == "*" ? toDate : DateTime.Today.AddDays(Convert.ToDouble(toDate.Split('T')[0])).ToString("yy/MM/dd") + " " + toDate.Split('T')[1]);
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
            }

            return sb.ToString();
        }

        /// <summary>
        /// 获取过滤模板列表
        /// </summary>
        /// <returns></returns>
        public ActionResult GetUdfSearchTemplateList(string gridId)
        {
            // Only this grid's templates are returned, sorted by name, and their values stay in
            // offset form.
            var templates = GetSearchTemplates(gridId);
            return Json(new
            {
                flag = true,
                values = templates.OrderBy(s => s.TemplateName)
            });
        }

        /// <summary>
        /// 获取过滤模板
        /// </summary>
        /// <returns></returns>
        public ActionResult GetUdfSearchTemplate(string guid)
        {
            var serachTemplate = GetSearchTemplateByGuid(guid);

            // Offsets are applied to the day of loading, so a template saved as "-3T…" always
            // yields three days before that day.
            DecryptDateTime(serachTemplate);

            return Json(new
            {
                flag = true,
                values = serachTemplate.Values
            });
        }

        /// <summary>
        /// 删除过滤模板
        /// </summary>
        /// <param name="guid"></param>
        /// <returns></returns>
        public ActionResult DeleteUdfSearchTemplate(string guid)
        {
            RemoveSerachTemplate(guid);
            return Json(new SimpleJsonData() { Flag = true, Msg = "删除成功" });
        }

        /// <summary>
        /// 保存查询模板
        /// </summary>
        /// <param name="searchTemplate"></param>
        public virtual void SaveSerachTemplate(QtGridUdfSearchTemplate searchTemplate)
        {
            // Every save gets a new 32-character hex Guid, so saving the same template again adds
            // a second entry instead of replacing the first.
            searchTemplate.Guid = Guid.NewGuid().ToString("N");
            var cacheQueryTemplates = _cache.Get<string>("JqGridQueryTemplate");
            // With no cache entry the list starts empty; otherwise the list for all grids is
            // deserialized, appended to and written back with a ten-year expiry.
            var queryTemplates = cacheQueryTemplates == null ? new List<QtGridUdfSearchTemplate>() : JsonConvert.DeserializeObject<List<QtGridUdfSearchTemplate>>(cacheQueryTemplates);
            queryTemplates.Add(searchTemplate);
            _cache.Set("JqGridQueryTemplate", JsonConvert.JsonSerializer(queryTemplates), DateTime.Now.AddYears(10));
        }

        /// <summary>
        /// 移除查询模板
        /// </summary>
        /// <param name="guid"></param>
        public virtual void RemoveSerachTemplate(string guid)
        {
            var cacheQueryTemplates = _cache.Get<string>("JqGridQueryTemplate");
            var queryTemplates = cacheQueryTemplates == null ? new List<QtGridUdfSearchTemplate>() : JsonConvert.DeserializeObject<List<QtGridUdfSearchTemplate>>(cacheQueryTemplates);
            // Only the first template with this Guid is removed; the guid is expected to match a
            // cached template, because results[0] is taken directly.
            var results = queryTemplates.Where(a => a.Guid == guid).ToArray();
            queryTemplates.Remove(results[0]);
            _cache.Set("JqGridQueryTemplate", JsonConvert.JsonSerializer(queryTemplates), DateTime.Now.AddYears(10));
        }

        /// <summary>
        /// 通过Guid获取查询模板
        /// </summary>
        /// <param name="guid"></param>
        public virtual QtGridUdfSearchTemplate GetSearchTemplateByGuid(string guid)
        {
            var cacheQueryTemplates = _cache.Get<string>("JqGridQueryTemplate");
            var queryTemplates = cacheQueryTemplates == null ? new List<QtGridUdfSearchTemplate>() : JsonConvert.DeserializeObject<List<QtGridUdfSearchTemplate>>(cacheQueryTemplates);
            var results = queryTemplates.Where(a => a.Guid == guid).ToArray();
            // Returns the first match; the guid is expected to exist, because an empty result has
            // no element 0.
            return results[0];
        }

        /// <summary>
        /// 获取查询模板列表
        /// </summary>
        /// <param name="gridId"></param>
        public virtual QtGridUdfSearchTemplate[] GetSearchTemplates(string gridId)
        {
            var cacheQueryTemplates = _cache.Get<string>("JqGridQueryTemplate");
            var queryTemplates = cacheQueryTemplates == null ? new List<QtGridUdfSearchTemplate>() : JsonConvert.DeserializeObject<List<QtGridUdfSearchTemplate>>(cacheQueryTemplates);
            // An empty cache or an unknown grid gives an empty array.
            var results = queryTemplates.Where(a => a.GridId == gridId).ToArray();
            return results;
        }

        /// <summary>
        /// 按钮调Job
        /// 权限控制在BaseIndex.cshtml onSearch方法里
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult CallJob(string id, string jobName, string buttonId)
        {
            // Type.GetType only finds types in the calling assembly or the core library unless
            // jobName is assembly-qualified; an unresolved type, or one that is not an
            // IUdfButtonJob, gets a failure response.
            var cls = Type.GetType(jobName);

            if (cls == null || !typeof(IUdfButtonJob).IsAssignableFrom(cls))
            {
                return Json(new SimpleJsonData() { Flag = false, Msg = $"类型:{jobName}，不是IUdfButtonJob类型" });
            }

            // The type needs a public parameterless constructor, and it is created outside the
            // try, so a constructor exception does not become a JSON failure here.
            var udfJob = Activator.CreateInstance(cls) as IUdfButtonJob;
            try
            {
                //确保防止SQL注入
                id = StringUtil.ReplaceSQLInject(id);
                // The cleaned id is split on commas, so "12,15" reaches the job as ["12","15"]
                // together with the button id; the job's return value becomes Msg.
                var result = udfJob.Excute(id.Split(',').ToList(), buttonId);
                return Json(new SimpleJsonData() { Flag = true, Msg = result });
            }
            catch (Exception ex)
            {
                LogEx.LogError(ex);
                return Json(new SimpleJsonData() { Flag = false, Msg = $"操作失败,错误原因：{ex.Message}" });
            }
        }

        /// <summary>
        /// 下载打印模板
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public ActionResult CallUdfPrintTemplate(string jobName, string buttonId, string isStatand, string fileName)
        {
            try
            {
                var cls = Type.GetType(jobName);
                if (cls == null)
                {
                    throw new Exception("链接库不存在！");
                }

                // Only CommonUdfButtonJobDLL types offer template streams; any other job type ends
                // in the "not supported" message through the catch below.
                var udfJob = typeof(CommonUdfButtonJobDLL).IsAssignableFrom(cls) ? Activator.CreateInstance(cls) as CommonUdfButtonJobDLL : null;
                if (udfJob == null)
                {
                    throw new Exception("此打印不支持模板下载！");
                }

                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = "标准模板.frx";
                }

                // An isStatand of "Y" selects the button's standard template and any other value
                // the custom one; the stream is sent as a binary download named fileName.
                Stream stream = Equals(isStatand, "Y") ? udfJob.GetStatandTemplate(buttonId) : udfJob.GetCustomTemplate(buttonId);

                return File(stream, "application/octet-stream", fileName);
            }
            catch (Exception ex)
            {
                // On any error the caller gets a JSON failure instead of a file.
                LogEx.LogError(ex);
                return Json(new SimpleJsonData() { Flag = false, Msg = $"操作失败,错误原因：{ex.Message}" });
            }
        }

        /// <summary>
        /// 按钮调Proc
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public ActionResult CallProc(string id, string procName)
        {
            // A new context of type T is created for each call and disposed when the action
            // returns.
            using (var dbContext = Activator.CreateInstance(typeof(T)) as DbContext)
            {

                var strUser = string.Empty;
                // The login user is looked up only when the statement uses @user@; if no logged-in
                // user with a UserID exists, an empty string is bound.
                if (procName.Contains("@user@"))
                {
                    if (UserContext.IsLogin())
                    {
                        var loginUser = UserContext.GetLoginUser();
                        if (loginUser != null && !string.IsNullOrEmpty(loginUser.UserID))
                        {
                            strUser = loginUser.UserID;
                        }
                    }
                }

                var parameters = new List<object>();
                if (procName.Contains("@pkid@"))
                {
                    // Each token becomes a placeholder numbered by the current parameter count, so
                    // the index always matches the list position. Example: "p_a(@pkid@,@user@)"
                    // becomes "p_a({0},{1})" with [id, user], while "p_a(@user@)" becomes
                    // "p_a({0})" with [user]; a repeated token maps to the same index.
                    procName = procName.Replace("@pkid@", "{" + parameters.Count + "}");
                    parameters.Add(id ?? string.Empty);
                }
                if (procName.Contains("@user@"))
                {
                    procName = procName.Replace("@user@", "{" + parameters.Count + "}");
                    parameters.Add(strUser);
                }
                //只允许过程名加参数（占位、数字或不含引号、反斜杠的字符串），其余文本不拼入SQL
                if (!System.Text.RegularExpressions.Regex.IsMatch(procName, @"^\s*[\w.]+\s*(\(\s*((\{\d+\}|'[^'\\]*'|-?\d+(\.\d+)?)\s*(,\s*(\{\d+\}|'[^'\\]*'|-?\d+(\.\d+)?)\s*)*)?\))?\s*$"))
                {
                    // The check runs after substitution, so "p_a({0},'X',5)" passes, but any text
                    // after the closing parenthesis, such as a semicolon or a second statement, is
                    // refused.
                    return Json(new SimpleJsonData() { Flag = false, Msg = $"存储过程:{procName}，格式不正确" });
                }
                // ExecuteSqlRaw turns the {n} placeholders into database parameters, so id and
                // user are sent as values and are not pasted into the SQL text.
                dbContext.Database.ExecuteSqlRaw(" CALL " + procName, parameters.ToArray());
                return Json(new SimpleJsonData() { Flag = true, Msg = "" });
            }
        }
    }

    /// <summary>
    /// One saved filter for one grid; the full list of these is cached as one JSON string.
    /// </summary>
    [Serializable]
    public class QtGridUdfSearchTemplate
    {
        /// <summary>
        /// Overwritten with a fresh value by SaveSerachTemplate, so any value the client sends is
        /// replaced.
        /// </summary>
        public string Guid { set; get; }

        public string GridId { get; set; }

        public string TemplateName { get; set; }

        public string IsDefault { get; set; }

        /// <summary>
        /// Only "Y" turns on the date-offset conversion of Values on save and load.
        /// </summary>
        public string IsOffset { get; set; }

        public string CreatedBy { get; set; }
        public List<QtGridUdfSearchTemplateValue> Values { get; set; }
    }

    [Serializable]
    public class QtGridUdfSearchTemplateValue
    {
        public string Key { get; set; }
        public string Op { get; set; }
        /// <summary>
        /// For date ranges this is "from~to", each side a date-time or "*"; while cached it holds
        /// the offset form "daysTtime" when IsOffset is "Y".
        /// </summary>
        public string Value { get; set; }
        public string Sort { get; set; }
    }
}
