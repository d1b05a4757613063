/*
 * Tests drive OperExcel through its export, import-template and reading paths, and compare the
 * workbooks as text. The helpers form a round trip: Write captures what an OperExcel method puts
 * on a stream, Read stores those bytes in a fresh temp file and returns ReadExcelToDataSet's
 * tables, and Row and Header turn cells and titles into string arrays for Assert.Equal. Login runs
 * before the export that depends on a tenant-cached TemplateSet, because that cache is keyed by
 * the user's TTID. The template tests open the bytes with NPOI's HSSFWorkbook instead, to inspect
 * comments, fonts and styles that a DataSet does not carry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.FileEx;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.Utility;
using Aspose.Cells;
using Microsoft.AspNetCore.Http;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace Allevik.FrameWorkCore.Tests.Excel
{
    /// <summary>
    /// Excel export, import templates, reading and the error workbook through OperExcel (Aspose.Cells stand-in over NPOI).
    /// </summary>
    public class ExcelTests
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so parallel theory cases never share
        /// a path.
        /// </summary>
        internal static string TempFile(string ext)
        {
            return Path.Combine(Path.GetTempPath(), "excel_" + Guid.NewGuid().ToString("N") + ext);
        }

        /// <summary>
        /// ReadExcelToDataSet takes a path, not a stream, so the bytes go to disk first; the
        /// extension defaults to .xls.
        /// </summary>
        internal static DataSet Read(byte[] bytes, string ext = ".xls")
        {
            var path = TempFile(ext);
            File.WriteAllBytes(path, bytes);
            return OperExcel.ReadExcelToDataSet(path);
        }

        /// <summary>
        /// ToArray copies the whole buffer whatever the stream position is, and it still works if
        /// the writer has closed the stream.
        /// </summary>
        internal static byte[] Write(Action<Stream> write)
        {
            using (var ms = new MemoryStream())
            {
                write(ms);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Every cell is compared through ToString, so an empty cell comes out as "" (the second
        /// order's missing Due) and numbers come out as text such as "5".
        /// </summary>
        internal static string[] Row(DataTable t, int i)
        {
            return t.Rows[i].ItemArray.Select(v => v.ToString()).ToArray();
        }

        /// <summary>
        /// The column names are the titles the reader took from each sheet's first row, in sheet
        /// order.
        /// </summary>
        internal static string[] Header(DataTable t)
        {
            return t.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
        }

        /// <summary>
        /// The example host runs (ServiceLocator, cache) and a tenant user is logged in on this call.
        /// </summary>
        internal static DTO_LOGIN_USER_INFO Login()
        {
            // App is read only for its side effect of building the host.
            _ = ExampleHost.App;
            // The TemplateSet test later copies TTID and DomainName from this user.
            var user = new DTO_LOGIN_USER_INFO { TTID = "exporter", WHID = "wh1", DomainName = "dom1", UserID = "exporter" };
            UserContext.SetLogicalLoginUser(user);
            return user;
        }

        /// <summary>
        /// The first table holds a code with leading zeros, a code padded with blanks, an int and
        /// two dates (one with a time, one at midnight). The second table is narrower, to show that
        /// each table becomes a sheet of its own width.
        /// </summary>
        private static DataSet Orders()
        {
            var ds = new DataSet();
            var t = ds.Tables.Add("Orders");
            t.Columns.Add("Code");
            t.Columns.Add("Qty", typeof(int));
            t.Columns.Add("Due", typeof(DateTime));
            // "00123" must come back as text; a numeric cell would read as 123.
            t.Rows.Add("00123", 5, new DateTime(2024, 5, 6, 7, 8, 0));
            // The surrounding blanks are trimmed on read-back, so " B-2 " is expected as "B-2".
            t.Rows.Add(" B-2 ", 7, new DateTime(2024, 12, 31));
            var l = ds.Tables.Add("Lines");
            l.Columns.Add("Sku");
            l.Rows.Add("S1");
            return ds;
        }

        [Theory]
        [InlineData(SaveFormat.Excel97To2003, ".xls")]
        [InlineData(SaveFormat.Xlsx, ".xlsx")]
        public void DataSetAndDataTableExportToFileAndResponseAndReadBack(SaveFormat format, string ext)
        {
            var path = TempFile(ext);
            // Each table becomes a sheet named by its TableName, with the column names in the
            // first row.
            OperExcel.WriteExcelFromDataSet(Orders(), path, format);
            var ds = OperExcel.ReadExcelToDataSet(path);
            Assert.Equal(new[] { "Orders", "Lines" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new[] { "Code", "Qty", "Due" }, Header(ds.Tables[0]));
            // On this path the date reads back in DateTime's default ToString form. The typed
            // builder below instead gives "yyyy-MM-dd HH:mm", e.g. "2024-12-31 00:00".
            Assert.Equal(new[] { "00123", "5", new DateTime(2024, 5, 6, 7, 8, 0).ToString() }, Row(ds.Tables[0], 0));
            Assert.Equal("B-2", Row(ds.Tables[0], 1)[0]);
            Assert.Equal(new[] { "S1" }, Row(ds.Tables[1], 0));

            // The table through the typed builder: numbers stay numbers, dates take the configured format.
            OperExcel.WriteExcelFromDataTable(Orders().Tables[0], path, out string fileName, format);
            // A plain table name yields an empty file name.
            Assert.Equal("", fileName);
            var dt = OperExcel.ReadExcelToDataSet(path).Tables[0];
            Assert.Equal(new[] { "B-2", "7", "2024-12-31 00:00" }, Row(dt, 1));
            // A "UD:name;description" table names the sheet; its description follows the data after two empty rows.
            dt.TableName = "UD:Due;Orders due";
            OperExcel.WriteExcelFromDataTable(dt, path, out fileName, format);
            // The sheet takes the part before ';' as its name, so it is found as "Due". The
            // description sits in the first cell of the last row.
            dt = OperExcel.ReadExcelToDataSet(path).Tables["Due"];
            Assert.Equal("Orders due", dt.Rows[dt.Rows.Count - 1][0]);

            // Into the response of the example host (whose body refuses synchronous writes).
            var c = ExampleHost.Client();
            // The form login must succeed before the export request; Wait keeps this synchronous
            // test in step.
            c.PostAsync("/Login", new FormUrlEncodedContent(new Dictionary<string, string> { { "userName", "exporter" }, { "password", "x" } })).Wait();
            var r = c.GetAsync("/Excel/Orders?code=00123&qty=5").Result;
            Assert.Equal("application/vnd.ms-excel", r.Content.Headers.ContentType.MediaType);
            // filename* carries the name in the UTF-8 encoded form, not as a plain quoted
            // filename.
            Assert.Equal("attachment; filename*=UTF-8''orders.xls", r.Content.Headers.ContentDisposition?.ToString());
            dt = Read(r.Content.ReadAsByteArrayAsync().Result).Tables["Orders"];
            Assert.Equal(new[] { "Code", "Qty" }, Header(dt));
            Assert.Equal(new[] { "00123", "5" }, Row(dt, 0));
        }

        /// <summary>
        /// The first order fills every field, including the hidden Memo and a time of day. The
        /// second has no Due, so its cell stays empty, and it has two lines.
        /// </summary>
        internal static List<Sales.Order> OrderList()
        {
            return new List<Sales.Order>
            {
                new Sales.Order { Code = "007", Qty = 3, Due = new DateTime(2024, 12, 31, 8, 30, 0), Memo = "m", Lines = new List<Sales.OrderLine> { new Sales.OrderLine { Sku = "S1", Price = 1.5m } } },
                new Sales.Order { Code = "A2", Qty = 12, Lines = new List<Sales.OrderLine> { new Sales.OrderLine { Sku = "S2", Price = 2m }, new Sales.OrderLine { Sku = "S3", Price = 3m } } }
            };
        }

        [Theory]
        [InlineData(".xls")]
        [InlineData(".xlsx")]
        public void UploadsReadIntoDataSetAndIntoOneTable(string ext)
        {
            // An upload as Excel saves it: text with blanks, a number, a formatted date and a formula with its result.
            IWorkbook book = ext == ".xls" ? (IWorkbook)new HSSFWorkbook() : new NPOI.XSSF.UserModel.XSSFWorkbook();
            // The cell style makes Excel store the date as a formatted number; the reader is
            // expected to return it as "2024-03-04".
            var date = book.CreateCellStyle();
            date.DataFormat = book.CreateDataFormat().GetFormat("yyyy-mm-dd");
            // Builds a sheet with the first `width` titles and one data row. Below width 4 only
            // the padded code cell is filled, which gives a sheet narrower than the others.
            Action<string, int> sheet = (name, width) =>
            {
                var s = book.CreateSheet(name);
                var head = s.CreateRow(0);
                var row = s.CreateRow(1);
                for (int i = 0; i < width; i++) head.CreateCell(i).SetCellValue(new[] { "Code", "Qty", "Day", "Sum" }[i]);
                row.CreateCell(0).SetCellValue(" x" + name + " ");
                if (width < 4) return;
                row.CreateCell(1).SetCellValue(2.5);
                row.CreateCell(2).SetCellValue(new DateTime(2024, 3, 4));
                row.GetCell(2).CellStyle = date;
                // B2 holds 2.5, so after evaluation the cell's result is 5.
                row.CreateCell(3).SetCellFormula("B2*2");
            };
            sheet("A", 4);
            sheet("B", 4);
            // This stores computed results with the formulas, so the file holds 5 alongside
            // "B2*2".
            book.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
            var path = TempFile(ext);
            using (var f = File.Create(path)) book.Write(f, true);

            var ds = OperExcel.ReadExcelToDataSet(path);
            Assert.Equal(new[] { "A", "B" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new[] { "Code", "Qty", "Day", "Sum" }, Header(ds.Tables[0]));
            // The number reads as "2.5", the date in its cell format and the formula as its result
            // "5".
            Assert.Equal(new[] { "xA", "2.5", "2024-03-04", "5" }, Row(ds.Tables[0], 0));
            // Rows of all sheets are appended under one header: sheets A and B give 2 rows, the
            // second one "xB".
            var dt = OperExcel.ReadExcelToDataTable(path);
            Assert.Equal(new[] { "Code", "Qty", "Day", "Sum" }, Header(dt));
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal("xB", dt.Rows[1][0]);

            // Sheets of another width cannot be merged into one table.
            sheet("C", 1);
            using (var f = File.Create(path)) book.Write(f, true);
            // Sheet C has 1 column against 4, so the merge throws with the column-mismatch message
            // instead of returning a table.
            Assert.Equal("文件数据格式有误，列不一致", Assert.Throws<Exception>(() => OperExcel.ReadExcelToDataTable(path)).Message);
        }

        [Fact]
        public void TypedListsExportWithAttributeTemplateAndSettingTitles()
        {
            var user = Login();
            var list = OrderList();
            // By the DTO type: the DTOQuery columns in SortID order, Alias as title, hidden ones left out.
            var t = Read(Write(s => OperExcel.WriteExportExcelByType(list, typeof(Sales.Order), s))).Tables[0];
            // With no resource naming it, the sheet takes the type's full name.
            Assert.Equal("Sales.Order", t.TableName);
            // Titles come from DTOQuery's Alias ("单号"), not DTOEdit's. Memo is hidden, and the
            // Lines list gets no column.
            Assert.Equal(new[] { "单号", "Qty", "Due" }, Header(t));
            Assert.Equal(new[] { "007", "3", "2024-12-31 08:30" }, Row(t, 0));
            Assert.Equal(new[] { "A2", "12", "" }, Row(t, 1));

            // By the export TemplateSet cached for the tenant: its displayed fields in LINE_ID order, and its file name.
            var typeName = "Sales.Order,Allevik.FrameWorkCore.Tests";
            ImportAndExportCache.SetExportAndImportCache(user.TTID, new TemplateSet
            {
                SYS_NAME = "demo", SYS_MODULE_VALUE = typeName, DOMAIN_NAME = user.DomainName, TYPE_PSC = "20", IS_ACTIVE = "Y", FILE_NAME = "订单导出",
                TemplateSetDetailList = new List<TemplateSetDetail>
                {
                    new TemplateSetDetail { LINE_ID = "1", FIELD_NAME = "Qty" },
                    new TemplateSetDetail { LINE_ID = "2", FIELD_NAME = "Code" },
                    new TemplateSetDetail { LINE_ID = "3", FIELD_NAME = "Due", IS_DISPLAY = "N" }
                }
            });
            string fileName = null;
            // With no type argument, the cached TemplateSet decides the columns, and its FILE_NAME
            // comes back through fileName.
            t = Read(Write(s => OperExcel.WriteExportExcelByType(list, s, out fileName))).Tables[0];
            Assert.Equal("订单导出", fileName);
            Assert.Equal("订单导出", OperExcel.GetExportExcelFileName(typeName));
            // LINE_ID 1 and 2 put Qty before Code, and Due is dropped by IS_DISPLAY "N".
            Assert.Equal(new[] { "Qty", "Code" }, Header(t));
            Assert.Equal(new[] { "12", "A2" }, Row(t, 1));

            // By import settings: their titles in ImportSeqNo order, the sheet named by the first one.
            var settings = new List<QtImportSetting>
            {
                new QtImportSetting { ImportFieldID = "Qty", ImportFieldName = "数量", ImportSeqNo = 2, ImportSheetName = "订单/导出" },
                new QtImportSetting { ImportFieldID = "Code", ImportFieldName = "编号", ImportSeqNo = 1 }
            };
            t = Read(Write(s => OperExcel.WriteExportExcelBySetting(list, s, settings))).Tables[0];
            // The '/' in the sheet name becomes '-', since Excel forbids '/' in sheet names.
            Assert.Equal("订单-导出", t.TableName);
            Assert.Equal(new[] { "编号", "数量" }, Header(t));
            Assert.Equal(new[] { "007", "3" }, Row(t, 0));
        }

        private const string AsnType = "SCM.WMS7.DTO.AsnHead,Allevik.FrameWorkCore.Tests";

        /// <summary>
        /// Import settings of the ASN head and its items, out of order; Eta is not imported and the items' AsnNo repeats the head's field id.
        /// </summary>
        internal static List<QtImportSetting> AsnSettings(string primary)
        {
            // Builds one setting that is imported, optional, neither key nor primary, and
            // multi-sheet; the lines after it change single entries.
            Func<string, string, string, int, string, QtImportSetting> s = (sub, id, name, seq, sheet) => new QtImportSetting
            {
                ImportType = "AsnHead", ImportSubType = sub, ImportFieldID = id, ImportFieldName = name, ImportSeqNo = seq, ImportSheetName = sheet,
                IsImport = "Y", IsImportMust = "N", IsImportKeyField = "N", IsImportPrimaryField = "N", IsMultSheet = "Y"
            };
            // The list is out of ImportSeqNo order, and the head comes second, so the tests show
            // sorting instead of list order.
            var list = new List<QtImportSetting>
            {
                s("AsnItem", "Sku", "物料", 4, "明细"), s("AsnHead", "AsnNo", "入库单号", 1, "入库单"), s("AsnHead", "Owner", "货主", 2, "入库单"),
                s("AsnHead", "Eta", "预计到达", 3, "入库单"), s("AsnItem", "AsnNo", "单号", 5, "明细"), s("AsnItem", "Qty", "数量", 6, "明细")
            };
            // The item Sku and the head AsnNo are required, and the head AsnNo is also the key
            // field.
            list[0].IsImportMust = list[1].IsImportMust = list[1].IsImportKeyField = "Y";
            // This flag decides whether the item sheet keeps its own AsnNo column or repeats the
            // head's key title.
            list[1].IsImportPrimaryField = primary;
            list[3].IsImport = "N";
            return list;
        }

        private static string[] Texts(ISheet sheet, int row)
        {
            return sheet.GetRow(row).Cells.Select(c => c.StringCellValue).ToArray();
        }

        /// <summary>
        /// Returns null when the cell has no comment.
        /// </summary>
        private static string Note(ISheet sheet, int row, int col)
        {
            return sheet.GetCellComment(new NPOI.SS.Util.CellAddress(row, col))?.String.String;
        }

        /// <summary>
        /// A required column's header font is red, so this checks the font's colour index against
        /// HSSF red.
        /// </summary>
        private static bool Red(HSSFWorkbook book, ISheet sheet, int col)
        {
            return sheet.GetRow(0).GetCell(col).CellStyle.GetFont(book).Color == NPOI.HSSF.Util.HSSFColor.Red.Index;
        }

        [Fact]
        public void ImportTemplatesHaveCommentsRedRequiredHeadersAndTextColumns()
        {
            // From the DTO type (read by NPOI itself): a sheet for the type and one for its child list.
            var book = new HSSFWorkbook(new MemoryStream(Write(s => OperExcel.WriteImportExcelByType(typeof(Sales.Order), s))));
            // The child list property Lines adds a sheet for its element type.
            Assert.Equal(new[] { "Sales.Order", "Sales.OrderLine" }, new[] { book.GetSheetName(0), book.GetSheetName(1) });
            var sheet = book.GetSheetAt(0);
            // Import titles use DTOEdit's Alias ("订单号"), unlike the export, and the NotImport Memo
            // is left out.
            Assert.Equal(new[] { "订单号", "Qty", "Due" }, Texts(sheet, 0));
            // The hint row joins the type word to the ImportComment text, and the header comment
            // repeats it.
            Assert.Equal("字符,唯一", Texts(sheet, 1)[0]);
            Assert.Equal("字符,唯一", Note(sheet, 0, 0));
            // Numeric columns are annotated "0" and dates with a "日期:" prefix. The cell after the
            // last title has no comment.
            Assert.Equal("0", Note(sheet, 0, 1));
            Assert.StartsWith("日期:", Note(sheet, 0, 2));
            Assert.Null(Note(sheet, 0, 3));
            // Code is Required and so red; Qty is not.
            Assert.True(Red(book, sheet, 0));
            Assert.False(Red(book, sheet, 1));
            Assert.Equal(FillPattern.SolidForeground, sheet.GetRow(0).GetCell(1).CellStyle.FillPattern);
            // The text format "@" reaches columns past the three titled ones, so typed values
            // there stay text.
            Assert.Equal("@", sheet.GetColumnStyle(5).GetDataFormatString());
            Assert.Equal("@", sheet.GetRow(1).GetCell(1).CellStyle.GetDataFormatString());
            sheet = book.GetSheetAt(1);
            Assert.Equal(new[] { "Sku", "Price" }, Texts(sheet, 0));
            Assert.True(Red(book, sheet, 0));
            Assert.Equal("0", Note(sheet, 0, 1));

            // From a TemplateSet: its sheet, its fields in LINE_ID order, hidden ones removed.
            var order = typeof(Sales.Order).AssemblyQualifiedName;
            var template = new TemplateSet
            {
                TemplateSetDetailList = new List<TemplateSetDetail>
                {
                    new TemplateSetDetail { LINE_ID = "3", FIELD_NAME = "Qty", IMPORT_SHEET_NAME = "订单", SYS_MODULE_VALUE = order },
                    new TemplateSetDetail { LINE_ID = "2", FIELD_NAME = "Memo", IS_DISPLAY = "N", IMPORT_SHEET_NAME = "订单", SYS_MODULE_VALUE = order },
                    new TemplateSetDetail { LINE_ID = "1", FIELD_NAME = "Code", IS_MUST_INPUT = "Y", IMPORT_SHEET_NAME = "订单", SYS_MODULE_VALUE = order }
                }
            };
            book = new HSSFWorkbook(new MemoryStream(Write(s => OperExcel.WriteImportExcelByTemplate(typeof(Sales.Order), "Sales.Order,Allevik.FrameWorkCore.Tests", s, template))));
            sheet = book.GetSheet("订单");
            // LINE_ID order puts Code before Qty; Memo is gone through IS_DISPLAY "N".
            Assert.Equal(new[] { "Code", "Qty" }, Texts(sheet, 0));
            Assert.Equal(new[] { "字符", "0" }, new[] { Note(sheet, 0, 0), Note(sheet, 0, 1) });
            // IS_MUST_INPUT "Y" makes Code red.
            Assert.True(Red(book, sheet, 0));
            Assert.False(Red(book, sheet, 1));

            // From import settings: one sheet per sub-type, titles from the settings, required ones red.
            book = new HSSFWorkbook(new MemoryStream(Write(s => OperExcel.WriteImportExcelBySetting(typeof(SCM.WMS7.DTO.AsnHead), AsnType, s, AsnSettings("Y")))));
            // Head settings come first by ImportSeqNo, so their sheet "入库单" comes first.
            Assert.Equal(new[] { "入库单", "明细" }, new[] { book.GetSheetName(0), book.GetSheetName(1) });
            sheet = book.GetSheetAt(1);
            // With an imported primary field, the items keep their own AsnNo title "单号", in
            // sequence order 4, 5, 6.
            Assert.Equal(new[] { "物料", "单号", "数量" }, Texts(sheet, 0));
            Assert.Equal(new[] { "字符", "0" }, new[] { Note(sheet, 0, 0), Note(sheet, 0, 2) });
            // Sku is IsImportMust "Y"; the item AsnNo is not.
            Assert.True(Red(book, sheet, 0));
            Assert.False(Red(book, sheet, 1));
            Assert.Equal("@", sheet.GetColumnStyle(0).GetDataFormatString());
        }

        [Theory]
        [InlineData("N", new[] { "入库单号", "物料", "数量" })]
        [InlineData("Y", new[] { "物料", "单号", "数量" })]
        public void ImportSettingsFilterAndOrderTheTemplateColumns(string primary, string[] itemColumns)
        {
            // Sorted by ImportSeqNo, not-imported and repeated field ids left out; a key field of the head repeats on
            // the item sheet unless an imported primary field exists.
            var ds = Read(Write(s => OperExcel.WriteImportExcelBySetting(typeof(SCM.WMS7.DTO.AsnHead), AsnType, s, AsnSettings(primary))));
            // Eta is IsImport "N", so the head sheet has only AsnNo and Owner.
            Assert.Equal(new[] { "入库单号", "货主" }, Header(ds.Tables["入库单"]));
            // With primary "N", the head's key title "入库单号" comes first and replaces the items'
            // own AsnNo, whose field id repeats it.
            Assert.Equal(itemColumns, Header(ds.Tables["明细"]));

            // Not multi-sheet (as the first setting says): every sub-type's fields on the first setting's sheet.
            var single = AsnSettings(primary);
            // After sorting, the head AsnNo (seq 1) is the first setting, so its flag, not
            // list[0]'s, turns multi-sheet off.
            single[1].IsMultSheet = "N";
            ds = Read(Write(s => OperExcel.WriteImportExcelBySetting(typeof(SCM.WMS7.DTO.AsnHead), AsnType, s, single)));
            Assert.Equal(new[] { "入库单" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            // On one sheet, the items' AsnNo is dropped because the head already holds that field
            // id, which leaves four columns.
            Assert.Equal(new[] { "入库单号", "货主", "物料", "数量" }, Header(ds.Tables[0]));
        }

        [Fact]
        public void ExportsPageLongListsIntoSheets()
        {
            // 60001 rows are one more than a sheet page of 60000, so the last row spills onto a
            // second sheet.
            var rows = Enumerable.Range(0, 60001).Select(i => new Sales.OrderLine { Sku = "K" + i }).ToList();
            var ds = Read(Write(s => OperExcel.WriteExportExcelByType(rows, typeof(Sales.OrderLine), s)));
            // Pages are numbered from 1 after a '-'.
            Assert.Equal(new[] { "Sales.OrderLine-1", "Sales.OrderLine-2" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(60000, ds.Tables[0].Rows.Count);
            // Row index 60000, "K60000", is the first row of the second sheet.
            Assert.Equal("K60000", ds.Tables[1].Rows[0][0]);

            // Several lists into one workbook: each its own sheet(s); Hashtable rows take their columns from the first row.
            var table = new List<object> { new Hashtable { { "B", 2 }, { "A", 1 } }, new Hashtable { { "A", "a1" }, { "B", "b1" } } };
            var both = new List<ComboxClass<List<object>, Type>>
            {
                new ComboxClass<List<object>, Type> { v1 = rows.Cast<object>().ToList(), v2 = typeof(Sales.OrderLine) },
                new ComboxClass<List<object>, Type> { v1 = table, v2 = typeof(Hashtable) }
            };
            ds = Read(Write(s => OperExcel.WriteExportExcelByType(both, s, SaveFormat.Excel97To2003)));
            Assert.Equal(new[] { "Sales.OrderLine-1", "Sales.OrderLine-2", "System.Collections.Hashtable" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new[] { "A", "B" }, Header(ds.Tables[2]));
            Assert.Equal(new[] { "a1", "b1" }, Row(ds.Tables[2], 0));

            // The DataTable download splits at 65,535 rows a sheet.
            var dt = new DataTable("Big");
            dt.Columns.Add("N");
            // 65536 rows against 65535 per sheet leave "n65535" alone on the second sheet.
            for (int i = 0; i < 65536; i++) dt.Rows.Add("n" + i);
            var context = new DefaultHttpContext();
            // A MemoryStream replaces the default body so the written bytes can be read back.
            context.Response.Body = new MemoryStream();
            OperExcel.ExportDataTableForHttpDownload(dt, "大表.xls", context.Response);
            // The non-ASCII name appears percent-encoded as UTF-8 in filename*.
            Assert.Equal("attachment; filename*=UTF-8''%E5%A4%A7%E8%A1%A8.xls", context.Response.Headers["Content-Disposition"]);
            ds = Read(((MemoryStream)context.Response.Body).ToArray());
            // This path numbers sheets from 0, unlike the list export's "-1", "-2".
            Assert.Equal(new[] { "Big-0", "Big-1" }, ds.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(new[] { "n65535" }, Row(ds.Tables[1], 0));
        }
    }
}
