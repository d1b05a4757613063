using System.Data;
using Allevik.FrameWorkCore.FileEx;
using Microsoft.AspNetCore.Mvc;

namespace Allevik.Example.Controllers
{
    /// <summary>
    /// An Excel download behind the login filter: the framework writes the .xls into the response body.
    /// </summary>
    public class ExcelController : Controller
    {
        public void Orders(string code, string qty)
        {
            var ds = new DataSet();
            var t = ds.Tables.Add("Orders");
            t.Columns.Add("Code");
            t.Columns.Add("Qty");
            t.Rows.Add(code, qty);
            Response.ContentType = "application/vnd.ms-excel";
            OperExcel.ExportDataSetForHttpDownload(ds, "orders.xls", Response);
        }
    }
}
