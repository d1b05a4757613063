/*
 * Decides whether a request's condition holds by reading values from earlier responses. Parser
 * handles one comparison, or a bare three-word form that yields a JSON token; it returns the
 * current request when the condition holds and null when it does not. MultConditionParser handles
 * conditions joined by && or ||. It resolves every left-side path, writes the values into a
 * one-row DataTable with one column per path, rewrites the condition into a DataTable.Select
 * filter and reports whether the row matches. Malformed parts are logged through LogEx instead of
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System.Linq;
using System.Xml.XPath;
namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// Condition解析类
    /// </summary>
    public class ConditionParser
    {

        
        /// <summary>
        /// 解析单个表达式
        /// </summary>
        public static RequestContext Parser(string condition, RequestContext currentRequest, RequestCollenction requests, out JToken jtoken, out string itemName)
        {
            //解析语法
            string signo = null;
            // Operators are tested in this order so that "<>" is found before its own ">" and "<"
            // characters. A condition holding "==" is always treated as equality, even if it also
            // contains another symbol.
            if (condition.IndexOf("==") > -1) signo = "==";
            else if (condition.IndexOf("<>") > -1) signo = "<>";
            else if (condition.IndexOf(">") > -1) signo = ">";
            else if (condition.IndexOf("<") > -1) signo = "<";
            if (!string.IsNullOrEmpty(signo))
            {
                // Splitting drops empty pieces but does not trim, so spaces around the operator
                // stay in both sides. "a==b==c" gives three parts, and only the first two are
                // read.
                string[] cons = condition.Split(new string[] { signo }, StringSplitOptions.RemoveEmptyEntries);
                // With fewer than two parts the error is logged and the method falls through to
                // return null; for example "==x" splits to just "x".
                if (cons.Length < 2)
                {
                    LogEx.LogError("condition表达式错误:" + condition);
                }
                else
                {
                    string expStr = null;
                    // GetResponsebyExpr maps the left side to a response plus an expression
                    // string, expStr, that is then read from that response. A null response is
                    // logged as an error below.
                    var response = EncryptQtExpression.GetResponsebyExpr(cons[0], requests, out expStr);
                    if (response != null)
                    {
                        // The comparisons below allow value to be null, and the "==" and "<>"
                        // branches test for that case explicitly.
                        string value = response.GetJobjStrValue(expStr);
                        int nt = 0; int nc = 0;
                        DateTime ntime = DateTime.MinValue; DateTime nctime = DateTime.MinValue;
                        switch (signo)
                        {
                            case "==":
                                // Equality holds in three cases: value is null and the right side
                                // reads "null" in any letter case; value is empty and the right
                                // side is two single quotes; or both texts match ignoring case.
                                // For example, value "OK" with right side "ok" passes.
                                if (value == null && cons[1].ToLower() == "null" || (value == "" && cons[1] == "''") ||
                                    value?.ToLower() == cons[1].ToLower())
                                {
                                    jtoken = null;
                                    itemName = null;
                                    return currentRequest;
                                }
                                break;
                            case "<>":
                                // When the right side is exactly "null" or two single quotes, the
                                // test is "value is not empty". Otherwise it is a case-insensitive
                                // mismatch, and a null value counts as different from any such
                                // text.
                                if ((cons[1] == "null" || cons[1] == "''") ? !string.IsNullOrEmpty(value) : value?.ToLower() != cons[1].ToLower())
                                {
                                    jtoken = null;
                                    itemName = null;
                                    return currentRequest;
                                }
                                break;
                            case ">":
                                // Dates are tried first, then integers. If both sides parse as
                                // dates but the comparison fails, the integer test is not tried.
                                // There is no text comparison, so values that parse as neither
                                // give false.
                                if (DateTime.TryParse(value, out ntime) && DateTime.TryParse(cons[1], out nctime))
                                {
                                    if (ntime > nctime)
                                    {
                                        jtoken = null;
                                        itemName = null;
                                        return currentRequest;
                                    }
                                }
                                else if (int.TryParse(value, out nt) && int.TryParse(cons[1], out nc))
                                {
                                    if (nt > nc)
                                    {
                                        jtoken = null;
                                        itemName = null;
                                        return currentRequest;
                                    }
                                }
                                break;
                            case "<":
                                // Same order as the ">" branch, dates first and then integers,
                                // with the comparison reversed.
                                if (DateTime.TryParse(value, out ntime) && DateTime.TryParse(cons[1], out nctime))
                                {
                                    if (ntime < nctime)
                                    {
                                        jtoken = null;
                                        itemName = null;
                                        return currentRequest;
                                    }
                                }
                                else if (int.TryParse(value, out nt) && int.TryParse(cons[1], out nc))
                                {
                                    if (nt < nc)
                                    {
                                        jtoken = null;
                                        itemName = null;
                                        return currentRequest;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else LogEx.LogError("condition表达式错误：" + condition);
                }
            }
            else
            {
                //目前只支持一项
                string[] defs = condition.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                // With no operator, the condition is read as whitespace-separated words. The first
                // word is returned as itemName, the third is the source expression, and the second
                // is not read. For "row in @Request1_RESPBODY.resp.list", itemName is "row" and
                // jtoken is what GetJobjectValue returns for that path. Fewer than three words
                // gives null.
                if (defs != null && defs.Length > 2)
                {
                    string currVarName = defs[2];
                    string expStr = null;
                    var response = EncryptQtExpression.GetResponsebyExpr(currVarName, requests, out expStr);
                    if (response != null)
                    {
                        itemName = defs[0];
                        jtoken = response.GetJobjectValue(expStr);
                        // In this form the condition counts as met whenever the source response
                        // resolves, whatever the token holds, including a null token.
                        return currentRequest;
                    }
                }
            }
            // Every path that does not return earlier ends here: both out values are cleared, and
            // null signals that the condition does not hold.
            itemName = null; jtoken = null;
            return null;
        }
        /// <summary>
        /// 复合表达式解析
        /// rs=@Request1_RESPBODY.resp.status=='0' && @host.backurl=='http://127.0.0.1:7003/XPAY/carPayCallBack.do'
        /// </summary>
        public static bool MultConditionParser(string conditions, RequestContext currentRequest, RequestCollenction requests)
        {

            // Splitting on both joiners loses which one stood between the parts. That information
            // survives only in the original conditions string, which is what the filter at the end
            // evaluates.
            string[] condens = conditions.Split(new string[] { "&&", "||" }, StringSplitOptions.RemoveEmptyEntries);
            List<ComboxClass<string, DataColumn>> cols = new List<ComboxClass<string, DataColumn>>();
            // nedic maps each left-side text, exactly as written including spaces, to a generated
            // column name. The same path used twice therefore shares one column.
            Dictionary<string, string> nedic = new Dictionary<string, string>();
            foreach (string each in condens)
            {
                string signo = null;
                // Here "=" is tested first, so both the "==" and "=" forms count as equality.
                if (each.IndexOf("=") > -1) signo = "=";
                else if (each.IndexOf("<>") > -1) signo = "<>";
                else if (each.IndexOf(">") > -1) signo = ">";
                else if (each.IndexOf("<") > -1) signo = "<";
                if (!string.IsNullOrEmpty(signo))
                {
                    // For "@a.s=='0'", the split on "=" leaves an empty middle piece that
                    // RemoveEmptyEntries discards. cons[0] is then "@a.s" and cons[1] is the
                    // quoted literal '0', which stays in the filter text.
                    string[] cons = each.Split(new string[] { signo }, StringSplitOptions.RemoveEmptyEntries);
                    if (cons.Length < 2)
                    {
                        LogEx.LogError("condition表达式错误:" + each);
                    }
                    else
                    {
                        int nt = 0; int nc = 0;
                        DateTime ntime = DateTime.MinValue; DateTime nctime = DateTime.MinValue;
                        string expStr = null;
                        var response = EncryptQtExpression.GetResponsebyExpr(cons[0], requests, out expStr);
                        if (response != null)
                        {
                            string value = response.GetJobjStrValue(expStr);
                            string repName = null;
                            if (nedic.ContainsKey(cons[0]))
                                repName = nedic[cons[0]];
                            else
                            {
                                // The "N" format gives 32 hex digits without hyphens, so the
                                // column name is "col" followed by letters and digits only.
                                repName = "col" + Guid.NewGuid().ToString("N");
                                nedic.Add(cons[0], repName);
                            }
                            switch (signo)
                            {
                                case "=":
                                case "<>":
                                    // The row keeps the raw text value, and the filter compares it
                                    // with the literal written on the right of the operator.
                                    cols.Add(new ComboxClass<string, DataColumn>() { v1 = value, v2 = new DataColumn(repName, typeof(string)) });
                                    break;
                                case ">":
                                case "<":
                                    // For > and <, the column type comes from the parse: DateTime
                                    // if both sides are dates, int if both are ints; otherwise the
                                    // column holds no value, so the sub-condition is false.
                                    if (DateTime.TryParse(value, out ntime) && DateTime.TryParse(cons[1], out nctime))
                                        cols.Add(new ComboxClass<string, DataColumn>() { v1 = value, v2 = new DataColumn(repName, typeof(DateTime)) });
                                    else if (int.TryParse(value, out nt) && int.TryParse(cons[1], out nc))
                                        cols.Add(new ComboxClass<string, DataColumn>() { v1 = value, v2 = new DataColumn(repName, typeof(int)) });
                                    else
                                        cols.Add(new ComboxClass<string, DataColumn>() { v1 = null, v2 = new DataColumn(repName, typeof(string)) });
                                    break;
                                default:
                                    break;
                            }
                        }
                        else LogEx.LogError("condition表达式错误：" + each);
                    }

                }
                else LogEx.LogError("condition表达式错误:" + each);
            }
            // When no part produced a column, the whole condition is false.
            if (cols.Any())
            {
                // One row holds all values, one column per path, and the rewritten expression is
                // run as a DataTable.Select filter; a match means the whole condition is true.
                DataTable ds = new DataTable();
                // Grouping by name adds each shared column once, because a DataTable rejects two
                // columns with the same name.
                ds.Columns.AddRange(cols.GroupBy(x => x.v2.ColumnName).Select(x => x.First().v2).ToArray());
                DataRow dr = ds.NewRow();
                foreach (ComboxClass<string, DataColumn> c in cols)
                {
                    // A repeated path writes its value again into the same column.
                    dr[c.v2.ColumnName] = c.v1;
                }
                ds.Rows.Add(dr);
                // && and || become and/or, == becomes =, and each path is replaced by its column
                // name so the filter can name it.
                string newindex = conditions.Replace("&&", " and ").Replace("||", " or ").Replace("==", "=");
                // For "@a.s=='0' && @b.x=='y'" the filter becomes roughly "colA='0' and colB='y'",
                // where colA and colB are the generated names for the two paths.
                foreach (KeyValuePair<string, string> wc in nedic)
                {
                    newindex = newindex.Replace(wc.Key, wc.Value);
                }
                // Select evaluates the filter against the single row, so any returned row means
                // the combined condition is true.
                DataRow[] nrow = ds.Select(newindex);
                return nrow != null && nrow.Length > 0;
            }
            else return false;            
        }
    }
}
