/*
 * Renders an empty div and a script that, once the page is ready, turns it into a Kendo UI
 * TreeView fed by the caller's data source expression. Unless isOnlyView is set, it also turns on
 * checkboxes and emits two global JavaScript helpers, findCheck and checkedNodeIds, that page code
 * can call to gather ids of checked nodes. TreeSource's members carry the node field names the
 * tree reads, with items holding children.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Allevik.FrameWorkCore.WebUI
{
    public class TreeSource
    {
        public string id { get; set; }
        public string text { get; set; }
        public bool expanded { set; get; }
        public string spriteCssClass { set; get; }
        /// <summary>
        /// The @ prefix lets the C# keyword be used, so the member is named checked, the field the
        /// tree reads for a node's checkbox state.
        /// </summary>
        public bool @checked { get; set; }

        public TreeSource()
        {
            items = new List<TreeSource>();
        }

        public List<TreeSource> items;
    }


    //tree扩展，默认开启所有父节点勾选所有子节点
    public static class QtTree
    {
        public static HtmlString QtTreeview(this IHtmlHelper htmlHelper,
            string id, string source, bool isOnlyView = false, bool isCheckChildren = true,
            Dictionary<string, string> htmlAttributes = null
            )
        {
            htmlAttributes = htmlAttributes ?? new Dictionary<string, string>();
            // Only the "id" key of htmlAttributes is read; a non-empty value there replaces the id
            // argument, e.g. id "tree1" with {"id":"deptTree"} renders a div with id deptTree.
            string htmlId = htmlAttributes.ContainsKey("id") ? htmlAttributes["id"] : "";
            id = string.IsNullOrEmpty(htmlId) ? id : htmlId;

            StringBuilder sb = new StringBuilder();

            sb.Append("<div id='" + id + "'></div>");

            sb.Append("<script>");
            sb.Append("$(function () {");
            sb.Append("$(\"#" + id + "\").kendoTreeView({");
            if (!isOnlyView)
            {
                sb.Append("checkboxes: {");
                if (isCheckChildren)
                    sb.Append("checkChildren: true");
                else
                    sb.Append("checkChildren: false");
                sb.Append("},");
            }
            // source is copied into the script verbatim as the dataSource value, so it must
            // already be a JavaScript expression such as a JSON array.
            sb.Append("dataSource: " + new HtmlString(source).ToString());
            sb.Append("});");
            sb.Append("});");

            if (!isOnlyView)
            {
                //传入id节点，判断他是否被勾选，如果他或者他的子节点是勾选的，返回true
                sb.Append("function findCheck(nodes){if(nodes.checked){return true}if(nodes.hasChildren){var children=nodes.children.view();for(var i=0;i<children.length;i++){if(children[i].checked){return true}if(children[i].hasChildren){var result=findCheck(children[i]);if(result){return true}}}}}");
                //返回有效id字符串，有效id的含义是自己被勾选了或者自己的子节点是被勾选的
                sb.Append("function checkedNodeIds(nodes,checkedNodes){for(var i=0;i<nodes.length;i++){if(findCheck(nodes[i])){if($.inArray(nodes[i],checkedNodes)==-1){checkedNodes.push(nodes[i].id)}}if(nodes[i].hasChildren){checkedNodeIds(nodes[i].children.view(),checkedNodes)}}}");
            }

            sb.Append("</script>");
            return new HtmlString(sb.ToString());
        }
    }
}
