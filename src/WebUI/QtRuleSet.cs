/*
 * Turns lists of user-built filter rules (field, operator, value, logic, group, sort id) into
 * where-clause text and renders the HTML table and script used to edit those rules.
 * BuildSqlWhereByRule is the core path. It expands multi-value operators, sorts the rules and
 * wraps groups in parentheses. Then BuildCondition emits each clause in a C#-like form using ==,
 * != and .Contains(...). The DataTable and DB variants rewrite that form into filter syntax.
 * QtRuleSetting fills the HTML templates through placeholder dictionaries and appends the init
 * script. Helpers that copy objects or lists into DataTables sit alongside.
 */
using Microsoft.Extensions.Primitives;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using MySql.Data.Types;
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using Devart.Data.Oracle;
using Microsoft.AspNetCore.Html;
using OracleDate = Devart.Data.Oracle.OracleDate;

namespace Allevik.FrameWorkCore.WebUI
{
    /// <summary>
    /// Stateless. Every member works only on its arguments, and some methods change the
    /// RuleSetValue objects passed in, so the caller's rule list is altered after a build.
    /// </summary>
    public static class QtRuleSet
    {
        /// <summary>
        /// Document-ready script that turns the table's add, delete and merge links into Kendo
        /// buttons. It wires the check-all box to the selector in its data-check-target attribute,
        /// then calls CalcRule and ResetMergeByGroupValues for the table. BuildScript replaces
        /// $RuleTableID$ with the table id.
        /// </summary>
        public const string JsInit = @"<script>
                                    $(function () {
                                    $(""#$RuleTableID$ a[btnStyle='imgBtnAdd']"").kendoButton({
                                        spriteCssClass: ""k-icon k-i-plus"",
                                        click: Allevik.RuleTableAddRuleRow
                                    });
                                    $(""#$RuleTableID$ a[btnStyle='imgBtnDel']"").kendoButton({
                                        spriteCssClass: ""k-icon k-i-plus"",
                                        click: Allevik.RuleTableDeleteRuleRow
                                    });
                                    $(""#$RuleTableID$ a[btnStyle='btnMerge']"").kendoButton({
                                        spriteCssClass: ""k-icon k-i-group"",
                                        click: Allevik.MergeRuleSelect
                                    });
                                    $(""#$RuleTableID$_CheckAll"").click(function() {
                                        var target = $(this).attr('data-check-target');
                                        if ($(this).prop('checked')) {
                                            $(target).prop('checked', true);
                                        } else {
                                            $(target).prop('checked', false);
                                        }
                                    });
                                    Allevik.CalcRule('$RuleTableID$');
                                    Allevik.ResetMergeByGroupValues('$RuleTableID$');
                                    });
                                    </script>";


        /// <summary>
        /// Outer rule table. Every $...$ token is filled from the dicKeys dictionary built in
        /// ReflectModelOrTable and BuildHtmlTemplate. The hidden baseRow holds the empty template
        /// row, and the PropType_* hidden inputs carry comma-terminated field-name lists for the
        /// page's scripts.
        /// </summary>
        public const string HtmlInit = @"<table class=""RuleContainer"" id=""$RuleTableID$"">
                                    <tr>
                                        <td class=""groupAction""><input type=""checkbox"" id=""$RuleTableID$_CheckAll"" data-check-target="".$RuleTableID$_checkbox"" ></td>
                                        <td class=""groups""></td>
                                        <td class=""logical"">$并且或者$</td>
                                        <td class=""logical"">$字段$</td>
                                        <td class=""logical"">$运算符$</td>
                                        <td class=""logical"">$值$</td>
                                        <td class=""add-remove""></td>
                                    </tr>
                                    <tr id=""baseRow"" style=""display: none"">
                                        $BaseRow$
                                    </tr>
                                    $DefaultValue$
                                    <tr>
                                        <td colspan=""7""><a btnstyle='imgBtnAdd'>$添加新子句$</a> <a btnstyle='btnMerge'>$合并$</a>
                                            <input type=""hidden"" name=""groupCount"" value=""0"" />
                                            <input type=""hidden"" name=""PropType_Decimal"" value=""$PropType_Decimal$"" />
                                            <input type=""hidden"" name=""PropType_DropDown"" value=""$PropType_DropDown$"" />
                                            <input type=""hidden"" name=""PropType_String"" value=""$PropType_String$"" />
                                            <input type=""hidden"" name=""PropType_Date"" value=""$PropType_Date$"" />
                                        </td>
                                    </tr>
                                    <tr>
                                        <td colspan=""7"">
                                            <div class=""LogContent""></div>
                                        </td>
                                    </tr>
                                </table>";

        /// <summary>
        /// One rule row. The checkbox class $RuleTableID$_checkbox matches the check-all target
        /// ".$RuleTableID$_checkbox", so check-all reaches every row. The hidden groupValue input
        /// carries the row's group ids.
        /// </summary>
        public const string RowTemplateHtml = @"<td>
                                            <input type=""checkbox"" class=""$RuleTableID$_checkbox"" /></td>
                                        <td>
                                            <input name='groupValue' type=""hidden"" $defaultGroupValue$ /></td>
                                        <td>$ddlLogic$</td>
                                        <td>$ddlPro$</td>
                                        <td>$ddlOper$</td>
                                        <td>$ddlValue$</td>
                                        <td><a btnstyle='imgBtnAdd' style=""margin-bottom: 0"">$添加$</a> <a btnstyle='imgBtnDel' style=""margin-bottom: 0"">$删除$</a></td>";

        /// <summary>
        /// Script fragment with $id$ and $RuleTableID$ placeholders that binds a Kendo drop-down's
        /// change event to recalculating the rule.
        /// </summary>
        public const string BindDDlChangeEvent = @"$('#$id$').data('kendoDropDownList');
                                                dropdownlist.bind('change', function () { Allevik.CalcRule('$RuleTableID$'); } );";

        /// <summary>
        /// 将一个实体类转化成表
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static DataTable ConvertObj2Table(object o, Type type)
        {
            // Builds a one-row table whose columns come from type and whose values are read by
            // property name from o. Nullable<T> properties become T columns, because DataColumn
            // cannot hold a Nullable type.
            DataTable dt = new DataTable();

            PropertyInfo[] property = type.GetPropertyInfosFromCache();

            //组织表头
            foreach (PropertyInfo info in property)
            {
                var infoType = info.PropertyType;
                //如果属性声明为可为空类型,则取其泛型
                if (info.PropertyType.IsGenericType && info.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    infoType = info.PropertyType.GetGenericArguments()[0];
                }

                dt.Columns.Add(info.Name, infoType);
            }
            //添加数据行
            DataRow specified_row = dt.NewRow();
            foreach (PropertyInfo info in property)
            {
                var temp = ReflectionTool.GetPropertyValue(info.Name, o);
                // DataRow expects DBNull.Value rather than null for an empty cell.
                if (temp == null)
                    temp = DBNull.Value;
                specified_row[info.Name] = temp;
            }
            // Exactly one row is added, so callers always get a single-row table.
            dt.Rows.Add(specified_row);
            return dt;
        }

        /// <summary>
        /// 通过实体动态创建表结构
        /// </summary>
        public static DataTable BuildDataTableByObject(object o, Type type)
        {
            // Same shape as ConvertObj2Table but untyped. Each column keeps the default DataColumn
            // type of string, so every value is stored converted to text.
            DataTable dt = new DataTable();

            // Values are added in the same property order as the columns, which keeps each value
            // in its matching column.
            PropertyInfo[] property = type.GetPropertyInfosFromCache();

            //组织表头
            foreach (PropertyInfo info in property)
            {
                dt.Columns.Add(info.Name);
            }

            //添加数据行
            dt.Rows.Add(property.Select(info => info.GetValue(o)).ToArray());

            return dt;
        }

        /// <summary>
        /// 将实体或表体集合 转换为DataTable
        /// </summary>
        /// <typeparam name="T">实体或表名类型</typeparam>
        /// <returns></returns>
        public static DataTable BuildDataTableByList<T>(List<T> entitys)
        {
            // A null or empty list gives a table with no columns and no rows.
            if (entitys == null || entitys.Count < 1)
            {
                return new DataTable();
            }
            // The runtime type of the first element decides the columns for the whole list.
            Type t = entitys[0].GetType();

            PropertyInfo[] property = t.GetPropertyInfosFromCache();

            DataTable dt = new DataTable();

            foreach (PropertyInfo info in property)
            {
                // Column types come from GetUnNullableType of each property type, not from the
                // property types themselves.
                dt.Columns.Add(info.Name, info.PropertyType.GetUnNullableType());
            }

            foreach (var item in entitys)
            {
                //判断实体对象,要转换的对象是同一个对象
                var itemObj = (object)item;
                // Each element must have exactly the first element's runtime type. A derived or
                // different type throws, even if it shares the properties.
                if (itemObj.GetType() != t)
                {
                    throw new Exception(C.R("要转换的集合元素类型不一致"));
                }
                // The value array follows the property order, so index i lines up with column i.
                object[] objs = new object[property.Length];
                for (int i = 0; i < property.Length; i++)
                {
                    objs[i] = property[i].GetValue(itemObj, null);
                }
                dt.Rows.Add(objs);
            }

            return dt;
        }

        /// <summary>
        /// 通过动态法则构建缓存过滤的实体
        /// </summary>
        /// <param name="ruleSetValues">通过动态配置的</param>
        /// <param name="type">列类型转化</param>
        /// <returns></returns>
        public static string BuildSqlWhereByRuleForDataTable(List<RuleSetValue> ruleSetValues, Type type = null)
        {
            //构建条件
            StringBuilder sb = BuildSqlWhereByRule(ruleSetValues, type);

            // Steps run in order. Single quotes in values are doubled first, then the double
            // quotes that BuildSqlWhereByRule wraps values in become single quotes. For example,
            // the value a'b becomes "a''b" and then 'a''b'. ==NULL and !=NULL must become is null
            // / is not null before == turns into =, or they would end up as =NULL. != becomes the
            // <> that DataTable expressions use.
            string sqlWhere = sb.Replace("'", "''").Replace(@"""", @"'").Replace("==NULL", " is null ").Replace("!=NULL", " is not null ").Replace("==", "=").Replace("!=", "<>").ToString();

            // Rewrites Field.Contains('v') and !Field.Contains('v') into LIKE with * wildcards,
            // the DataTable expression syntax. Group 1 is the field, optionally led by !, and
            // group 2 is the quoted value up to the quote before ")". For example, (Name is not
            // null  AND Name.Contains('abc') ) becomes (Name is not null  AND Name like '*abc*' ).
            sqlWhere = Regex.Replace(sqlWhere, @"(?<item>[\w|!]*?).Contains\((?<value>.*?')\)",
                (Match match) =>
                {
                    if (match.Groups[1].Value.StartsWith("!"))
                    {
                        // Negated case: drops the leading ! and strips only the outer quotes, so
                        // !Name.Contains('abc') gives Name not like '*abc*'.
                        return match.Groups[1].Value.Trim().Remove(0, 1) + " not like '*" + match.Groups[2].Value.Trim().Substring(1, match.Groups[2].Value.Trim().Length - 2) + "*'";
                    }
                    else
                        return match.Groups[1].Value + " like '*" + match.Groups[2].Value.Trim().Replace("'", "") + "*'";
                });
            return sqlWhere;
        }


        /// <summary>
        /// 构建SQL条件
        /// </summary>
        /// <param name="ruleSetValues"></param>
        /// <returns></returns>
        public static string BuildSqlWhereByRuleForDB(List<RuleSetValue> ruleSetValues, Type type = null)
        {
            //构建条件
            StringBuilder sb = BuildSqlWhereByRule(ruleSetValues, type);

            // Same quote and NULL rewriting as the DataTable variant, except lower-case null is
            // also matched and only == is changed, so != is left as it is.
            string sqlWhere = sb.Replace("'", "''").Replace(@"""", @"'")
                .Replace("==NULL", " is null ")
                .Replace("==null", " is null ")
                .Replace("!=NULL", " is not null ")
                .Replace("!=null", " is not null ")
                .Replace("==", "=").ToString();

            // Contains calls become LIKE with % wildcards. The value group stops at the first ")"
            // after the opening parenthesis.
            sqlWhere = Regex.Replace(sqlWhere, @"(?<item>[\w|!]*?).Contains\((?<value>.*?)\)",
                (Match match) =>
                {
                    if (match.Groups[1].Value.StartsWith("!"))
                    {
                        // For !Name.Contains('abc'), removing the ! and the outer quotes yields
                        // Name not like '%abc%'.
                        return match.Groups[1].Value.Remove(0, 1) + " not like '%" + match.Groups[2].Value.Substring(1, match.Groups[2].Value.Length - 2) + "%'";
                    }
                    else
                        return match.Groups[1].Value + " like '%" + match.Groups[2].Value.Trim().Replace("'", "") + "%'";
                });

            return sqlWhere;
        }

        /// <summary>
        /// ruleSetValues转换为筛选对象
        /// </summary>
        /// <param name="ruleSetValues"></param>
        /// <param name="convertValueType">需要解析ConvertValue特性的类型</param>
        /// <param name="filterModelType">获取规则中的属性时使用的类型，一般和query类保持一致</param>
        /// <returns></returns>
        public static StringBuilder BuildSqlWhereByRule(List<RuleSetValue> ruleSetValues, Type convertValueType = null, Type filterModelType = null)
        {
            // in, ni and mc rules are split into one rule per comma value before anything else,
            // and each Op is lower-cased there.
            ruleSetValues = ConvertInNotIn(ruleSetValues);
            if (convertValueType != null)
            {
                // With a type given, rules naming a field that is not a property of that type are
                // dropped, so the property lookups later in the build have a property to read.
                ruleSetValues = ruleSetValues.Where(m => convertValueType.GetPropertyInfoFromCache(m.FiledValue) != null).ToList();
            }
            // Decimal detection falls back to the conversion type when no separate filter model
            // type is given.
            filterModelType = filterModelType ?? convertValueType;
            //拆分出filedValue
            foreach (var item in ruleSetValues)
            {
                if (!string.IsNullOrEmpty(item.Group))
                {
                    // Normalises the group list by dropping empty entries, so ",g1,,g2" becomes
                    // "g1,g2" and a null group becomes "".
                    var temdata = item.Group.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    item.Group = string.Join(",", temdata);
                }
                else
                    item.Group = "";
            }

            var sorted = ruleSetValues;

            // Sorting by SortId is used only when the ids add up to more than zero. Otherwise
            // rules are sorted by their group string, which keeps rules of the same group next to
            // each other. The parenthesis logic below depends on that. OrderBy is stable, so the
            // copies made from one in/ni/mc rule stay together.
            if (ruleSetValues.Sum(m => m.SortId) > 0)
            {
                sorted = ruleSetValues.OrderBy(a => a.SortId).ToList();
            }
            else
                sorted = ruleSetValues.OrderBy(a => a.Group).ToList();
           

            // The result has this shape. Rules C (no group), then A and B (both group g1, B with
            // Logic or) give: C == "x" and ( A == "1" or  B == "2").
            StringBuilder sb = new StringBuilder();

            // Group ids whose "(" has already been written. An id is opened only the first time it
            // is met.
            var groupCollection = new List<string>();


            for (int i = 0; i < sorted.Count; i++)
            {
                //判断是否包含比较模式..
                #region 等于 大于 指定日期前 后2天 日期.

                if (sorted[i].Op == "sdiff")
                {
                    // sdiff means "at least N days ago". A value of 3 becomes the date three days
                    // before now, compared with <=. The date is formatted with the current
                    // culture.
                    double sdiffDate = 0;
                    if (double.TryParse(sorted[i].Val, out sdiffDate))
                    {
                        sorted[i].Val = DateTime.Now.AddDays(sdiffDate * -1).ToString();
                        sorted[i].Op = "<=";
                    }
                    else
                    {
                        // A non-numeric day count aborts the whole build.
                        throw new Exception("rule val '" + sorted[i].Val + "' set error");
                    }
                };

                if (sorted[i].Op == "ediff")
                {
                    double ediffDate = 0;
                    if (double.TryParse(sorted[i].Val, out ediffDate))
                    {
                        // ediff means "N days from now or later". The value is added to now and
                        // compared with >=.
                        sorted[i].Val = DateTime.Now.AddDays(ediffDate).ToString();
                        sorted[i].Op = ">=";
                    }
                    else
                    {
                        throw new Exception("rule val '" + sorted[i].Val + "' set error");
                    }
                }
                #endregion
                //通用性生成sql语句
                if (i > 0)
                {
                    // The first rule's Logic is never written. Each later rule's Logic joins it to
                    // what comes before, and it is placed before any "(" it opens, so it joins the
                    // whole group.
                    sb.Append(sorted[i].Logic + " ");
                }

                string[] groups = sorted[i].Group.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in groups)
                {
                    // Opens one parenthesis per group id not seen yet. A rule in a new group and a
                    // new outer group opens two.
                    if (!groupCollection.Contains(item))
                    {
                        sb.Append("(");
                    }

                    groupCollection.Add(item);
                }

                #region 将值属性,从值转化为key值 如果队形具有 ConvertValueAttribute特性--
                // Must run before quoting. It may change ⊂/⊄ to ==/<> for numeric fields and may
                // swap the value for a key, and it reports whether the field is numeric.
                var isConvert = RebuildCondition(convertValueType, filterModelType, sorted[i]);
                #endregion
                var Val = sorted[i].Val;

                // Text values are wrapped in double quotes with inner double quotes doubled, so
                // a"b becomes "a""b". The DataTable and DB variants later turn these into
                // single-quoted SQL literals.
                if (!isConvert)
                {
                    if (!string.IsNullOrEmpty(Val))
                    {
                        Val = "\"" + Val.Replace("\"", "\"\"") + "\"";
                    }
                    else
                    {
                        // An empty or null text value becomes "", which BuildCondition turns into
                        // an empty-or-null test.
                        Val = "\"\"";
                    }
                }
                else if (!decimal.TryParse(Val, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out _))
                {
                    // Numeric fields stay unquoted and must parse as an invariant-culture decimal,
                    // for example 12.5, or the build throws.
                    throw new Exception("rule val '" + Val + "' set error");
                }


                // The raw value is passed as well, but only the quoted val reaches the clause.
                sb.Append(BuildCondition(sorted[i].FiledValue, sorted[i].Op, Val, sorted[i].Val));


                foreach (var item in groups)
                {
                    if (item == "")
                        continue;
                    if (groupCollection.Contains(item))
                    {
                        // A group closes at the last rule, or when the next rule's group text does
                        // not contain this id.
                        if (i == sorted.Count - 1)
                        {
                            sb.Append(")");
                        }
                        else if (sorted[i + 1].Group.IndexOf(item, StringComparison.Ordinal) == -1)
                        {
                            sb.Append(")");
                        }
                    }
                }
                // A trailing space separates this clause from the next rule's Logic.
                sb.Append(" ");
            }

            return sb;
        }

        /// <summary>
        /// 根据动态条件配置,转化为dbs之前,转化一次
        /// in,ni转化为==  转化为==  ni 转化为<>
        /// </summary>
        /// <param name="ruleSetValues"></param>
        /// <returns></returns>
        private static List<RuleSetValue> ConvertInNotIn(List<RuleSetValue> ruleSetValues)
        {
            // Builds a new list. Rules that are not expanded are the same objects as the input,
            // with their Op lower-cased.
            List<RuleSetValue> ret = new List<RuleSetValue>();
            foreach (var rule in ruleSetValues)
            {
                rule.Op = rule.Op?.ToLower();
                if (rule.Op == "in")
                {
                    // in becomes ==, with the values joined by or. ni becomes <> joined by and. mc
                    // becomes Contains (⊂) joined by or.
                    ret.AddRange(ConvertByCore(rule, "==", "or"));
                }
                else if (rule.Op == "ni")
                {
                    ret.AddRange(ConvertByCore(rule, "<>", "and"));
                }
                else if (rule.Op == "mc")
                {
                    ret.AddRange(ConvertByCore(rule, "⊂", "or"));
                }
                else
                {
                    ret.Add(rule);
                }
            }
            return ret;
        }

        /// <summary>
        /// Splits a comma-valued rule into one rule per value. Each copy gets a fresh GUID group in
        /// front of the original group, so the copies are wrapped in their own parentheses inside
        /// any outer group. For example, F in "a,b" gives ( F == "a" or  F == "b"). The first copy
        /// keeps the original Logic so the expansion joins the preceding rules the same way the
        /// original did.
        /// </summary>
        private static List<RuleSetValue> ConvertByCore(RuleSetValue ruleSetValue, string replaceOperation, string replaceLogic)
        {
            List<RuleSetValue> ret = new List<RuleSetValue>();

            if (CheckCanConvert(ruleSetValue)) //可能没有或者只有一个
            {
                // No split is needed, so the same object is reused with the replacement operator.
                ruleSetValue.Op = replaceOperation;
                ret.Add(ruleSetValue);
                return ret;
            }

            var values = ruleSetValue.Val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var preGroup = Guid.NewGuid().ToString("N");
            for (int j = 0; j < values.Length; j++)
            {
                ret.Add(new RuleSetValue()
                {
                    FiledValue = ruleSetValue.FiledValue,
                    Group = preGroup + "," + ruleSetValue.Group,
                    Logic = j == 0 ? ruleSetValue.Logic : replaceLogic,
                    Op = replaceOperation,
                    Val = values[j],
                    SortId = ruleSetValue.SortId
                });
            }
            return ret;
        }

        /// <summary>
        /// True when no split is needed: the value is empty, has no comma, or has only one
        /// non-empty piece, as with "a,".
        /// </summary>
        private static bool CheckCanConvert(RuleSetValue ruleSetValue)
        {
            if ((!string.IsNullOrEmpty(ruleSetValue.Val) && ruleSetValue.Val.Contains(",")))
            {
                var values = ruleSetValue.Val.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length > 1)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Order matters: the numeric check changes Contains operators before the value is mapped
        /// to a key.
        /// </summary>
        private static bool RebuildCondition(Type convertValueType, Type filterModelType, RuleSetValue sortRuleSetValue)
        {
            #region 小数处理,包含和不包含变相的转化为大于小于
            var isDecimal = PropertyIsDecimal(filterModelType, sortRuleSetValue);
            #endregion

            #region 将转值属性的值操作位键
            PropertyHasConvertValue(convertValueType, sortRuleSetValue);
            #endregion

            return isDecimal;
        }

        /// <summary>
        /// 属性有转换特性,将输入值转化为于内部类属性相等
        /// </summary>
        /// <param name="convertValueType"></param>
        /// <param name="sortRuleSetValue"></param>
        private static void PropertyHasConvertValue(Type convertValueType, RuleSetValue sortRuleSetValue)
        {
            // Swaps a display name for its key when the field's ConvertValueAttribute lists that
            // name. For example, with key "1" named "Open", the value Open becomes 1. If several
            // keys share the name, the first is used.
            if (convertValueType != null)
            {
                //如何当前值为
                var convertValueAttribute = convertValueType
                    .GetPropertyInfoFromCache(sortRuleSetValue.FiledValue)
                    .GetCustomAttributeEx<ConvertValueAttribute>("ConvertValueAttribute");
                if (convertValueAttribute != null)
                {
                    var dicKeyNames = convertValueAttribute.GetKeyNameDictionary();
                    if (dicKeyNames.Any(a => a.Value == sortRuleSetValue.Val))
                    {
                        sortRuleSetValue.Val = dicKeyNames.First(a => a.Value == sortRuleSetValue.Val).Key;
                    }
                }
            }
        }

        /// <summary>
        /// 如果属性为小数,转于大于小于模式转为等于不等于
        /// </summary>
        /// <param name="filterModelType"></param>
        /// <param name="sortRuleSetValue"></param>
        private static bool PropertyIsDecimal(Type filterModelType, RuleSetValue sortRuleSetValue)
        {
            //需要转化为包含或者等于的属性
            bool isDecimal = false;

            // Without a filter model type no field is treated as numeric, so every value is
            // quoted.
            if (filterModelType != null)
            {
                var tempProprty = filterModelType.GetPropertyInfoFromCache(sortRuleSetValue.FiledValue);
                // Only decimal, int and their nullable forms count as numeric. long or double
                // fields are quoted like text.
                isDecimal = tempProprty.PropertyType == typeof(decimal)
                     || tempProprty.PropertyType == typeof(decimal?)
                     || tempProprty.PropertyType == typeof(int)
                     || tempProprty.PropertyType == typeof(int?);
                if (isDecimal)
                {
                    // Contains has no meaning for numbers, so ⊂ becomes equality and ⊄ becomes
                    // inequality.
                    switch (sortRuleSetValue.Op)
                    {
                        case "⊂":
                            sortRuleSetValue.Op = "==";
                            break;
                        case "⊄":
                            sortRuleSetValue.Op = "<>";
                            break;
                    }

                }
            }
            return isDecimal;
        }

        /// <summary>
        /// Emits one clause in the C#-like form that the Sql helpers rewrite. Its ".Contains("
        /// calls and the leading "!" are what their regexes look for.
        /// </summary>
        private static string BuildCondition(string filedValue, string op, string val, string oraValue)
        {
            switch (op)
            {
                // Contains also requires a non-null field, and "not contains" also accepts null
                // fields.
                case "⊂":
                    return $"({filedValue}!=NULL AND {filedValue}.Contains({val}) ) ";

                case "⊄":
                    return $"({filedValue}==NULL OR !{filedValue}.Contains({val}) ) ";

                case "<>":
                    {
                        // Not-equal to an empty string also requires a non-null field, so only
                        // fields with content match.
                        if (val == "\"\"")
                        {
                            return $" ({filedValue} {op.Replace("<>", "!=")} {val}  and {filedValue}!=null ) ";
                        }
                    }
                    break;
                case "==":
                    {
                        // Equal to an empty string also accepts null, so blank and missing values
                        // match together.
                        if (val == "\"\"")
                        {
                            return $" ({filedValue} {op.Replace("<>", "==")} {val}  or {filedValue}==null ) ";
                        }
                    }
                    break;
            }

            // Plain equality and inequality, with <> written as != for the later rewrite.
            if (op == "==" || op == "<>")
                return $" {filedValue} {op.Replace("<>", "!=")} {val}";

            // Other operators pass through, with the ≥ and ≤ shown in the drop-down turned into >=
            // and <=. The <= and >= produced by sdiff/ediff are unchanged.
            return $" {filedValue} {op.Replace("≥", ">=").Replace("≤", "<=")} {val}";
        }
        /// <summary>
        /// 生产帮助文本html
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="paras">需要生成页面的对象</param>
        /// <returns></returns>
        public static HtmlString QtRuleSetting(this IHtmlHelper htmlHelper, RuleSetParams paras)
        {
            // The table HTML must be built first. Building it also fills the placeholder
            // dictionary, and the script is then appended to the same builder.
            StringBuilder sb = BuildHtmlTemplate(htmlHelper, paras);
            sb = BuildScript(paras, sb);
            // Returned as HtmlString, so Razor writes it without further encoding.
            return new HtmlString(sb.ToString());
        }

        /// <summary>
        /// 构建html模板,搜索规则模板
        /// </summary>
        /// <param name="htmlHelper"></param>
        /// <param name="paras"></param>
        private static StringBuilder BuildHtmlTemplate(IHtmlHelper htmlHelper, RuleSetParams paras)
        {
            StringBuilder sb = new StringBuilder();

            // The keys are what gets stored as a rule's Logic and written between clauses.
            Dictionary<string, string> ddlLogic = new Dictionary<string, string>()
                {
                    { "and" , C.R("并且")},
                {    "Or",C.R("或者")}
                };

            // The keys are the operator codes that ConvertInNotIn, PropertyIsDecimal and
            // BuildCondition recognise. The values are the localised labels.
            Dictionary<string, string> ddlOper = new Dictionary<string, string>()
                {
                   {"⊂",C.R("包含")},
                    {"⊄",C.R("不包含")},
                    {"==",C.R("等于")},
                    {"<>",C.R("不等于")},
                    {"≥",C.R("大于等于")},
                    {"≤",C.R("小于等于")},
                    {"sdiff",C.R("几天前")},
                    {"ediff",C.R("几天后")},
                    {"in",C.R("其中之一")},
                    {"ni",C.R("非其中之一")},{"mc",C.R("多包含") }
                };

            Dictionary<string, string> dicKeys = new Dictionary<string, string>();

            // Also fills dicKeys with the header texts, the table id and the PropType lists used
            // by HtmlInit.
            Dictionary<string, string> ddlPro = ReflectModelOrTable(paras, dicKeys);

            // Fields are offered in order of their localised display name.
            ddlPro = ddlPro.OrderBy(a => a.Value).ToDictionary(a => a.Key, a => a.Value);

            // Template row for new clauses. Every control gets a fresh GUID id so copies made by
            // the page do not clash, nothing is preselected, and editing the value recalculates
            // the rule.
            dicKeys.Add("$BaseRow$", QtRuleSet.RowTemplateHtml.Replace("$RuleTableID$", paras.ID).Replace("$defaultGroupValue$", "").Replace("$defaultGroupValue$", "")
                .Replace("$ddlLogic$", QtTextInput.QtDropDownList(htmlHelper, Guid.NewGuid().ToString("N"), ddlLogic, false, false, "")
                .Value).Replace("$ddlPro$", QtTextInput.QtDropDownList(htmlHelper, Guid.NewGuid().ToString("N"), ddlPro, false, true, "")
                .Value).Replace("$ddlOper$", QtTextInput.QtDropDownList(htmlHelper, Guid.NewGuid().ToString("N"), ddlOper, false, false, "")
                .Value).Replace("$ddlValue$", QtTextInput.QtStringText(htmlHelper, Guid.NewGuid().ToString("N"), "", null,
                new Dictionary<string, string>() { { "onchange", "Allevik.CalcRule(\"" + paras.ID + "\")" } })
                .Value)
                .Replace("$添加$", C.R("添加"))
                .Replace("$删除$", C.R("删除")));

            // Each saved rule is rendered as a ready-filled row after the hidden base row.
            if (paras.DefaultValues != null && paras.DefaultValues.Count > 0)
            {
                StringBuilder tempSb = new StringBuilder();
                var dicEvent = new Dictionary<string, string>() { { "change", "function(){Allevik.CalcRule(\"" + paras.ID + "\")}" } };
                //排序Model中的属性.
                if (paras.DefaultValues.Sum(m => m.SortId) > 0)
                {
                    // Reorders the caller's DefaultValues list in place when sort ids are set.
                    paras.DefaultValues = paras.DefaultValues.OrderBy(a => a.SortId).ToList();
                }
                foreach (var rule in paras.DefaultValues)
                {
                    // The data='data' attribute marks these rows apart from the header, template
                    // and footer rows.
                    tempSb.Append("<tr data='data'>");

                    // The group text is HTML-encoded because it goes inside a single-quoted value
                    // attribute.
                    tempSb.Append(QtRuleSet.RowTemplateHtml.Replace("$RuleTableID$", paras.ID).Replace("$defaultGroupValue$", "value='" + System.Net.WebUtility.HtmlEncode(rule.Group) + "'")
                .Replace("$添加$", C.R("添加"))
                .Replace("$删除$", C.R("删除"))
                .Replace("$ddlLogic$", QtTextInput.QtDropDownList(htmlHelper, Guid.NewGuid().ToString("N"), ddlLogic, false, false, rule.Logic, false, false, false, dicEvent)
                .Value).Replace("$ddlPro$", QtTextInput.QtDropDownList(htmlHelper, Guid.NewGuid().ToString("N"), ddlPro, false, true, rule.FiledValue, false, false, false, dicEvent)
                .Value).Replace("$ddlOper$", QtTextInput.QtDropDownList(htmlHelper, Guid.NewGuid().ToString("N"), ddlOper, false, false, rule.Op, false, false, false, dicEvent)
                .Value).Replace("$ddlValue$", QtTextInput.QtStringText(htmlHelper, Guid.NewGuid().ToString("N"), rule.Val, null, new Dictionary<string, string>()
                { { "onchange", "Allevik.CalcRule(\"" + paras.ID + "\")" }
                }).Value
                ));
                    tempSb.Append("</tr>");
                }

                // Both placeholder entries must be in dicKeys before HtmlInit is filled below.
                // Dictionary.Add throws on a repeated key, so each key can be added only once per
                // call.
                dicKeys.Add("$DefaultValue$", Base.ReplaceKeysFileds(tempSb.ToString(), dicKeys));
            }
            else
            {
                dicKeys.Add("$DefaultValue$", "");
            }

            sb.Append(Base.ReplaceKeysFileds(QtRuleSet.HtmlInit, dicKeys));

            return sb;
        }

        /// <summary>
        /// Adds the table id and header labels to dicKeys, then returns field name to display name.
        /// The fields come from the type T when it is set, otherwise from the columns of T_Table.
        /// </summary>
        private static Dictionary<string, string> ReflectModelOrTable(RuleSetParams paras, Dictionary<string, string> dicKeys)
        {
            #region 通过Model获得KeyValue
            var ddlPro = new Dictionary<string, string>();

            dicKeys.Add("$RuleTableID$", paras.ID);
            dicKeys.Add("$并且或者$", C.R("并且或者"));
            dicKeys.Add("$字段$", C.R("字段"));
            dicKeys.Add("$运算符$", C.R("运算符"));
            dicKeys.Add("$值$", C.R("值"));
            dicKeys.Add("$添加新子句$", C.R("添加新子句"));
            dicKeys.Add("$合并$", C.R("合并"));

            if (paras.T != null)
            {
                //通过属性
                PropertyInfo[] pinfos = paras.T.GetPropertyInfosFromCache();


                // Keeps properties marked DTORuleAttribute. It also keeps non-generic properties
                // that have neither DTOQueryAttribute nor DTOEditAttribute, a query attribute that
                // is not hidden, or an edit attribute with a group name and a non-hidden control.
                // Nullable<T> is generic, so nullable properties reach the list only through
                // DTORuleAttribute.
                var properties = pinfos.Where(propertyInfo =>
                    //DTORuleAttribute 要求参数
                    propertyInfo.GetCustomAttribute<DTORuleAttribute>() != null
                    ||
                   //DTOQueryAttribute  , 没有 DTOQueryAttribute 与 DTOEditAttribute 特性的情况
                    (((propertyInfo.GetCustomAttributeEx<DTOQueryAttribute>("DTOQueryAttribute") == null
                    && propertyInfo.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute") == null)
                    //包含 DTOQueryAttribute 特性, 且 //不隐藏该字段                   //包含 DTOEditAttribute 且 //有已被指定的分组  , // 输入类型不是隐藏型
                    || ((propertyInfo.GetCustomAttributeEx<DTOQueryAttribute>("DTOQueryAttribute") != null && !propertyInfo.GetCustomAttributeEx<DTOQueryAttribute>("DTOQueryAttribute").IsHidden)
                    || (propertyInfo.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute") != null && propertyInfo.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").GroupName != "" && propertyInfo.GetCustomAttributeEx<DTOEditAttribute>("DTOEditAttribute").CType != DTOEditAttribute.ControlType.Hidden)
                    ))
                    && !propertyInfo.PropertyType.IsGenericType)
                ).ToArray();

                // Display names are looked up by the upper-cased property name.
                ddlPro = properties.ToDictionary(propertyInfo => propertyInfo.Name, propertyInfo => CacheResources.GetResourceName(propertyInfo.Name.ToUpper()));

                #region 字段属性 为DateTime类型的字符
                StringBuilder namesTempDate = new StringBuilder();
                // Each list is comma-terminated, like "A,B,". One builder is reused for several
                // lists and cleared after each one is read.
                foreach (var propertyInfo in properties.Where(a => a.PropertyType == typeof(DateTime)))
                {
                    namesTempDate.Append(propertyInfo.Name + ",");
                }
                dicKeys.Add("$PropType_Date$", namesTempDate.ToString());
                namesTempDate.Clear();
                #endregion

                #region 字段属性 为string类型的字符
                StringBuilder namesTempDDL = new StringBuilder();

                foreach (var propertyInfo in properties.Where(a => a.PropertyType == typeof(string)))
                {

                    // String fields with ConvertValueAttribute go to the drop-down list. Other
                    // strings go to the plain-text list.
                    if (propertyInfo.GetCustomAttributeEx<ConvertValueAttribute>() != null)
                    {
                        namesTempDDL.Append(propertyInfo.Name + ",");
                    }
                    else
                    {
                        namesTempDate.Append(propertyInfo.Name + ",");
                    }
                }

                dicKeys.Add("$PropType_DropDown$", namesTempDDL.ToString());

                dicKeys.Add("$PropType_String$", namesTempDate.ToString());
                namesTempDate.Clear();
                #endregion

                #region 字段属性 为decimal类型的字符
                // Only non-nullable decimal properties are listed. int fields are treated as
                // numeric when the where clause is built but are not listed here.
                foreach (var propertyInfo in properties.Where(a => a.PropertyType == typeof(decimal)))
                {
                    namesTempDate.Append(propertyInfo.Name + ",");
                }
                dicKeys.Add("$PropType_Decimal$", namesTempDate.ToString());
                namesTempDate.Clear();
                #endregion
            }
            else
            {
                StringBuilder namesTempDate = new StringBuilder();
                StringBuilder namesTempString = new StringBuilder();
                StringBuilder namesTempDecimal = new StringBuilder();

                //处理如果是dataTable
                foreach (DataColumn dataColumn in paras.T_Table.Columns)
                {
                    // In table mode the lists hold upper-cased column names, while the field
                    // drop-down keys keep the column's own case.
                    if (!ddlPro.ContainsKey(dataColumn.ColumnName.ToUpper()))
                    {
                        ddlPro.Add(dataColumn.ColumnName, CacheResources.GetResourceName(dataColumn.ColumnName.ToUpper()));
                    }

                    // MySQL and Oracle date types count as dates, and OracleNumber counts as
                    // decimal. Every other column type is listed as a string.
                    if (dataColumn.DataType == typeof(System.DateTime) || dataColumn.DataType == typeof(DateTime?) 
                        || dataColumn.DataType == typeof(MySqlDateTime) || dataColumn.DataType == typeof(MySqlDateTime?)
                        || dataColumn.DataType == typeof(OracleDate) || dataColumn.DataType == typeof(OracleDate?))
                    {
                        namesTempDate.Append(dataColumn.ColumnName.ToUpper() + ",");
                    }
                    else if (dataColumn.DataType == typeof(decimal) || dataColumn.DataType == typeof(decimal?) || dataColumn.DataType == typeof(OracleNumber) || dataColumn.DataType == typeof(OracleNumber?))
                    {
                        namesTempDecimal.Append(dataColumn.ColumnName.ToUpper() + ",");
                    }
                    else
                    {
                        namesTempString.Append(dataColumn.ColumnName.ToUpper() + ",");
                    }
                }

                dicKeys.Add("$PropType_Date$", namesTempDate.ToString());

                dicKeys.Add("$PropType_String$", namesTempString.ToString());

                dicKeys.Add("$PropType_Decimal$", namesTempDecimal.ToString());
            }

            #endregion
            return ddlPro;
        }

        /// <summary>
        /// 构建html脚本
        /// </summary>
        /// <param name="sb"></param>
        /// <returns></returns>
        private static StringBuilder BuildScript(RuleSetParams paras, StringBuilder sb)
        {
            // Only $RuleTableID$ appears in the script, so one replacement fills it.
            sb.Append(QtRuleSet.JsInit.Replace("$RuleTableID$", paras.ID));
            return sb;
        }
    }
}
