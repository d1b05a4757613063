/*
 * Provides static helpers that views use to turn model data into page text. Reflection reads an
 * object's properties into name/value maps. GetReadyData builds "$Name$" placeholders from them,
 * ReplaceKeysFileds fills those placeholders into a body, and the GetHtmlAttributes overloads turn
 * them into HTML attribute strings. Per-user UDF lines are found in the cache by a model type's
 * short assembly-qualified name, and view, controller and system names are read from the HTML
 * helper. Process-wide static dictionaries group property names by category; only their keys
 * matter, and callers can extend or replace them. LoadJsAndCssByCulture writes the page's
 * stylesheet and script tags, and class C adds cached R lookups for resource text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Allevik.FrameWorkCore.Reflection;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// 前端资源
    /// </summary>
    public class Base
    {
        #region 属性准备工作

        /// <summary>
        /// Reads each property in ReflectionTool's cached list for the object's runtime type and
        /// stores its formatted text under the property name. A null object yields an empty
        /// dictionary instead of an error. If the list holds two properties with the same name, the
        /// first one seen is kept and the later one is skipped, so Add never throws here.
        /// </summary>
        public static Dictionary<string, string> GetPropertyValue(object obj)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (obj != null)
            {
                PropertyInfo[] pInfos = ReflectionTool.GetPropertyInfosFromCache(obj.GetType());
                foreach (PropertyInfo p in pInfos)
                {
                    // The text comes from ReflectionTool's formatting helper, not a plain
                    // ToString, so values placed into templates follow that helper's formatting.
                    string value = ReflectionTool.GetPropertyFormatValue(p, obj);
                    if (!result.ContainsKey(p.Name))
                    {

                        result.Add(p.Name, value);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Fills the map with an empty prefix, so each property Name becomes the key "$Name$". For
        /// an object whose OrderNo is "A1", the result holds "$OrderNo$" -&gt; "A1", ready for
        /// ReplaceKeysFileds.
        /// </summary>
        public static Dictionary<string, string> GetReadyData(object obj)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            Base.SetPropertiy2Dictionary("", obj, result);
            var items = result.GetEnumerator();
            while (items.MoveNext())
            {
            }

            return result;
        }
        /// <summary>
        /// Applies every placeholder in turn with string.Replace, which is ordinal and
        /// case-sensitive. Because the replacements run one after another in dictionary order, text
        /// inserted by an earlier value can be matched by a later key. Example: body "No:
        /// $OrderNo$" with "$OrderNo$" -&gt; "A1" gives "No: A1". A null value removes the
        /// placeholder, since string.Replace treats a null replacement as empty.
        /// </summary>
        public static string ReplaceKeysFileds(string body, Dictionary<string, string> readyData)
        {
            var items = readyData.GetEnumerator();
            while (items.MoveNext())
            {
                body = body.Replace(items.Current.Key, items.Current.Value);
            }
            return body;
        }
        /// <summary>
        /// 利用反射将参数中的所有属性键值对设置到字典中
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="obj"></param>
        /// <param name="readyData"></param>
        public static void SetPropertiy2Dictionary(string prefix, object obj, Dictionary<string, string> readyData)
        {
            // Reuses GetPropertyValue, so a null obj adds nothing. Keys are added with Add, so the
            // target dictionary must not already hold any of them. Filling one dictionary twice,
            // with the same prefix, from objects that share property names throws
            // ArgumentException.
            Dictionary<string, string> buildinData = Base.GetPropertyValue(obj);//获取当前对象的的所有可用属性的值（当前对象有时替换 $Item.== 形式）
            foreach (var p in buildinData)
            {
                // The prefix sits between the opening dollar sign and the property name: prefix
                // "Item." with property Qty gives "$Item.Qty$", so objects filled with different
                // prefixes can share one dictionary.
                string key = "$" + prefix + p.Key + "$";
                // 前缀
                readyData.Add(key, p.Value);
            }

        }
        #endregion

        #region 获取UDF配置

        /// <summary>
        /// 获取udf-用于查询
        /// </summary>
        /// <returns></returns>
        public static List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine> GetUdfRecordSetLineForQuery(Type t)
        {
            // Keeps only lines whose IsShowInQuery equals exactly 1; any other value excludes the
            // line. It returns an empty list in every case where GetUdfRecordSetLine does.
            return GetUdfRecordSetLine(t).Where(a => a.IsShowInQuery == 1).ToList();
        }


        /// <summary>
        /// 获取UDF
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine> GetUdfRecordSetLine(Type t)
        {
            var currentUser = UserSession.UserContext.IsLogin() ? UserSession.UserContext.GetLoginUser() : null;
            var cache = Cache.CacheManager.GetCache();
            // When nobody is logged in there is no TTID to build the cache key from, so a new
            // empty list is returned. Callers can therefore enumerate the result without a null
            // check.
            if (currentUser == null)
                return new List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine>();

            // The UDF settings for all model types sit in one cached list per TTID under the key
            // "<TTID>_UdfSet". If nothing is cached under that key, the method falls through to an
            // empty list.
            var AllUdfListSet = cache.Get<List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSet>>(currentUser.TTID + "_UdfSet");//所有UDF配置信息

            // When OraModelAttribute is present, this is the short name of attr.OraModel, not of
            // t. Because the lookup below runs only when the attribute exists, the matched
            // TypeName is always that of attr.OraModel.
            string typeName = GetOraModelAssemblyByShort(t);//获取数据表模型
            var attr = ReflectionTool.GetCustomAttributeEx<Allevik.FrameWorkCore.WebUI.AttributeTool.OraModelAttribute>(t);

            // Types without OraModelAttribute get no UDF lines, even if the cache holds an entry
            // under their own short name.
            if (attr != null)
            {
                if (AllUdfListSet != null)
                {
                    if (AllUdfListSet.Any(a => a.TypeName == typeName))
                    {//包含数据库与类型UDF
                        // If several sets share the same TypeName, Find returns the first one in
                        // list order.
                        return AllUdfListSet.Find(a => a.TypeName == typeName).ListLine;
                    }
                }

            }

            return new List<Allevik.FrameWorkCore.WebUI.UDF.UdfRecordSetLine>();

        }

        /// <summary>
        ///  获取OraModelAssemblyName,如果OraModel不为空，则使用OraModel
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string GetOraModelAssemblyByShort(Type t)
        {
            // With OraModelAttribute the key is built from the type the attribute names; without
            // it, from t itself. GetUdfRecordSetLine relies on this to match cached TypeName
            // values.
            var attr = ReflectionTool.GetCustomAttributeEx<Allevik.FrameWorkCore.WebUI.AttributeTool.OraModelAttribute>(t);
            if (attr != null)//如果有oraModel
            {
                return GetShortAssemblyQualifiedName(attr.OraModel);
            }
            else
            {
                return GetShortAssemblyQualifiedName(t);
            }
        }


        /// <summary>
        /// 获取应用与视图
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="controllerName"></param>
        /// <param name="viewName"></param>
        /// <param name="sysID"></param>
        public static void GetViewControllerSysInfo(IHtmlHelper htmlHelper, ref string controllerName, ref string viewName, ref string sysID)
        {
            if (htmlHelper != null)
            {
                // A null or empty sysID falls back to the SysID app setting; a value the caller
                // passes in wins.
                sysID = string.IsNullOrEmpty(sysID) ? ConfigurationManager.AppSettings["SysID"] : sysID;
                // The controller name is taken from the route value "controller" of the current
                // view's route data.
                controllerName = htmlHelper.ViewContext.RouteData.Values["controller"].ToString(); ;

                var viewValue = htmlHelper.ViewContext.View.Path;
                // Keeps the part after the last '/' and then drops the extension:
                // "/Views/Order/Index.cshtml" -> "Index.cshtml" -> "Index".
                viewValue = (viewValue.Contains("/")) ? viewValue.Substring(viewValue.LastIndexOf('/') + 1) : viewValue;
                viewName = System.IO.Path.GetFileNameWithoutExtension(viewValue);
            }
            // On every path sysID leaves as non-null. With a null htmlHelper, controllerName and
            // viewName keep the values the caller passed in.
            sysID = sysID ?? "";
        }


        /// <summary>
        /// 获取Type的短Assembly简单名称
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public static string GetShortAssemblyQualifiedName(Type t)
        {
            // AssemblyQualifiedName is null for some types, such as generic type parameters; those
            // yield "".
            if (t.AssemblyQualifiedName != null)
            {
                // Keeps the first two comma-separated parts: the type's full name and the
                // assembly's simple name. "MyApp.Models.Order, MyApp.Models, Version=...,
                // Culture=neutral, PublicKeyToken=null" becomes "MyApp.Models.Order,
                // MyApp.Models". The second part keeps its leading space.
                var splitn = t.AssemblyQualifiedName.Split(',');
                return splitn[0] + "," + splitn[1];
            }
            return "";
        }

        #endregion

        #region 前台

        /// <summary>
        /// 获取资源名称,带缓存
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [Obsolete("请使用CacheResources的GetResourceName方法")]
        public static string GetResourceName(string name)
        {
            // Performs the same lookup as the R extension in class C, but without its call-context
            // cache, so each call goes to CacheResources.
            return CacheResources.GetResourceName(name, true, true);
        }



        /// <summary>
        /// 获取HTML属性(添加数据通过字典的方式)
        /// </summary>
        /// <param name="dic"></param>
        /// <returns></returns>
        public static string GetHtmlAttributes(Dictionary<string, string> dic)
        {
            StringBuilder sb = new StringBuilder();
            if (dic != null)
            {
                // Entries whose value is null or empty are left out. Each value is HTML-encoded
                // and wrapped in single quotes, while keys are written as given. Example:
                // {"id":"a","title":"x<y"} -> " id='a'  title='x&lt;y' ", with two spaces between
                // attributes because each piece starts and ends with one.
                foreach (var item in dic.Where(item => !string.IsNullOrEmpty(item.Value)))
                {
                    // WebUtility.HtmlEncode also turns a single quote into "&#39;", so a quote
                    // inside a value does not end the single-quoted attribute.
                    sb.Append(" " + item.Key + "='" + System.Net.WebUtility.HtmlEncode(item.Value) + "' ");
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 获取HTML属性(添加数据通过对象属性的方式)
        /// </summary>
        /// <param name="htmlAttributes"></param>
        /// <returns></returns>
        public static string GetHtmlAttributes(object htmlAttributes)
        {
            StringBuilder sb = new StringBuilder();
            if (htmlAttributes != null)
            {
                // Unlike the dictionary overload, this writes every property in the cached list,
                // even null or empty ones. A null value becomes name='' because HtmlEncode passes
                // null through and concatenation treats it as empty.
                PropertyInfo[] pInfos = ReflectionTool.GetPropertyInfosFromCache(htmlAttributes.GetType());
                foreach (PropertyInfo p in pInfos)
                {
                    // Property names are written unchanged, so new { data_id = 1 } gives "
                    // data_id='1' ", with the underscore kept and not turned into a hyphen.
                    sb.Append(" " + p.Name + "='" + System.Net.WebUtility.HtmlEncode(p.GetValue(htmlAttributes)?.ToString()) + "' ");
                }
            }
            return sb.ToString();


        }

        /// <summary>
        /// 根据Model模型的属性名称获取模型的值
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static object GetModelDataByPropertyName(IHtmlHelper htmlHelper, string name)
        {
            // Returns null when the view has no model or the model type has no property with that
            // name.
            if (htmlHelper.ViewData.Model != null)
            {
                var pInfo = ReflectionTool.GetPropertyInfoFromCache(htmlHelper.ViewData.Model.GetType(), name);
                var value = ReflectionTool.GetPropertyValue(name, htmlHelper.ViewData.Model);
                if (pInfo == null)
                {
                    return null;
                }
                else
                {
                    // Compares the type's full name to "System.DateTime", so a DateTime? property,
                    // whose type name starts with "System.Nullable`1", skips this branch and is
                    // returned unchanged.
                    if (pInfo.PropertyType.ToString() == "System.DateTime")
                    {
                        DateTime o = DateTime.Now;
                        // A value equal to new DateTime() (DateTime.MinValue) becomes an empty
                        // string, so the view shows a blank field instead of that placeholder
                        // date. Any other date is returned as read.
                        if (DateTime.TryParse(value.ToString(), out o))//转换为DateTime类型
                            if (DateTime.Parse(value.ToString()) == new DateTime())
                                value = string.Empty;
                    }
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// 判断命名规则是否属于数量
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsQuantityPropertyNameRule(string name)
        {
            // This is a case-insensitive suffix test. "PACK_QTY" and "pack_qty" match; "QTY",
            // "PACKQTY" and "PACK_QTY1" do not. That is why names such as PACK_QTY1 also appear in
            // the explicit quantity list.
            if (name.ToLower().EndsWith("_qty"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds the names of quantity properties. The values are always empty, so the dictionary
        /// works as a set of names. Keys use the default comparer and are therefore case-sensitive.
        /// </summary>
        private static Dictionary<string, string> _quantityPropertyNameList = new Dictionary<string, string>()
        {
              {"ORL_COUNT",""}
              ,{"PACKAGING_COUNT",""}
              ,{"PACKAGE_COUNT",""}
              ,{"CREDIT_LIMIT",""}
              ,{"PACK_QTY",""}
              ,{"PALLET_TI",""}
              ,{"PALLET_HI",""}
              ,{"ARRIVED_PACKAGE_COUNT",""}
              ,{"PLANED_PACKAGE_COUNT",""}
              ,{"UNPLANED_PACKAGE_COUNT",""}
              ,{"TOTAL_COUNT",""}
              ,{"TOTAL_PACKAGE_COUNT",""}
              ,{"TOTAL_QUANTITY",""}
              ,{"CHARGEABLE_QUANTITY",""}
              ,{"CALCULATE_BASE",""}
              ,{"CAL_BASE_NUM",""}
              ,{"SIGNED_COUNT",""}
              ,{"RECEIVED_COUNT",""}
              ,{"REJECTION_COUNT",""}
              ,{"DAMAGE_COUNT",""}
              ,{"LOST_COUNT",""}
              ,{"BREAK",""}
              ,{"STEP",""}
              ,{"ORDER_COUNT",""}
              ,{"SHIPMENT_COUNT",""}
              ,{"O_PACKAGING_COUNT",""}
              ,{"S_PACKAGING_COUNT",""}
              ,{"TOTAL_PACKAGING_COUNT",""}
              ,{"OML_COUNT",""}
              ,{"ACTUAL_PACKAGE_COUNT",""}
              ,{"ACTUAL_OML_COUNT",""}
              ,{"TOTAL_PACKAGE",""}
              ,{"OR_COUNT",""}
              ,{"P_ORL_COUNT",""}
              ,{"PACK_QTY1",""}
              ,{"PACK_QTY2",""}
              ,{"PACK_QTY3",""}
              ,{"PACK_QTY4",""}
              ,{"PACK_QTY5",""}
              ,{"PACK_QTY6",""}
              ,{"PACK_QTY7",""}
              ,{"PACK_QTY8",""}
              ,{"PACK_QTY9",""}
              ,{"PALLET_TI4",""}
              ,{"PALLET_HI4",""}
              ,{"TOTAL_EXPECTED_QTY",""}
              ,{"TOTAL_RECEIVED_QTY",""}
              ,{"TOTAL_REJECTED_QTY",""}
              ,{"TOTAL_PUTAWAY_QTY",""}
              ,{"ARRIVAL_QTY",""}
              ,{"EXPECTED_QTY",""}
              ,{"PALLETIZED_QTY",""}
              ,{"RECEIVED_QTY",""}
              ,{"REJECTED_QTY",""}
              ,{"PREQC_QTY",""}
              ,{"ORIGINAL_QTY",""}
              ,{"REP_TASK_QTY",""}
              ,{"REP_QTY",""}
              ,{"REP_CONFIRM_QTY",""}
              ,{"TOTAL_ORIGINAL_QTY",""}
              ,{"TOTAL_ORDER_QTY",""}
              ,{"TOTAL_PREALLOCATED_QTY",""}
              ,{"TOTAL_ALLOCATED_QTY",""}
              ,{"TOTAL_PICKED_QTY",""}
              ,{"TOTAL_SHIPPED_QTY",""}
              ,{"TOTAL_REVIEWED_QTY",""}
              ,{"TOTAL_STOCKUP_QTY",""}
              ,{"TOTAL_CASE_QTY",""}
              ,{"TOTAL_REP_QTY",""}
              ,{"TOTAL_REP_CONFIRM_QTY",""}
              ,{"ORDER_QTY",""}
              ,{"PREALLOCATED_QTY",""}
              ,{"ALLOCATED_QTY",""}
              ,{"PICKED_QTY",""}
              ,{"REVIEWED_QTY",""}
              ,{"SHIPPED_QTY",""}
              ,{"STOCKUP_QTY",""}
              ,{"CASE_QTY",""}
              ,{"INV_QTY",""}
              ,{"TAKEUP_QTY",""}
              ,{"HOLD_QTY",""}
              ,{"AVAELABEL_QTY",""}
              ,{"ADJ_QTY",""}
              ,{"DIFF_QTY",""}
              ,{"COUNT_QTY",""}
              ,{"UNHOLD_QTY",""}
              ,{"TOTAL_MOVE_QTY",""}
              ,{"TOTAL_CONFIRM_QTY",""}
              ,{"MOVE_QTY",""}
              ,{"MOVE_ALLOCATED_QTY",""}
              ,{"MOVE_CONFIRM_QTY",""}
              ,{"OTRANSFER_QTY",""}
              ,{"OTRANSFER_ALLOCATED_QTY",""}
              ,{"OTRANSFER_CONFIRM_QTY",""}
              ,{"TRANS_QTY",""}
              ,{"TOTAL_TRANSFER_QTY",""}
              ,{"TRANSFER_QTY",""}
              ,{"TRANSFER_ALLOCATED_QTY",""}
              ,{"TRANSFER_CONFIRM_QTY",""}
              ,{"LPN_QTY",""}
              ,{"TOTAL_AREA",""}
              ,{"QC_SKIP_QTY",""}
              ,{"QCD_SKIP_QTY",""}
              ,{"QC_QTY",""}
              ,{"QCD_QTY",""}
              ,{"GOOD_QTY",""}
              ,{"DAMAGE_QTY",""}
              ,{"GOOD_SKIP_QTY",""}
              ,{"PUTAWAY_QTY",""}
              ,{"ORIGINAL_BILLING_QTY",""}
              ,{"BILLING_QTY",""}
              ,{"RECORD_NUM",""}
              ,{"STORAGE_NUM",""}
             , {"OLD_PACKAGE_COUNT" ,""}
             ,{"OLD_QUANTITY" ,""}
             , {"APPLY_PACKAGE_COUNT" ,""}
             ,{"APPLY_QUANTITY" ,""}
             ,{"OLD_COUNT",""}
             ,{"APPLY_COUNT",""}





        };

        /// <summary>
        /// 数量属性列表
        /// </summary>
        public static Dictionary<string, string> QuantityPropertyNameList
        {
            // The dictionary is static and shared by every caller in the process. Assigning a new
            // one replaces it for all of them, and later Add calls write into the replacement.
            get { return _quantityPropertyNameList; }
            set { _quantityPropertyNameList = value; }
        }


        /// <summary>
        /// 添加数量属性列表
        /// </summary>
        /// <param name="values"></param>
        public static void AddQuantityPropertyNameList(List<string> values)
        {
            // Add throws ArgumentException for a name already present, including one from the
            // built-in list. Names processed before the duplicate stay added. A null entry throws
            // ArgumentNullException.
            foreach (string item in values)
            {
                _quantityPropertyNameList.Add(item, "");
            }
        }


        /// <summary>
        /// 重量，体积属性列表
        /// </summary>
        public static Dictionary<string, string> WeightVolumePropertyNameList
        {
            // Shared process-wide like the quantity list; assigning replaces it for every caller.
            get { return _weightVolumePropertyNameList; }
            set { _weightVolumePropertyNameList = value; }
        }


        /// <summary>
        /// 添加重量，体积属性列表
        /// </summary>
        /// <param name="values"></param>
        public static void AddWeightVolumePropertyNameList(List<string> values)
        {
            // As with the quantity list, a duplicate name throws and leaves the earlier names of
            // this call in place.
            foreach (string item in values)
            {
                _weightVolumePropertyNameList.Add(item, "");
            }
        }

        /// <summary>
        /// Both "VOLUME" and "Volume", and "WIDTH" and "Width", are listed because key matching is
        /// case-sensitive. Names such as "OL_LENGTH_UOM" and "WEIGHT_UOM" also appear in the unit
        /// lists, so a name can belong to more than one category.
        /// </summary>
        private static Dictionary<string, string> _weightVolumePropertyNameList = new Dictionary<string, string>()
        {
            {"OL_LENGTH_UOM",""}
            ,{"OL_WIDTH_UOM",""}
            ,{"OL_HEIGHT_UOM",""}
            ,{"WEIGHT",""}
            ,{"VOLUME",""}
            ,{"NET_WEIGHT",""}
            ,{"GROSS_WEIGHT",""}
            ,{"GROSS_VOLUME",""}
            ,{"GROSS_WGT",""}
            ,{"NET_WGT",""}
            ,{"TARE_WGT",""}
            ,{"VOLUME_LIMIT",""}
            ,{"WEIGHT_LIMIT",""}
            ,{"QTY_LIMIT",""}
            ,{"GrossWGT",""}
            ,{"NetWGT",""}
            ,{"TareWGT",""}
            ,{"Volume",""}
            ,{"VolumeWeight",""}
            ,{"MaxWeight",""}
            ,{"MaxVolume",""}
            ,{"OLI_WEIGHT",""}
            ,{"OLI_NET_WEIGHT",""}
            ,{"OLI_VOLUME",""}
            ,{"CHARGEABLE_WEIGHT",""}
            ,{"CHARGEABLE_VOLUME",""}
            ,{"TOTAL_VOLUME_WEIGHT",""}
            ,{"UNIT_WEIGHT",""}
            ,{"UNIT_VOLUME",""}
            ,{"UNIT_NET_WEIGHT",""}
            ,{"NET_WEIGHT_DIS",""}
            ,{"WEIGHT_DIS",""}
            ,{"NET_WEIGHT_UOM",""}
            ,{"WEIGHT_UOM",""}
            ,{"LENGTH",""}
            ,{"WIDTH",""}
            ,{"HEIGHT",""}
            ,{"OL_LENGTH",""}
            ,{"OL_WIDTH",""}
            ,{"OL_HEIGHT",""}
            ,{"OLI_LENGTH",""}
            ,{"OLI_WIDTH",""}
            ,{"OLI_HEIGHT",""}
            ,{"PALLET_LENGTH",""}
            ,{"PALLET_WIDTH",""}
            ,{"PALLET_HEIGHT",""}
            ,{"Width",""}
            ,{"Height",""}
            ,{"OL_LENGTH_DIS",""}
            ,{"OL_WIDTH_DIS",""}
            ,{"OL_HEIGHT_DIS",""}
            ,{"LOAD_CAPACITY",""}
            ,{"TOTAL_MASS",""}
            ,{"ORDER_WEIGHT",""}
            ,{"ORDER_VOLUME",""}
            ,{"SHIPMENT_WEIGHT",""}
            ,{"SHIPMENT_VOLUME",""}
            ,{"O_GROSS_WEIGHT",""}
            ,{"O_GROSS_VOLUME",""}
            ,{"S_GROSS_WEIGHT",""}
            ,{"S_GROSS_VOLUME",""}
            ,{"TOTAL_NET_WEIGHT",""}
            ,{"TOTAL_GROSS_WEIGHT",""}
            ,{"TOTAL_GROSS_VOLUME",""}
            ,{"ACTUAL_WEIGHT",""}
            ,{"ACTUAL_VOLUME",""}
            ,{"WEIGHT_DIFFERENCE",""}
            ,{"Length",""}
            ,{"LENGTH1",""}
            ,{"LENGTH2",""}
            ,{"LENGTH3",""}
            ,{"LENGTH4",""}
            ,{"LENGTH8",""}
            ,{"LENGTH9",""}
            ,{"PALLET_LENGTH4",""}
            ,{"WIDTH1",""}
            ,{"WIDTH2",""}
            ,{"WIDTH3",""}
            ,{"WIDTH4",""}
            ,{"WIDTH8",""}
            ,{"WIDTH9",""}
            ,{"PALLET_WIDTH4",""}
            ,{"HEIGHT1",""}
            ,{"HEIGHT2",""}
            ,{"HEIGHT3",""}
            ,{"HEIGHT4",""}
            ,{"HEIGHT8",""}
            ,{"HEIGHT9",""}
            ,{"PALLET_HEIGHT4",""}
            ,{"OUTLINE_LENGTH",""}
            ,{"OUTLINE_WIDTH",""}
            ,{"OUTLINE_HEIGHT",""}
            ,{"TOTAL_VOLUMN",""}
            ,{"TOTAL_WEIGHT_VOLUME",""}
            ,{"KILOMETERS",""}
            ,{"ARRIVE_WEIGHBRIDGE",""}
            ,{"LEAVE_WEIGHBRIDGE",""}
            ,{"CHARGEABLE_KILOMETERS",""}
            ,{"TOTAL_GROSS_WGT",""}
            ,{"TOTAL_VOLUME",""}
            ,{"TOTAL_NET_WGT",""}
            ,{"POUND_WEIGHT",""}
            ,{"CHARGEABLE_VOLUME_WEIGHT",""}
            ,{"CHARGEABLE_WEIGHT_VOLUME",""}
            ,{"OLD_GROSS_WEIGHT",""}
            ,{"OLD_GROSS_VOLUME",""}
            ,{"APPLY_GROSS_WEIGHT",""}
            ,{"APPLY_GROSS_VOLUME",""}
            ,{"OLD_NET_WEIGHT",""}
            ,{"APPLY_NET_WEIGHT",""}

        };

        /// <summary>
        /// 单价属性列表
        /// </summary>
        public static Dictionary<string, string> UnitPricePropertyNameList
        {
            // Replacing this dictionary affects every caller in the process.
            get { return _unitPricePropertyNameList; }
            set { _unitPricePropertyNameList = value; }
        }


        /// <summary>
        /// 添加单价属性列表
        /// </summary>
        /// <param name="values"></param>
        public static void AddUnitPricePropertyNameList(List<string> values)
        {
            foreach (string item in values)
            {
                // Throws on a name already in the price list, such as "PRICE".
                _unitPricePropertyNameList.Add(item, "");
            }
        }

        /// <summary>
        /// Holds both upper-case names with underscores and PascalCase names, such as "PO_PRICE"
        /// and "PoPrice", because lookups are case-sensitive.
        /// </summary>
        private static Dictionary<string, string> _unitPricePropertyNameList = new Dictionary<string, string>()
        {
            {"SUBSIDY_PRICE",""}
            ,{"PRICE",""}
            ,{"PoPrice",""}
            ,{"CostPrice",""}
            ,{"NetPrice",""}
            ,{"SalePrice",""}
            ,{"UNIT_PRICE",""}
            ,{"BILLING_PRICE",""}
            ,{"CONTRACT_PRICE",""}
            ,{"PO_PRICE",""}
            ,{"COST_PRICE",""}
            ,{"SALE_PRICE",""}
            ,{"NET_PRICE",""}

        };

        /// <summary>
        ///费用属性列表
        /// </summary>
        public static Dictionary<string, string> MoneyPropertyNameList
        {
            // Shared and replaceable in the same way as the other name lists.
            get { return _moneyPropertyNameList; }
            set { _moneyPropertyNameList = value; }
        }


        /// <summary>
        ///添加费用属性列表
        /// </summary>
        /// <param name="values"></param>
        public static void AddMoneyPropertyNameList(List<string> values)
        {
            foreach (string item in values)
            {
                // Throws on a name already in the charge list, such as "AMOUNT".
                _moneyPropertyNameList.Add(item, "");
            }
        }

        /// <summary>
        /// Includes names ending in CHARGE, AMOUNT, COST and AMT; none of them is found by a suffix
        /// rule, so each must be listed.
        /// </summary>
        private static Dictionary<string, string> _moneyPropertyNameList = new Dictionary<string, string>()
        {
            {"CHARGE",""}
            ,{"BASE_CHARGE",""}
            ,{"OTHER_CHARGE",""}
            ,{"TOTAL_CHARGE",""}
            ,{"DEFAULT_CHARGE",""}
            ,{"RECEIPT_CHARGE",""}
            ,{"COST_CHARGE",""}
            ,{"RECEIVED_CHARGE",""}
            ,{"LOW_CHARGE",""}
            ,{"HIGH_CHARGE",""}
            ,{"AMOUNT",""}
            ,{"ACTUAL_AMOUNT",""}
            ,{"SYSTEM_COST",""}
            ,{"WEIGHT_COST",""}
            ,{"VOLUME_COST",""}
            ,{"MANUAL_COST",""}
            ,{"AGENCY_FUND",""}
            ,{"INSURED_AMOUNT",""}
            ,{"PAYMENT_CHARGE",""}
            ,{"PAID_AMOUNT",""}
            ,{"PAID_BALANCE",""}
            ,{"PAID_AMT",""}
            ,{"UP_AMOUNT",""}
            ,{"P_COST_AMOUNT",""}
            ,{"RE_CHARGE",""}
            ,{"PAID_CHARGE",""}
            ,{"TOTAL_AMOUNT",""}
            ,{"TOTAL_INVOICE_AMOUNT",""}
            ,{"TOTAL_CONTRACT_CHARGE",""}
            ,{"TOTAL_RECEIVABLE_CHARGE",""}
            ,{"CONTRACT_CHARGE",""}
            ,{"TOTAL_RPAYABLE_CHARGE",""}

        };

        /// <summary>
        ///時齡属性列表
        /// </summary>
        public static Dictionary<string, string> AgingPropertyNameList
        {
            // Shared and replaceable in the same way as the other name lists.
            get { return _agingPropertyNameList; }
            set { _agingPropertyNameList = value; }
        }


        /// <summary>
        ///添加時齡属性列表
        /// </summary>
        /// <param name="values"></param>
        public static void AddAgingPropertyNameList(List<string> values)
        {
            foreach (string item in values)
            {
                // Throws on a name already in the list.
                _agingPropertyNameList.Add(item, "");
            }
        }

        /// <summary>
        /// Mixes rates, shelf-life values and timestamp names under one category; matching is by
        /// exact key only.
        /// </summary>
        private static Dictionary<string, string> _agingPropertyNameList = new Dictionary<string, string>()
        {
            {"COST_RATE",""}
            ,{"TAX_RATE",""}
            ,{"ShelfLifeOnReceiving",""}
            ,{"ShelfLifeTime",""}
            ,{"ShelfLifeDaysExpire",""}
            ,{"WEIGHT_VAR",""}
            ,{"VOLUME_VAR",""}
            ,{"OVERLOAD_RATE",""}
            ,{"TIMELINESS",""}
            ,{"SHIPMENT_ACCEPT_TS",""}
            ,{"PICKEDUP_ARRIVE_TS",""}
            ,{"PICKEDUP_LEAVE_TS",""}
            ,{"SHIPMENT_DELIVERY_TS",""}
            ,{"POD_SIGNED_TS",""}
            ,{"POD_ACCEPTED_TS",""}
            ,{"POD_UP_TS",""}
             ,{"RETENTION_HOUR",""}
             ,{"EXAMINE_BENCHMARK",""}
            ,{"ACCEPTED_TS",""}
            ,{"DELIVERY_TS",""}
            ,{"SIGNED_TS",""}
            ,{"UP_TS",""}
            ,{"TRACKING_TS",""}
        };

        /// <summary>
        ///重量单位
        /// </summary>
        public static Dictionary<string, string> WeightUomList
        {
            // Shared and replaceable in the same way as the other name lists.
            get { return _weightUomList; }
            set { _weightUomList = value; }
        }


        /// <summary>
        ///添加重量单位
        /// </summary>
        /// <param name="values"></param>
        public static void AddWeightUomList(List<string> values)
        {
            foreach (string item in values)
            {
                // Throws on a name already in the weight-unit list.
                _weightUomList.Add(item, "");
            }
        }

        /// <summary>
        /// "NET_WEIGHT_UOM" and "WEIGHT_UOM" are also in the weight/volume list, so a lookup in
        /// either list finds them.
        /// </summary>
        private static Dictionary<string, string> _weightUomList = new Dictionary<string, string>()
        {
            {"NET_WEIGHT_UOM",""}
            ,{"WEIGHT_UOM",""}
            ,{"NET_WEIGHT_DIS_UOM",""}
            ,{"WEIGHT_DIS_UOM",""}
            ,{"OLI_NET_WEIGHT_UOM",""}
            ,{"OLI_WEIGHT_UOM",""}

        };



        /// <summary>
        ///长宽高单位
        /// </summary>
        public static Dictionary<string, string> LengthUomList
        {
            // Shared and replaceable in the same way as the other name lists.
            get { return _lengthUomList; }
            set { _lengthUomList = value; }
        }


        /// <summary>
        ///添加长宽高单位
        /// </summary>
        /// <param name="values"></param>
        public static void AddLengthUomList(List<string> values)
        {
            foreach (string item in values)
            {
                // Throws on a name already in the length-unit list.
                _lengthUomList.Add(item, "");
            }
        }

        /// <summary>
        /// "OL_LENGTH_UOM", "OL_WIDTH_UOM" and "OL_HEIGHT_UOM" are also in the weight/volume list.
        /// </summary>
        private static Dictionary<string, string> _lengthUomList = new Dictionary<string, string>()
        {
           {"OL_LENGTH_UOM",""}
            ,{"OL_WIDTH_UOM",""}
            , {"OL_HEIGHT_UOM",""}
            ,{"OL_LENGTH_DIS_UOM",""}
            , {"OL_WIDTH_DIS_UOM",""}
            ,{"OL_HEIGHT_DIS_UOM",""}
            ,{"LENGTH_UOM",""}
            ,{"WIDTH_UOM",""}
            , {"HEIGHT_UOM",""}

        };

        /// <summary>
        /// 加载CSS与JS文件
        /// </summary>
        /// <param name="ctx"></param>
        /// <param name="version"></param>
        /// <returns></returns>
        public static string LoadJsAndCssByCulture(ActionContext ctx, string version)
        {
            // This starting value is replaced by the user's language before it is checked.
            string culture = "zh-cn";
            System.Text.StringBuilder html = new System.Text.StringBuilder();

            // UrlHelper turns each "~/" path into a URL under the application's base path.
            var urlHelper = new Microsoft.AspNetCore.Mvc.Routing.UrlHelper(ctx);
            //theme/
            html.AppendLine("<link href='" + urlHelper.Content("~/Content/theme/gray/Allevik.FrameWorkCore.WebUI.css") + "?t=" + version + "' rel='stylesheet' />");
            // Every URL gets "?t=" plus the version, so changing the version string makes browsers
            // request fresh copies instead of cached ones.
            html.AppendLine("<link href='" + urlHelper.Content("~/Content/theme/Allevik.FrameWork.Extend.css") + "?t=" + version + "' rel='stylesheet' />");

            //GetUserCultureName
            culture = UserSession.UserContext.GetUserLanguages();

            #region culture-lan


            // The comparison is exact and case-sensitive. Only "en-us" adds an extra stylesheet;
            // "zh-cn" and every other value use just the two base stylesheets.
            if (culture == "zh-cn")
            {
            }
            else if (culture == "en-us")
            {
                html.AppendLine("<link href='" + urlHelper.Content("~/Content/theme/allevik.framework.extend.en.css") + "?t=" + version + "'rel='stylesheet' />");
            }
            #endregion

            // The script tags are written in a fixed order, and the browser runs them in that
            // order: config, language file, Extend, then WebUI.
            html.AppendLine("<script src='" + urlHelper.Content("~/Content/js/Allevik.FrameWorkCore.config.js") + "?t=" + version + "'></script>");

            // The language script's file name comes from GetJsIn18Name on a newly created
            // BaseController.
            string lanName = "~/Content/js/" + new Allevik.FrameWorkCore.BaseClass.Controller.BaseController().GetJsIn18Name();
            html.AppendLine("<script src='" + urlHelper.Content(lanName) + "?t=" + version + "'></script>");
            html.AppendLine("<script src='" + urlHelper.Content("~/Content/js/Allevik.FrameWorkCore.Extend.js") + "?t=" + version + "'></script>");
            // This line uses Append rather than AppendLine, so the returned markup has no trailing
            // newline.
            html.Append("<script src='" + urlHelper.Content("~/Content/js/Allevik.FrameWorkCore.WebUI.js") + "?t=" + version + "'></script>");
            return html.ToString();
        }


        /// <summary>
        ///温度属性列表
        /// </summary>
        public static Dictionary<string, string> TemperaturePropertyNameList
        {
            // There is no Add helper for this list; it changes only through this setter or through
            // the dictionary the getter returns.
            get { return _temperaturePropertyNameList; }
            set { _temperaturePropertyNameList = value; }
        }
        private static Dictionary<string, string> _temperaturePropertyNameList = new Dictionary<string, string>()
        {
           {"TEMPERATURE_MAX",""}
            ,{"TEMPERATURE_MIN",""}


        };
        #endregion
    }

    #region C
    /// <summary>
    /// Both R methods return resource text and cache it, but in different stores: the extension
    /// uses CallContext, while the two-argument overload uses PerRequestData. Text cached by one is
    /// not seen by the other.
    /// </summary>
    public static class C
    {
        /// <summary>
        /// 获取资源名称
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public static string R(this string resourceName)
        {
            // A null or empty name returns "" without any lookup or caching.
            if (string.IsNullOrEmpty(resourceName))
            {
                return "";
            }
            else
            {
                // The first lookup stores the resource text in CallContext under the resource name
                // itself. Later calls in the same context return the stored text.
                if (BaseClass.CallContext.GetData(resourceName) == null)
                {
                    // The lookup always passes true for both flags, the same as
                    // Base.GetResourceName.
                    string o = CacheResources.GetResourceName(resourceName, true, true);
                    BaseClass.CallContext.SetData(resourceName, o);
                    return o;
                }
                else
                {
                    return BaseClass.CallContext.GetData(resourceName).ToString();
                }
            }
        }

        /// <summary>
        /// 获取资源名称
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public static string R(string resourceName, bool isLocal)
        {
            // Unlike the extension, this does not check for an empty name before using it as a
            // PerRequestData key.
            var value = UserSession.PerRequestData.GetValue(resourceName);
            if (value != null) return value.ToString();
            string res = CacheResources.GetResourceName(resourceName, true, isLocal);
            // A null result is not stored, so the next call for that name asks CacheResources
            // again, and the caller receives null.
            if (res != null)
            {
                UserSession.PerRequestData.SetValue(resourceName, res);
            }
            return res;
        }
    }
    #endregion
}
