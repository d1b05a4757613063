/*
 * Expands a foreach block. The source is a JSON array or XML node set taken from an earlier
 * response or from the variable dictionary. The block's action template runs once per element,
 * with that element's fields exposed as "@item.field" variables, and each result is appended to
 * segmentCache. Nested blocks are linked through a shared dictionary keyed by their marker text,
 * and a parent runs and drains every child found in its action for each of its own elements.
 * Compute returns the collected text and empties the cache, so Each must run before Compute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using Newtonsoft.Json.Linq;
using System.Xml.XPath;
using System.Xml;
namespace Allevik.FrameWorkCore.WebDataHub
{
    /// <summary>
    /// Builds text by running an action template once per element of a JSON array or XML node set; the output
    /// collects in segmentCache until Compute drains it.
    /// </summary>
    public class ForeachQtExpression : FuncQtExpression
    {
        private StringBuilder segmentCache;
        /// <summary>
        /// Registry of foreach expressions keyed by the marker text that appears in a parent's
        /// template. It is the same dictionary object the caller passed, not a copy.
        /// </summary>
        private Dictionary<string, ForeachQtExpression> foreachExprDic;
        public ForeachQtExpression(RequestContext currentRequest, string orgExperession, RequestCollenction requests, Dictionary<string, object> varDic, Dictionary<string, ForeachQtExpression> qtDic, string id) : base(currentRequest, orgExperession, requests, varDic)
        {
            this.foreachExprDic = qtDic;
            // Any registered expression whose key occurs in this expression's text becomes a
            // child: this expression is flagged HasSubForeach and becomes the child's
            // ParentForeach. A null or empty registry leaves HasSubForeach false.
            if (qtDic != null)
            {
                if (qtDic.Count > 0)
                {
                    foreach (KeyValuePair<string, ForeachQtExpression> dic in qtDic)
                    {
                        if (orgExperession.IndexOf(dic.Key) > -1)
                        {
                            this.HasSubForeach = true;
                            dic.Value.ParentForeach = this;
                        }
                    }
                }
            }
            this.segmentCache = new StringBuilder();
            this.Id = id;
        }
        public string Id { set; get; }
        public bool HasSubForeach { set; get; }
        public ForeachQtExpression ParentForeach { set; get; }
        public override string Compute()
        {
            // Reading clears the cache, so a second Compute without another Each returns an empty
            // string.
            string result = this.segmentCache.ToString();
            this.segmentCache.Clear();
            return result;
        }
        public static ComboxClass<string, string, XPathNodeIterator, JToken> ParserForeachArrary(string orgExpression, RequestCollenction requests, Dictionary<string, object> varDic)
        {
            // Splitting on "@{" and "@}" separates the header from the block. afters[1] is the
            // action text, so for "...@{<x>@row.id</x>@}" the action is "<x>@row.id</x>". The
            // header is reduced by getBracketsInnerText and then split into words.
            string[] afters = orgExpression.Split(new string[] { "@{", "@}" }, StringSplitOptions.RemoveEmptyEntries);
            string before = ExpressionParser.getBracketsInnerText(afters[0]).Trim();
            string action = afters[1];
            // defs[0] is the item name used in "@item.field" keys, defs[2] is the source
            // expression, and the middle word is not read. Fewer than three words throws
            // IndexOutOfRangeException, which Each catches and logs.
            string[] defs = before.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            string itemName = defs[0];
            string currVarName = defs[2];
            string expStr = null;
            var response = EncryptQtExpression.GetResponsebyExpr(currVarName, requests, out expStr);
            ComboxClass<string, string, XPathNodeIterator, JToken> v = new ComboxClass<string, string, XPathNodeIterator, JToken>() { v1 = itemName, v2 = action };
            // A JSON response supplies a token in v4 and an XML response a node iterator in v3.
            // Any other ResultType leaves both null.
            if (response != null)
            {
                switch (response.ResultType)
                {
                    case ResponseType.Json:
                        JToken arry = response.GetJobjectValue(expStr);
                        v.v4 = arry;
                        break;
                    case ResponseType.Xml:
                        XPathNodeIterator xarry = response.GetXmlObjValue(expStr);
                        v.v3 = xarry;
                        break;
                }
            }
            else
            {
                // Without a matching response, the source name is looked up lower-cased in varDic.
                // Only JToken or XPathNodeIterator values are used from there.
                if (varDic.ContainsKey(currVarName.ToLower()))
                {
                    object obj = varDic[currVarName.ToLower()];
                    if (obj is JToken)
                        v.v4 = obj as JToken;
                    else if (obj is XPathNodeIterator)
                        v.v3 = obj as XPathNodeIterator;
                }
            }
            return v;
        }
        private ComboxClass<string, string, XPathNodeIterator, JToken> parserForeachArrary()
        {
            return ForeachQtExpression.ParserForeachArrary(this.OrgExperession, this.Requests, VarDic);
        }
        private string parserForeachEachAction(string actionExpr, string currItemName, object currItem, ResponseType currItemType)
        {
            //动作表达式
            Dictionary<string, object> copy = new Dictionary<string, object>(VarDic);            
            // Each child whose key appears in the action is run against its own source. Its
            // drained output then replaces the key, once per element of this loop.
            if (HasSubForeach)
            {
                //说明有子表达式               
                foreach (KeyValuePair<string, ForeachQtExpression> qc in this.foreachExprDic)
                {
                    if (actionExpr.IndexOf(qc.Key) > -1)
                    {
                        qc.Value.Each();
                        actionExpr = actionExpr.Replace(qc.Key, qc.Value.Compute());
                    }
                }
            }
            // GetExpValue gets a copy by ref, and VarDic then takes whatever dictionary it leaves.
            // Variables the action sets therefore carry over to later elements.
            string resut = ExpressionParser.GetExpValue(actionExpr, CurrentRequest, Requests, ref copy);            
            VarDic = copy;
            // Every variable key is then replaced textually by its value, longest key first, so a
            // key that is a prefix of another (such as "@i.a" and "@i.ab") does not clash.
            foreach (KeyValuePair<string, object> s in VarDic.OrderByDescending(k => k.Key.Length))
                resut = resut.Replace(s.Key, s.Value.ToString());
            LogEx.LogInfo(string.Format("本次foreach替换结果：{0}", resut));
            return resut;
        }

        public void Each()
        {
            try
            {
                //foreach 解析数据
                ComboxClass<string, string, XPathNodeIterator, JToken> v = parserForeachArrary();
                // Nothing is produced when the source resolved to neither an XML iterator nor a
                // JSON token.
                if (v != null && (v.v3 != null || v.v4 != null))
                {
                    if (v.v3 != null)
                    {
                        // Each node's child elements are exposed as "@item.name", as for JSON below.
                        foreach (XPathNavigator b in v.v3)
                        {
                            // Each child element of an XML node becomes an "@item.name" variable
                            // after Response.transferrExp is applied with the request template.
                            // For example, <id>7</id> under item "row" sets "@row.id".
                            foreach (XPathNavigator node in b.SelectChildren(XPathNodeType.Element))
                                VarDic[string.Format("@{0}.{1}", v.v1, node.Name)] = Response.transferrExp(node.Value, CurrentRequest.Request.RequestTemplate);
                            segmentCache.Append(parserForeachEachAction(v.v2, v.v1, b, ResponseType.Xml));
                        }
                    }
                    else if (v.v4 != null)
                    {
                        // For JSON, the source's children are the elements, and each element's
                        // members are read as JProperty. A child that is not a property throws,
                        // and the catch then ends the loop.
                        JEnumerable<JToken> jt = v.v4.Children();
                        foreach (JToken b in jt)
                        {
                            foreach (JProperty token in b)
                            {
                                string itemExpr = string.Format("@{0}.{1}", v.v1, token.Name);
                                // Keys are overwritten rather than cleared, so a property missing
                                // from a later element keeps the value from an earlier one.
                                if (VarDic.ContainsKey(itemExpr)) VarDic[itemExpr] = Response.transferrExp(token.Value.ToString(), CurrentRequest.Request.RequestTemplate); else VarDic.Add(itemExpr, Response.transferrExp(token.Value.ToString(), CurrentRequest.Request.RequestTemplate));
                            }                            
                            string r = parserForeachEachAction(v.v2, v.v1, b, ResponseType.Json);
                            segmentCache.Append(r);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and stops the loop; segments already appended stay in
                // segmentCache.
                LogEx.LogError(new Exception("ForeachQtExpression.Each.Error", ex));
            }
        }

        

        private string getJobjectItemValue(string name, JToken jObj)
        {
            return jObj[name].ToString();
        }

    }


    
}
