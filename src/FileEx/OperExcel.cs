/*
 * Builds, reads and streams Excel workbooks with Aspose.Cells, and each call creates and fills its
 * own Workbook, so calls share no state. One group writes DataSet or DataTable contents as a
 * header row plus text rows, to an HTTP response or a file, and reads workbooks back into DataSet
 * or DataTable objects whose columns are all strings. Another group builds import templates: row 0
 * holds the field headers (red font when mandatory), row 1 and a header cell comment hold the fill
 * rule from GetColumnTypeName, and the columns come from reflection, a template set or import
 * column settings. Export methods write object lists or tables cell by cell, choosing between
 * text, decimal and formatted date. Error export methods echo the rows that failed import with
 * their messages, save the workbook, upload it to FTP and schedule deletion. SubSheetName,
 * SetColumnWithAuto and the style builders are shared by all of these paths.
 */
using Aspose.Cells;
using Microsoft.AspNetCore.Http;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.BaseClass.Controller;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.FileEx.AllevikFile;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.UserSession;
using Allevik.FrameWorkCore.Utility;
using Allevik.FrameWorkCore.WebUI;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Allevik.FrameWorkCore.FileEx
{
    /// <summary>
    /// excel操作工具类
    /// </summary>
    public class OperExcel
    {
        #region DataSet数据写入Excel
        /// <summary>
        /// Writes one worksheet per DataTable, each with a header row of column names followed by
        /// every value as text, then saves the workbook in Excel 97-2003 format straight into the
        /// response body as an attachment. All tables are checked against the row limit before any
        /// sheet is built, so an oversized table throws before anything reaches the response.
        /// </summary>
        public static void ExportDataSetForHttpDownload(DataSet ds, string fileName, HttpResponse response)
        {
            // A null DataSet writes no header and no body, so the caller gets whatever response it
            // had already prepared.
            if (ds == null)
            {
                return;
            }

            foreach (DataTable dtTemp in ds.Tables)
            {
                // An Excel 97-2003 sheet holds 65536 rows and row 0 is used for the header, which
                // leaves 65535 data rows per table.
                if (dtTemp.Rows.Count > 65535)
                {
                    throw new Exception("DataTable记录数大于65535");
                }
            }

            Workbook wbTemp = new Workbook();
            // A new Workbook already holds one sheet, so adding Count - 1 gives exactly one sheet
            // per table; for 3 tables, 2 sheets are added. With zero tables nothing is added and
            // the default sheet is saved empty.
            for (int j = 0; j < ds.Tables.Count - 1; j++)
            {
                wbTemp.Worksheets.Add();
            }
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                Worksheet wsTemp = wbTemp.Worksheets[i];
                // SubSheetName shortens names of 30 or more characters so they fit within Excel's
                // sheet name limit.
                wsTemp.Name = SubSheetName(ds.Tables[i].TableName);

                var nRowIndex = 0;
                var nCellIndex = 0;
                var iColumnCount = ds.Tables[i].Columns.Count;
                var iRowCount = ds.Tables[i].Rows.Count;

                for (int j = 0; j < iColumnCount; j++)
                {
                    // Row 0 of every sheet receives the DataTable column names in column order.
                    wsTemp.Cells[nRowIndex, nCellIndex].PutValue(ds.Tables[i].Columns[j].ColumnName);
                    nCellIndex++;
                }

                var style = wbTemp.Styles[wbTemp.Styles.Add()];
                style.Font.Name = "Arial";
                style.Font.Size = 10;
                var flag = new StyleFlag();
                wsTemp.Cells.ApplyStyle(style, flag);

                // Data starts on row 1, directly under the header.
                nRowIndex++;

                for (int j = 0; j < iRowCount; j++)
                {
                    nCellIndex = 0;
                    for (int iCol = 0; iCol < iColumnCount; iCol++)
                    {
                        // Every value goes through ToString, so numbers and dates are stored as
                        // text and DBNull becomes an empty string.
                        wsTemp.Cells[nRowIndex, nCellIndex].PutValue(ds.Tables[i].Rows[j][iCol].ToString());
                        nCellIndex++;
                    }
                    nRowIndex++;
                }
                // Column widths are fitted only after all rows are written, so they follow the
                // widest value as well as the header.
                wsTemp.AutoFitColumns();
            }

            // filename* with the UTF-8 prefix and percent-encoding lets non-ASCII file names
            // survive in the header. The header must be set before Save starts writing the body,
            // because headers can no longer change once the response has started.
            response.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(fileName);
            wbTemp.Save(response.Body, SaveFormat.Excel97To2003);
        }
        #endregion

        #region DataTable数据写入Excel
        /// <summary>
        /// 数据表导出为Excel格式
        /// </summary>
        /// <param name="dt">数据集</param>
        /// <param name="fileName">文件名</param>
        /// <param name="response">输出流对象</param>
        public static void ExportDataTableForHttpDownload(DataTable dt, string fileName, HttpResponse response)
        {
            // A null DataTable returns without touching the response.
            if (dt == null)
            {
                return;
            }

            Workbook wbTemp = new Workbook();
            // The table is split into pages of 65535 rows, one page per sheet, and the default
            // sheet counts as the first page. For 130000 rows, Ceiling(1.98) is 2, so one sheet is
            // added. For 0 rows, Ceiling is 0, the loop bound is -1, and only the default sheet
            // remains with a header.
            for (int j = 0; j < Math.Ceiling((double)dt.Rows.Count / 65535) - 1; j++)
            {
                wbTemp.Worksheets.Add();
            }
            for (int i = 0; i < wbTemp.Worksheets.Count; i++)
            {
                Worksheet wsTemp = wbTemp.Worksheets[i];
                // Each page sheet gets the table name plus "-" and its zero-based index, for
                // example "Orders-0" and "Orders-1", which keeps the names distinct.
                wsTemp.Name = SubSheetName(dt.TableName + "-" + i);

                var nRowIndex = 0;
                var nCellIndex = 0;
                var iColumnCount = dt.Columns.Count;
                // The rows on sheet i are whatever remains after earlier pages, capped at 65535.
                // For 130000 rows, sheet 0 takes 65535 and sheet 1 takes 130000 - 65535 = 64465.
                var iRowCount = Math.Min(65535, dt.Rows.Count - i * 65535);

                for (int j = 0; j < iColumnCount; j++)
                {
                    wsTemp.Cells[nRowIndex, nCellIndex].PutValue(dt.Columns[j].ColumnName);
                    nCellIndex++;
                }

                var style = wbTemp.Styles[wbTemp.Styles.Add()];
                style.Font.Name = "Arial";
                style.Font.Size = 10;
                var flag = new StyleFlag();
                wsTemp.Cells.ApplyStyle(style, flag);

                nRowIndex++;

                for (int j = 0; j < iRowCount; j++)
                {
                    nCellIndex = 0;
                    for (int iCol = 0; iCol < iColumnCount; iCol++)
                    {
                        // i * 65535 + j maps the j-th row of page i back to its row in the source
                        // table.
                        wsTemp.Cells[nRowIndex, nCellIndex].PutValue(dt.Rows[i * 65535 + j][iCol].ToString());
                        nCellIndex++;
                    }
                    nRowIndex++;
                }
                wsTemp.AutoFitColumns();
            }

            response.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(fileName);
            wbTemp.Save(response.Body, SaveFormat.Excel97To2003);
        }
        #endregion

        #region DataSet数据写入Excel和读取Excel
        /// <summary>
        /// 数据集导出到EXCEL文件
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <param name="filePath">文件路径</param>
        public static void WriteExcelFromDataSet(DataSet ds, string filePath)
        {
            // Uses Excel 97-2003 as the default format, which also selects the 65535-row check in
            // the overload it calls.
            WriteExcelFromDataSet(ds, filePath, SaveFormat.Excel97To2003);
        }

        /// <summary>
        /// 数据集导出到EXCEL文件
        /// </summary>
        /// <param name="ds">数据集</param>
        /// <param name="filePath">文件路径</param>
        /// <param name="format">导出格式</param>
        public static void WriteExcelFromDataSet(DataSet ds, string filePath, Aspose.Cells.SaveFormat format)
        {
            // A null DataSet creates no file.
            if (ds == null)
            {
                return;
            }

            foreach (DataTable dtTemp in ds.Tables)
            {
                // The row limit depends on the target format: 65535 for Excel 97-2003 and 100001
                // for any other format. The check runs for every table before any workbook is
                // created.
                if (format == Aspose.Cells.SaveFormat.Excel97To2003)
                {
                    if (dtTemp.Rows.Count > 65535)
                    {
                        throw new Exception("DataTable记录数大于65535");
                    }
                }
                else
                {
                    if (dtTemp.Rows.Count > 100001)
                    {
                        throw new Exception("DataTable记录数大于100001");
                    }
                }
            }

            Workbook wbTemp = new Workbook();
            // One sheet per table, as in the HTTP export: the default sheet plus Count - 1 added
            // ones.
            for (int j = 0; j < ds.Tables.Count - 1; j++)
            {
                wbTemp.Worksheets.Add();
            }
            for (int i = 0; i < ds.Tables.Count; i++)
            {
                Worksheet wsTemp = wbTemp.Worksheets[i];
                wsTemp.Name = SubSheetName(ds.Tables[i].TableName);

                var nRowIndex = 0;
                var nCellIndex = 0;
                var iColumnCount = ds.Tables[i].Columns.Count;
                var iRowCount = ds.Tables[i].Rows.Count;

                for (int j = 0; j < iColumnCount; j++)
                {
                    wsTemp.Cells[nRowIndex, nCellIndex].PutValue(ds.Tables[i].Columns[j].ColumnName);
                    nCellIndex++;
                }

                var style = wbTemp.Styles[wbTemp.Styles.Add()];
                style.Font.Name = "Arial";
                style.Font.Size = 10;
                var flag = new StyleFlag();
                wsTemp.Cells.ApplyStyle(style, flag);

                nRowIndex++;

                for (int j = 0; j < iRowCount; j++)
                {
                    nCellIndex = 0;
                    for (int iCol = 0; iCol < iColumnCount; iCol++)
                    {
                        wsTemp.Cells[nRowIndex, nCellIndex].PutValue(ds.Tables[i].Rows[j][iCol].ToString());
                        nCellIndex++;
                    }
                    nRowIndex++;
                }
                wsTemp.AutoFitColumns();
            }

            // The file is saved to the given path in the requested format; unlike the download
            // variants, nothing is written to a response.
            wbTemp.Save(filePath, format);
        }

        /// <summary>
        /// 将EXCEL读取到数据集
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>数据集</returns>
        public static DataSet ReadExcelToDataSet(string filePath)
        {
            // Each worksheet becomes a DataTable named after the sheet. Row 0 supplies the column
            // names, and every later row up to the last used row becomes a data row of strings.
            // The DataSet itself is named after the workbook's FileName.
            Workbook wbTemp = new Workbook(filePath);
            DataSet ds = new DataSet(wbTemp.FileName);
            for (int i = 0; i < wbTemp.Worksheets.Count; i++)
            {
                Cells cells = wbTemp.Worksheets[i].Cells;

                DataTable dt = new DataTable(wbTemp.Worksheets[i].Name);
                // MaxDataColumn is the zero-based index of the last column holding data, so + 1
                // gives the column count: a sheet filled from A to D has MaxDataColumn 3 and
                // yields 4 columns. An empty header cell gives an empty column name, which
                // DataColumnCollection replaces with a default name. Two equal header texts make
                // Add throw DuplicateNameException.
                for (int iCol = 0; iCol < cells.MaxDataColumn + 1; iCol++)
                {
                    dt.Columns.Add(new DataColumn(cells[0, iCol].StringValue, typeof(string)));
                }

                // Starts at 1 so the header row is not read as data; MaxDataRow is also
                // zero-based, so + 1 makes the bound include the last row.
                for (int iRow = 1; iRow < cells.MaxDataRow + 1; iRow++)
                {
                    DataRow dr = dt.NewRow();
                    for (int iCol = 0; iCol < cells.MaxDataColumn + 1; iCol++)
                    {
                        // StringValue gives the cell's displayed text, trimmed, so numbers and
                        // dates arrive as formatted strings rather than typed values.
                        dr[iCol] = cells[iRow, iCol].StringValue.Trim();
                    }
                    dt.Rows.Add(dr);
                }
                ds.Tables.Add(dt);
            }
            return ds;
        }
        #endregion


        #region DataTable数据写入Excel和读取Excel
        /// <summary>
        /// 数据表导出到EXCEL文件
        /// </summary>
        /// <param name="dt">数据集</param>
        /// <param name="filePath">文件路径</param>
        public static void WriteExcelFromDataTable(DataTable dt, string filePath, out string fileName, Aspose.Cells.SaveFormat format = Aspose.Cells.SaveFormat.Excel97To2003)
        {
            // Calls the shared builder with a null list and object as T, so the DataTable branch
            // runs. fileName receives the FILE_NAME of an active export template found for that
            // type name, and otherwise an empty string.
            Workbook wbTemp = BuildWorkbookByData<object>(null, out fileName, dt);
            wbTemp.Save(filePath, format);
        }

        /// <summary>
        /// 将EXCEL读取到数据集
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <returns>数据集</returns>
        public static DataTable ReadExcelToDataTable(string filePath)
        {
            // Merges every worksheet into one DataTable. A first pass requires all sheets to have
            // the same column count, measured by the last data column, and throws on the first
            // mismatch before any row is read.
            Workbook wbTemp = new Workbook(filePath);

            var columnMax = 0;
            for (int i = 0; i < wbTemp.Worksheets.Count; i++)
            {
                Cells cells = wbTemp.Worksheets[i].Cells;
                if (i == 0)
                {
                    // The first sheet sets the expected width; every later sheet is compared with
                    // it.
                    columnMax = cells.MaxDataColumn + 1;
                }
                else
                {
                    if (columnMax != cells.MaxDataColumn + 1)
                    {
                        throw new Exception("文件数据格式有误，列不一致");
                    }
                }
            }

            // The merged table is named after the workbook file name.
            DataTable dt = new DataTable(wbTemp.FileName);
            for (int i = 0; i < wbTemp.Worksheets.Count; i++)
            {
                Cells cells = wbTemp.Worksheets[i].Cells;
                if (i == 0)
                {
                    // Column names come only from row 0 of the first sheet; the other sheets'
                    // headers are not compared with them.
                    for (int iCol = 0; iCol < columnMax; iCol++)
                    {
                        dt.Columns.Add(new DataColumn(cells[0, iCol].StringValue, typeof(string)));
                    }
                }

                // Row 0 of every sheet is skipped, so each sheet is expected to repeat a header
                // row, and only rows from 1 onward are appended in sheet order.
                for (int iRow = 1; iRow < cells.MaxDataRow + 1; iRow++)
                {
                    DataRow dr = dt.NewRow();
                    for (int iCol = 0; iCol < columnMax; iCol++)
                    {
                        dr[iCol] = cells[iRow, iCol].StringValue.Trim();
                    }
                    dt.Rows.Add(dr);
                }
            }
            return dt;
        }
        #endregion

        #region 数据写入Excel，以字段属性类型为Excel填写单元格数据格式；列数据类型为ConvertValue时，以Value为Excel单元格填写格式

        /// <summary>
        /// 以数据导入类型为Excel文件格式规范需填写数据格式，创建模板文件，如有属性类型是List类型，为子类创建模板sheet
        /// </summary>
        /// <param name="type">数据类型</param>
        /// <param name="response">写出文件方法</param>
        public static void WriteImportExcelByType(Type type, Stream response)
        {
            // Clearing removes the default sheet, so the only sheets saved are those the builder
            // adds, named from the type's resource names.
            Workbook wbTemp = new Workbook();
            wbTemp.Worksheets.Clear();
            BuildWorkBookByPropertyInfos(type, wbTemp);
            // The template is always saved as Excel 97-2003 into the caller's stream.
            wbTemp.Save(response, SaveFormat.Excel97To2003);
        }
        public static void WriteImportExcelByTemplate(Type type,String typeName, Stream response,TemplateSet templateSet)
        {
            // Same flow as the type-based template, but the columns come from the template set's
            // detail rows instead of reflection.
            Workbook wbTemp = new Workbook();
            wbTemp.Worksheets.Clear();
            BuildWorkBookByTemplateSet(type,typeName, wbTemp, templateSet);
            wbTemp.Save(response, SaveFormat.Excel97To2003);
        }
        /// <summary>
        /// Creates one sheet per distinct IMPORT_SHEET_NAME in the template set. Each sheet lists
        /// that sheet's detail rows ordered by LINE_ID: the localized header goes in row 0, the
        /// fill rule goes in row 1 and in a comment on the header cell, and the header style marks
        /// mandatory fields in red. Rows flagged as not displayed leave an empty column, which is
        /// deleted at the end.
        /// </summary>
        private static void BuildWorkBookByTemplateSet(Type parastype, string typeName, Workbook workbook, TemplateSet templateSet)
        {
            //为重复频次字典日后扩张使用
            Dictionary<string, string> noRepetDictionary = new Dictionary<string, string>();

            string isImportPrimaryField = string.Empty;

            // Distinct keeps the order in which sheet names first appear in the detail list, which
            // sets the sheet order in the workbook.
            var model= templateSet.TemplateSetDetailList.Select(s => s.IMPORT_SHEET_NAME).Distinct();

            //分Sheet写入模板
            foreach (var temItem in model)
            {
                //初始化要删除的列的序号
                List<Int32> delIndex = new List<int>();
                //根据文件类型，获取导入的字段
                var temp = templateSet.TemplateSetDetailList.Where(s => s.IMPORT_SHEET_NAME == temItem).OrderBy(s=>s.LINE_ID).ToList();
                // The sheet names are distinct, so each Add creates a new sheet that is then
                // addressed by name.
                workbook.Worksheets.Add(temItem);
                // Applies a style carrying Excel's text format code "@" to the whole sheet, with
                // the flag's All set and NumberFormat cleared.
                workbook.Worksheets[temItem].Cells.ApplyStyle(new Style() { Custom= "@" }, new StyleFlag() { All = true, NumberFormat = false });
                //格式设置 可填写字段 

                Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
                style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                //格式设置 必填字段 
                Style redFontFormat = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
                redFontFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                redFontFormat.Font.Color = Color.Red;

                // ij is the output column. Both branches of the loop advance it once per detail
                // row, so it always equals i, and a hidden row leaves an empty column at its own
                // position.
                int ij = 0;
                for (int i = 0; i < temp.Count; i++)
                {
                    // A row with IS_DISPLAY "N" writes nothing and only records its column
                    // position for deletion once the sheet is built.
                    if (temp[i].IS_DISPLAY == "N")
                    {
                        //将要删除的列的序号存储到delIndex
                        delIndex.Add(i);
                        ij++;
                        continue;
                    }
                    //根据导入模板类型和表名得到字段名
                    string fieldName = CacheResources.GetResourceName(temp[i].FIELD_NAME, true, true);
                    // SYS_MODULE_VALUE holds a type name that Type.GetType resolves. The property
                    // is then matched by exact FIELD_NAME, and SingleOrDefault throws if more than
                    // one property matches.
                    string asmName = temp[i].SYS_MODULE_VALUE;
                    Type modelType = Type.GetType(asmName);
                    PropertyInfo[] propertyInfoss = ReflectionTool.GetPropertyInfosFromCache(modelType);
                    var propertyInfo = propertyInfoss.SingleOrDefault(s => s.Name == temp[i].FIELD_NAME);


                    var propertyType = propertyInfo.PropertyType.ToString(); //类型
                    // The rule text comes from the property's type and attributes; see
                    // GetColumnTypeName.
                    string coltype = GetColumnTypeName(propertyInfo, modelType); //填写规范

                    var noteCom = workbook.Worksheets[temItem].Comments;
                    // The comment is anchored on the header cell in row 0, so the rule shows when
                    // hovering over the column title.
                    int indexNote = noteCom.Add(0, ij);
                    Comment commentCom = noteCom[indexNote];
                    commentCom.Note = coltype;
                    //设置列宽
                    workbook.Worksheets[temItem].Cells.SetColumnWidth(ij, fieldName.Length * 2);
                    workbook.Worksheets[temItem].Cells[0, ij].PutValue(fieldName); // 写入物流要求的字段名
                    workbook.Worksheets[temItem].Cells[1, ij].PutValue(coltype); // 写入对字段中对应值的规定
                    // IS_MUST_INPUT "Y" selects the red-font header style; any other value, null
                    // included, gives the plain style.
                    workbook.Worksheets[temItem].Cells[0, ij].SetStyle(temp[i].IS_MUST_INPUT == "Y" ? redFontFormat : style);
                    workbook.Worksheets[temItem].Cells[1, ij].PutValue(coltype);
                    ij++;
                }
                //需要删除的列
                foreach (int index in delIndex.OrderByDescending(i => i))
                {
                    workbook.Worksheets[temItem].Cells.DeleteColumn(index);
                }
                // Fits each column to its row-0 header and adds padding.
                SetColumnWithAuto(workbook.Worksheets[temItem]);
            }
        }
        /// <summary>
        /// 构造一个工作表用以创建模板，递归属性属性类型是List类型
        /// </summary>
        /// <param name="type"></param>
        /// <param name="workbook"></param>
        private static void BuildWorkBookByPropertyInfos(Type type, Workbook workbook)
        {
            // Builds one template sheet for the type and calls itself for every generic,
            // non-Nullable property not marked NotImport, so each collection's element type gets
            // its own sheet. The nested sheet is added while the parent sheet is still being
            // filled. Scalar properties use their position in the property array as the column
            // index; NotImport ones are recorded and deleted at the end.
            PropertyInfo[] infos = ReflectionTool.GetPropertyInfosFromCache(type);
            // The sheet name is the resource name looked up for the type's full name, and the same
            // key is used later to address the sheet.
            string sheetName = CacheResources.GetResourceName(type.FullName, true, true);
            workbook.Worksheets.Add(sheetName);
            workbook.Worksheets[sheetName].Cells.ApplyStyle(new Style() { Custom = "@" }, new StyleFlag() { All = true, NumberFormat = false }); //默认单元格格式，文本格式


            //格式设置 可填写字段 
            Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

            //格式设置 必填字段 
            Style redFontFormat = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            redFontFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            redFontFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            redFontFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            redFontFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

            redFontFormat.Font.Color = Color.Red;

            List<int> delIndex = new List<int>();
            // Header row height is fixed at 20 points.
            workbook.Worksheets[sheetName].Cells.SetRowHeight(0, 20);
            for (int i = 0; i < infos.Length; i++)
            {
                PropertyInfo propertyInfo = infos[i];
                var propertyType = propertyInfo.PropertyType;
                // Any generic type other than Nullable<T> is treated as a collection;
                // GenericTypeArguments[0] is taken as its element type, for example OrderLine in
                // List<OrderLine>.
                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() != typeof(Nullable<>))
                {
                    if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(propertyInfo, "NotImportAttribute") == null)
                    {
                        Type genericType = propertyType.GenericTypeArguments[0];
                        // Recursion adds the element type's sheet to the same workbook; the parent
                        // loop then continues with its next property.
                        BuildWorkBookByPropertyInfos(genericType, workbook);
                    }
                    // The collection property writes no column on the parent sheet, whether or not
                    // its element sheet was built.
                    continue;
                }

                // NotImport on a scalar property keeps its index so the empty column at that
                // position is removed after the loop.
                if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(propertyInfo, "NotImportAttribute") != null)
                {
                    delIndex.Add(i); continue;
                }
                //根据导入模板类型和表名得到字段名
                string fieldName = CacheResources.GetResourceName(propertyInfo.Name, true, true);
                DTOEditAttribute dtoEditAttribute = ReflectionTool.GetCustomAttributeEx<DTOEditAttribute>(
                  propertyInfo, "DTOEditAttribute");
                if (dtoEditAttribute != null)
                {
                    if (!string.IsNullOrEmpty(dtoEditAttribute.Alias))
                    {
                        fieldName = CacheResources.GetResourceName(dtoEditAttribute.Alias, true, true);

                    }
                }


                // The fill rule for this column depends on the property type, string length and
                // ConvertValue attributes.
                var coltype = GetColumnTypeName(propertyInfo, type); //填写规范

                string coltypecommment = coltype;
                // ImportCommentAttribute text is appended after a comma, so the row-1 cell and the
                // header comment carry both the type rule and the custom note.
                if (ReflectionTool.GetCustomAttributeEx<ImportCommentAttribute>(propertyInfo, "ImportCommentAttribute")!=null)
                {
                    coltypecommment = coltypecommment + "," + ReflectionTool.GetCustomAttributeEx<ImportCommentAttribute>(propertyInfo, "ImportCommentAttribute").Commont; 
                }
                
                var noteCom = workbook.Worksheets[sheetName].Comments;
                // Comments.Add returns the index of the new comment, which is then used to fetch
                // it and set its note.
                int index = noteCom.Add(0, i);
                Comment commentCom = noteCom[index];
                commentCom.Note = coltypecommment;

                workbook.Worksheets[sheetName].Cells.SetColumnWidth(i, fieldName.Length * 2);
                workbook.Worksheets[sheetName].Cells[0, i].PutValue(fieldName); // 写入物流要求的字段名
                workbook.Worksheets[sheetName].Cells[1, i].PutValue(coltypecommment); // 写入对字段中对应值的规定
                // RequiredAttribute on the property selects the red-font header style.
                workbook.Worksheets[sheetName].Cells[0, i].SetStyle(ReflectionTool.GetCustomAttributeEx<RequiredAttribute>(propertyInfo, "RequiredAttribute") != null ? redFontFormat : style);

            }

            // Deletes from the highest index down, so earlier recorded positions stay valid while
            // columns shift left.
            foreach (var index in delIndex.OrderByDescending(i => i))
            {
                workbook.Worksheets[sheetName].Cells.DeleteColumn(index);
            }
            SetColumnWithAuto(workbook.Worksheets[sheetName]);
        }

        #endregion

        #region 数据导入类型和导入列设置数据写入Excel，以字段属性类型为Excel填写单元格数据格式；列数据类型为ConvertValue时，以Value为Excel单元格填写格式
        /// <summary>
        /// 以数据导入类型和导入列设置为Excel文件格式规范需填写数据格式，创建模板文件
        /// </summary>
        /// <param name="type">类型</param>
        /// <param name="response">写出文件方法</param>
        public static void WriteImportExcelBySetting(Type type, string typeName, Stream response, List<QtImportSetting> qtImportSettingList)
        {
            // Builds a template whose sheets and columns follow the import column settings, then
            // saves it as Excel 97-2003 to the stream.
            Workbook wbTemp = new Workbook();
            wbTemp.Worksheets.Clear();
            BuildWorkBookBySetting(type, typeName, wbTemp, qtImportSettingList);
            wbTemp.Save(response, SaveFormat.Excel97To2003);
        }

        /// <summary>
        /// 根据导入列设置构造模板工作表
        /// </summary>
        /// <param name="parastype"></param>
        /// <param name="typeName"></param>
        /// <param name="workbook"></param>
        /// <param name="qtImportSettingList"></param>
        private static void BuildWorkBookBySetting(Type parastype, string typeName, Workbook workbook, List<QtImportSetting> qtImportSettingList)
        {
            //为重复频次字典日后扩张使用
            Dictionary<string, string> noRepetDictionary = new Dictionary<string, string>();
            string isImportPrimaryField = string.Empty;

            List<QtImportSetting> qtImportSettingMultList = new List<QtImportSetting>();

            //根据排序号排序
            qtImportSettingList = qtImportSettingList.OrderBy(s => s.ImportSeqNo).ToList();

            int qtimportSetCont;
            if (qtImportSettingList[0].IsMultSheet == "Y")
            {
                List<string> guidesContain = new List<string>();
                for (int i = 0; i < qtImportSettingList.Count; i++)
                {
                    // One imported primary field anywhere in the settings is enough to mark the
                    // set as having a primary field.
                    if (qtImportSettingList[i].IsImportPrimaryField == "Y" && qtImportSettingList[i].IsImport == "Y")
                    {
                        isImportPrimaryField = "Y";
                    }
                    // Imported key fields are collected as field ID to field name, keeping the
                    // first occurrence of each ID; these are the columns repeated on other
                    // subtypes' sheets.
                    if (qtImportSettingList[i].IsImportKeyField == "Y" && qtImportSettingList[i].IsImport == "Y" && !noRepetDictionary.ContainsKey(qtImportSettingList[i].ImportFieldID))
                    {
                        noRepetDictionary.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                    }
                    // Each imported subtype contributes one sheet descriptor the first time it
                    // appears in sequence order, so the sheet order follows the lowest sequence
                    // number of each subtype.
                    if (!guidesContain.Contains(qtImportSettingList[i].ImportSubType) && qtImportSettingList[i].IsImport == "Y")
                    {
                        QtImportSetting qtImportSetting = new QtImportSetting();
                        qtImportSetting.ImportSubType = qtImportSettingList[i].ImportSubType;
                        qtImportSetting.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        qtImportSettingMultList.Add(qtImportSetting);
                        guidesContain.Add(qtImportSetting.ImportSubType);
                    }
                }
                //主键、关键字表不管有没有列都清空
                if (isImportPrimaryField == "Y")
                {
                    noRepetDictionary.Clear();
                }
            }
            else
            {
                // Single-sheet layout: one descriptor built from the first setting's subtype and
                // sheet name, whatever its IsImport value.
                QtImportSetting qtImportSetting = new QtImportSetting();
                qtImportSetting.ImportSubType = qtImportSettingList[0].ImportSubType;
                qtImportSetting.ImportSheetName = qtImportSettingList[0].ImportSheetName;
                qtImportSettingMultList.Add(qtImportSetting);
            }

            qtimportSetCont = 0;
            foreach (QtImportSetting qtImportSettingMultItem in qtImportSettingMultList)
            {
                // An empty ImportSheetName falls back to the resource name of the parameter type's
                // full name.
                string sheetName = string.IsNullOrEmpty(qtImportSettingMultItem.ImportSheetName) ? CacheResources.GetResourceName(parastype.FullName, true, true) : qtImportSettingMultItem.ImportSheetName;

                workbook.Worksheets.Add(sheetName);
                workbook.Worksheets[sheetName].Cells.ApplyStyle(new Style() { Custom = "@" }, new StyleFlag() { All = true, NumberFormat = false }); //默认单元格格式，文本格式


                //格式设置 可填写字段 
                Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
                style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                //格式设置 必填字段 
                Style redFontFormat = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
                redFontFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                redFontFormat.Font.Color = Color.Red;

                List<int> delIndex = new List<int>();
                workbook.Worksheets[sheetName].Cells.SetRowHeight(0, 20);

                // Tracks the field IDs already written on this sheet, so a field configured twice
                // produces one column.
                List<string> importFieldIDContain = new List<string>();
                int ij = 0;
                // Every sheet scans the whole sorted settings list, and the filter below keeps the
                // settings that belong on this sheet.
                for (qtimportSetCont = 0; qtimportSetCont < qtImportSettingList.Count; qtimportSetCont++)
                {
                    QtImportSetting itemqtImportSetting = qtImportSettingList[qtimportSetCont];
                    // In multi-sheet mode a setting from another subtype is skipped unless its
                    // field ID is a collected key field. For example, a key column such as an
                    // order number defined on the header subtype also appears on the detail sheet.
                    if ((qtImportSettingList[0].IsMultSheet == "Y") && (itemqtImportSetting.ImportSubType != qtImportSettingMultItem.ImportSubType))
                    {
                        if (noRepetDictionary.Count > 0 && noRepetDictionary.ContainsKey(itemqtImportSetting.ImportFieldID))
                        {

                        }
                        else
                        {
                            continue;
                        }
                    }

                    // Fields that are not imported, and IDs already written on this sheet, add no
                    // column.
                    if (itemqtImportSetting.IsImport != "Y" || importFieldIDContain.Contains(itemqtImportSetting.ImportFieldID))
                    {
                        continue;
                    }
                    importFieldIDContain.Add(itemqtImportSetting.ImportFieldID);
                    // The subtype's type name is derived by replacing the parameter type's name
                    // inside typeName. For example, "App.Dto.OrderDTO,App.Dto" with OrderDTO
                    // replaced by OrderLineDTO gives "App.Dto.OrderLineDTO,App.Dto". Replace
                    // changes every occurrence of the name in the string.
                    Type asmType = Type.GetType(typeName.Replace(parastype.Name, itemqtImportSetting.ImportSubType));
                    PropertyInfo[] infosExce = ReflectionTool.GetPropertyInfosFromCache(asmType);

                    // Linear search for the property named by ImportFieldID; the break after a
                    // match stops the search.
                    for (int i3 = 0; i3 < infosExce.Length; i3++)
                    {
                        if (infosExce[i3].Name != itemqtImportSetting.ImportFieldID)
                        {
                            continue;
                        }

                        if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(infosExce[i3], "NotImportAttribute") != null)
                        {
                            // An empty column is reserved at ij and deleted at the end.
                            delIndex.Add(ij);
                            ij++;
                            continue;
                        }
                        //根据导入模板类型和表名得到字段名
                        string fieldName = itemqtImportSetting.ImportFieldName;

                        var propertyType = infosExce[i3].PropertyType.ToString(); //类型
                        string coltype = GetColumnTypeName(infosExce[i3], asmType); //填写规范
                        var noteCom = workbook.Worksheets[sheetName].Comments;
                        int indexNote = noteCom.Add(0, ij);
                        Comment commentCom = noteCom[indexNote];
                        commentCom.Note = coltype;
                        //设置列宽
                        workbook.Worksheets[sheetName].Cells.SetColumnWidth(ij, fieldName.Length * 2 > 255 ? 255 : fieldName.Length * 2);
                        workbook.Worksheets[sheetName].Cells[0, ij].PutValue(fieldName); // 写入物流要求的字段名
                        workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype); // 写入对字段中对应值的规定
                        // IsImportMust "Y" selects the red-font header style.
                        workbook.Worksheets[sheetName].Cells[0, ij].SetStyle(itemqtImportSetting.IsImportMust == "Y" ? redFontFormat : style);
                        workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype);
                        // For a type named OrderInfoImportDTO, six address columns identified by
                        // their header text get row 1 replaced by the fill rule plus a fixed note.
                        // The ID columns get note ①, and the name and address columns get note ②,
                        // which describes how empty or unknown address IDs are handled.
                        if (asmType.Name == "OrderInfoImportDTO")
                        {
                            switch (fieldName)
                            {
                                case "起始地ID":
                                    workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype + ",注①：若此列值为空系统自动生成地址ID");
                                    break;
                                case "起始地名称":
                                    workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                                case "起始地地址":
                                    workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                                case "目的地ID":
                                    workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype + ",注①：若此列值为空系统自动生成地址ID");
                                    break;
                                case "目的地名称":
                                    workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                                case "目的地地址":
                                    workbook.Worksheets[sheetName].Cells[1, ij].PutValue(coltype + ",注②：若起始地（目的地）ID为空或基础资料地址中没有相同地址ID的记录时，起始地（目的地）名称、起始地（目的地）城市和起始地（目的地）地址不能为空，检索地址中【地址名称=起始地（目的地）名称，地址=起始地（目的地）地址】的记录，存在则取该记录（按地址ID排序第一条）的值，否则保存地址ID是“系统自动生成”的新地址并作为发货订单的起始地（目的地）信息。");
                                    break;
                            }
                        }
                        // The column counter advances only when a column was written.
                        ij++;
                        break;
                    }
                }
                // Reserved columns are removed from the highest index down, so the remaining
                // indexes stay valid.
                foreach (int index in delIndex.OrderByDescending(i => i))
                {
                    workbook.Worksheets[sheetName].Cells.DeleteColumn(index);
                }

                SetColumnWithAuto(workbook.Worksheets[sheetName]);
            }
        }
        #endregion

        #region 公用方法
        /// <summary>
        ///  输出Excel格式下载数据业务类型，单元格写入数据类型转换描述（一般是ConvertValue里Value是,隔开的转换项）格式，描述为非必操作，以后如有其他类型在添加类型判断
        /// </summary>
        /// <param name="propertyInfo">列属性类</param>
        /// <returns>返回每列单元格数据类型描述</returns>
        private static string GetColumnTypeName(PropertyInfo propertyInfo, Type type)
        {
            // Builds the fill-rule text for a property from its underlying type (Nullable is
            // unwrapped first). Strings give C.R("字符"), a "(length)" suffix when a length
            // attribute sets one, and the allowed display values when ConvertValue is present.
            // DateTime gives C.R("日期") followed by the current time as an example in the
            // configured format. Decimal, Int32 and Int64 give "0". Any other type gives an empty
            // string, which leaves row 1 and the header comment blank.
            Type type_X = TypeUtil.GetUnNullableType(propertyInfo.PropertyType);
            string columnType = type_X.ToString(); //数据类型
            string coltype = "";
            switch (columnType)
            {
                // The length comes from AttrTool; 0 or less means no limit was found, and only the
                // bare label is used.
                case "System.String": int strLength = AttrTool.GetStringLengthFromAttribute(null, propertyInfo, type);
                    if (strLength > 0)
                    {
                        // For a 50-character limit the text is the label followed by "(50)".
                        coltype = C.R("字符") + "(" + strLength + ")";
                    }
                    else
                    {
                        coltype = C.R("字符");
                    }
                
                    ConvertValueAttribute convertValueArribute1 = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo);
                    if (convertValueArribute1 != null)
                    {
                        // Up to 100 display names from ConvertValue are joined with commas and
                        // followed by "等", so very long code lists are truncated in the template.
                        coltype += C.R("值必须为") + string.Format("{0}等", string.Join(",", convertValueArribute1.GetKeyNameDictionary().Values.Take(100)));
                    }
                    break;
                case "System.DateTime": //日期格式化到配置校验
                    string dateFormatString = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
                    // The example uses the current time, so the rule shows the configured format
                    // applied to an actual value, such as the date and time at download.
                    coltype = C.R("日期") + ":" + DateTime.Now.ToString(dateFormatString);
                    break;
                case "System.Decimal":
                case "System.Int32":
                case "System.Int64":
                    // Numeric types only show "0" as a pattern, with no precision or range.
                    coltype = "0";
                    break;
                default:
                    break;
            }
            return coltype;
        }
        #endregion       
        #region 导出文件
        /// <summary>
        /// 设置列宽自动根据标签字串初始化列宽
        /// 设置的列宽：根据标签或数据列写入单元格数据获取最宽设置列宽
        /// </summary>
        /// <param name="sheet"></param>

        private static void SetColumnWithAuto(Worksheet sheet)
        {
            // Fits each column from 0 to MaxColumn to row 0 alone (AutoFitColumn with first and
            // last row 0), so the header text sets the width, not the rule in row 1. Then 20
            // pixels are added to each column. This overrides any width set earlier by
            // SetColumnWidth.
            var Cells = sheet.Cells;
            int maxColumn = Cells.MaxColumn;
            var value = 0;
            for (int kk = 0; kk <= maxColumn; kk++)
            {
                sheet.AutoFitColumn(kk, 0, value);
            }

            for (int kk = 0; kk <= maxColumn; kk++)
            {
                Cells.SetColumnWidthPixel(kk, Cells.GetColumnWidthPixel(kk) + 20);
            }
        }
        /// <summary>
        /// 以导出类型为Excel文件格式规范需填写数据格式，导出数据文件
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="list">数据列表</param>
        /// <param name="response">写出文件方法</param>
        public static void WriteExportExcelByType<T>(List<T> list, Stream response,out string fileName, DataTable dt=null,SaveFormat saveFormat= SaveFormat.Excel97To2003)
        {
         // Builds the workbook from either the list or the DataTable and saves it to the stream in
         // the requested format; fileName comes from the active export template, or is empty.
         Workbook   wbTemp = BuildWorkbookByData<T>(list, out fileName, dt);
            wbTemp.Save(response, saveFormat);
        }
        /// <summary>
        /// 获取导出文件名称：对应数据集合T或DataTable中的T类型字符串
        /// </summary>
        /// <param name="typeName">类型名称</param>
        /// <returns></returns>
        public static string GetExportExcelFileName(string typeName)
        {
            // Looks up the export template for the current user's domain, the configured SysID and
            // the given type name. Returns its FILE_NAME when one exists and "数据导出" otherwise. A
            // logged-in user is needed, because o is dereferenced directly.
            var o = UserContext.GetLoginUser();
            string sysId = ConfigurationManager.AppSettings["SysID"];
            TemplateSet template = ImportAndExportCache.GetExportAndImportCache(sysId, typeName, o.DomainName, OperationType.Export);
            if (template != null)
                return template.FILE_NAME;
            else
                return "数据导出";
        }
        /// <summary>
        /// Shared export builder for one sheet, fed by exactly one of two sources. With a list,
        /// headers and cell strings come from the grid column definitions of T, possibly reshaped
        /// by the user's export template. With only a DataTable, headers and values come from its
        /// columns. Each data cell is then written as text, decimal or formatted date according to
        /// its content. An optional "UD:" table name renames the sheet and adds a description under
        /// the data.
        /// </summary>
        private static Workbook BuildWorkbookByData<T>(List<T> list, out string fileName, DataTable dt = null)
        {
            #region 渲染

            // Template lookup happens only for a logged-in user; anonymous calls export with the
            // default columns.
            var user = UserContext.IsLogin() ? UserContext.GetLoginUser() : null;
            string sysId = ConfigurationManager.AppSettings["SysID"];
            var typeName = string.Empty;
            // Keeps the first two comma parts of the assembly-qualified name, that is type and
            // assembly. For "App.Dto.X, App.Dto, Version=..., Culture=..., PublicKeyToken=..." the
            // key becomes "App.Dto.X,App.Dto".
            var splitNames = typeof(T).AssemblyQualifiedName.Split(',').ToList();
            if (splitNames != null && splitNames.Count > 2)
            {
                typeName = string.Format("{0},{1}", splitNames[0].Trim(), splitNames[1].Trim());
            }
            TemplateSet exportTemplateSet = user != null ? ImportAndExportCache.GetExportAndImportCache(sysId, typeName, user.DomainName, OperationType.Export) : null;//每个填写字段字段在工作簿中填写对应可填数据

            // Only a DataTable name can carry the "UD:" custom sheet name and description; a list
            // export always gets (false, "", "").
            Tuple<bool, string, string> pt = ParseDataTableName(dt == null ? null : dt.TableName);

            Type type = typeof(T); //类型

            #region 初始化样式：表头样式 可填写字段 
            Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.BottomBorder].Color = Color.Black;
            #endregion

            #region 获取导出表头
            QtGrid.JqGridParams jqGridPara = new QtGrid.JqGridParams();
            List<string> lsColNames = new List<string>();
            if (list != null)
            {
                #region 替换模板导出的表头
                // The grid helper returns the column titles as a JSON array, which is deserialized
                // into the header list.
                lsColNames = JsonConvert.DeserializeObject<List<string>>(jqGridPara.GetColNames(type, false, exportTemplateSet));
                #endregion
            }
            else
            {
                // DataTable path: the headers are the raw column names. Either list or dt must be
                // non-null, or this dereference throws.
                lsColNames.AddRange(dt.Columns.Cast<DataColumn>().Select(dataColumn => dataColumn.ColumnName));
            }
            #endregion

            #region 创建工作簿对象
            //创建工作簿对象
            Workbook wbTemp = new Workbook();
            // When no resource exists for the type, the lookup returns the full name unchanged,
            // and sheet 0 keeps its default name. Otherwise sheet 0 is renamed to the shortened
            // resource name.
            string sheetName = CacheResources.GetResourceName(type.FullName, true, true);
            //创建工作簿sheet
            Worksheet wsTemp = null;
            if (type.FullName == sheetName)
            {
                wbTemp.Worksheets.Add();

                wsTemp = wbTemp.Worksheets[0];
            }
            else
            {
                wbTemp.Worksheets[0].Name = SubSheetName(sheetName);
                wsTemp = wbTemp.Worksheets[0];
            }
            // A "UD:" table name overrides the sheet name chosen above.
            if (pt.Item1)
            {
                wsTemp.Name = SubSheetName(pt.Item2);
            }
            #endregion

            int sheetMaxRow = 0;
            #region 填充数据

            #region 写入表头
            // The header row uses the light-green style with a black bottom border.
            for (int i3 = 0; i3 < lsColNames.Count; i3++)
            {
                wsTemp.Cells[0, i3].PutValue(lsColNames[i3]);
                wsTemp.Cells[0, i3].SetStyle(style);
            }
            #endregion

            #region 设置样式
            Style cellFormat = GetNoramlCellStyle();
            #endregion

            #region 开始处理数据行
            wsTemp.Cells.SetRowHeight(0, 20);
            // Starting date format from the cached format settings; a per-column UDF format can
            // replace it below.
            string dataFormart = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            if (list != null)
            {
                sheetMaxRow = list.Count;
                for (int i = 0; i < list.Count; i++)
                {
                    wsTemp.Cells.SetRowHeight(i + 1, 20);
                    // GetCellValue yields the row's strings in the same order as the header list.
                    string[] cellValues = QtGrid.GetCellValue(type, list[i], false, exportTemplateSet);
                    for (int j = 0; j < cellValues.Length; j++)
                    {
                        wsTemp.Cells[i + 1, j].SetStyle(cellFormat); //设置单元格数据类型单元格格式                              
                        #region 设置数据字符格式
                        // Strings starting with "0" but not "0." are written as text, so codes
                        // such as "007" keep their leading zeros, while "0.5" moves on to the
                        // decimal check. A lone "0" is also written as text.
                        if (cellValues[j].StartsWith("0") && !cellValues[j].StartsWith("0."))
                        {
                            wsTemp.Cells[i + 1, j].PutValue(cellValues[j]);
                        }
                        else if (decimal.TryParse(cellValues[j], out decimal parseResult) &&
                                 parseResult < 10000000000m && !cellValues[j].Contains(","))
                        {
                            //超过10位不再转decimal
                            wsTemp.Cells[i + 1, j].PutValue(getDecimalString(cellValues[j]));
                        }
                        else if (DateTime.TryParse(cellValues[j], out DateTime dtj) && cellValues[j].Length > 7)
                        {
                            // A UDF format registered for this SysID and column header replaces
                            // the date format.
                            var func = UdfSysFormatSet.GetUdfSysFormatCache(sysId, lsColNames[j].ToString());
                            if (func != null)
                            {
                                dataFormart = func.COL_FORMAT;
                            }
                            var value = wsTemp.Cells[i + 1, j].GetStyle();
                            value.Custom = dataFormart; // 格式化时间
                            wsTemp.Cells[i + 1, j].SetStyle(value);
                            // PutValue with isConverted true lets Aspose convert the formatted
                            // string into a date value, and the custom format set just before
                            // controls how it is displayed.
                            wsTemp.Cells[i + 1, j].PutValue(dtj.ToString(dataFormart), true, false);//datatime类型写入excel 
                        }
                        else
                        {
                            wsTemp.Cells[i + 1, j].PutValue(cellValues[j]);
                        }
                        #endregion
                    }
                }
            }
            else
            {
                // DataTable path: column DataType takes priority over content when choosing how to
                // write a cell.
                sheetMaxRow = dt.Rows.Count;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    wsTemp.Cells.SetRowHeight(i + 1, 20);
                    DateTime dtEx;
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        wsTemp.Cells[i + 1, j].SetStyle(cellFormat); //设置单元格数据类型单元格格式  
                        #region 设置数据字符格式
                        // Decimal and int columns with a parsable non-empty value are written as
                        // numbers even when the text has a leading zero; other column types use
                        // the string checks that follow.
                        if ((dt.Columns[j].DataType == typeof(decimal) || dt.Columns[j].DataType == typeof(int)) && !string.IsNullOrEmpty(dt.Rows[i][j].ToString()) && decimal.TryParse(dt.Rows[i][j].ToString(), out decimal pro))
                            wsTemp.Cells[i + 1, j].PutValue(decimal.Parse(dt.Rows[i][j].ToString()));
                        else if (dt.Rows[i][j].ToString().StartsWith("0") && !dt.Rows[i][j].ToString().StartsWith("0."))
                        {
                            wsTemp.Cells[i + 1, j].PutValue(dt.Rows[i][j].ToString());
                        }
                        else if (decimal.TryParse(dt.Rows[i][j].ToString(), out decimal parseResult) &&
                                   parseResult < 10000000000m && !dt.Rows[i][j].ToString().Contains(","))
                        {
                            //超过10位不再转decimal
                            wsTemp.Cells[i + 1, j].PutValue(decimal.Parse(dt.Rows[i][j].ToString()));
                        }
                        else if (DateTime.TryParse(dt.Rows[i][j].ToString(), out dtEx))
                        {
                           var format = UdfSysFormatSet.GetUdfSysFormatCache(sysId, lsColNames[j].ToString());
                            if (format != null)
                                dataFormart = format.COL_FORMAT;
                            Style value = wsTemp.Cells[i + 1, j].GetStyle();
                            value.Custom = dataFormart; // 格式化时间
                            wsTemp.Cells[i + 1, j].SetStyle(value);
                            wsTemp.Cells[i + 1, j].PutValue(dtEx.ToString(dataFormart), true, false);//datatime类型写入excel 
                        }
                        else
                            wsTemp.Cells[i + 1, j].PutValue(dt.Rows[i][j]);
                        #endregion
                    }
                }
            }
            #endregion
            #endregion
            // Adds the "UD:" description two rows below the last data row; it does nothing for
            // other table names.
            AddSheetWhereString(wsTemp, sheetMaxRow, pt);

            wsTemp.AutoFitColumns();
            // fileName is set only when an export template was found and is active ("Y").
            fileName = exportTemplateSet != null && exportTemplateSet.IS_ACTIVE == "Y" ? exportTemplateSet.FILE_NAME : "";
            return wbTemp;
            #endregion
        }
        /// <summary>
        /// 按原小数位数格式化数值字符串
        /// </summary>
        /// <param name="decimalString"></param>
        /// <returns></returns>
        private static string getDecimalString(string decimalString)
        {
            // Reformats a numeric string with a "0.##..." pattern, one "#" per character after the
            // decimal point. For "3.1400", IndexOf is 1, giving four places, so "0.####" yields
            // "3.14": trailing zeros are dropped. Without a point, IndexOf is -1, so "42" still
            // gets "0.##" and stays "42".
            if (string.IsNullOrEmpty(decimalString))
                return string.Empty;
            int i = decimalString.IndexOf(".");
            int iCount = decimalString.Length - i - 1;
            StringBuilder decimalTypeString = new StringBuilder("0");
            if (iCount > 0)
            {
                decimalTypeString.Append(".");
                for (; iCount > 0; iCount--)
                {
                    decimalTypeString.Append("#");
                }
            }
            // decimal.Parse uses the current culture, the same as the TryParse that led callers
            // here.
            return decimal.Parse(decimalString).ToString(decimalTypeString.ToString());
        }

        #region wms导出模板中  导出表头描述文件
        /// <summary>
        /// With a "UD:" name and a non-empty description, leaves two blank rows after the data and
        /// writes the description into a cell merged across columns 0 to 9. With maxRow 5 (data in
        /// rows 1 to 5), rows 6 and 7 are blank and the description sits in row 8.
        /// </summary>
        private static void AddSheetWhereString(Worksheet sheet, int maxRow, Tuple<bool, string, string> pt)
        {
            //导出数据表描述文件（方便查询理解数据）
            if (pt.Item1)
            {
                if (!string.IsNullOrEmpty(pt.Item3))
                {
                    int row = maxRow;
                    sheet.Cells[++row, 0].PutValue(string.Empty);
                    sheet.Cells[++row, 0].PutValue(string.Empty);
                    sheet.Cells.Merge(++row, 0, 1, 10);
                    sheet.Cells[row, 0].PutValue(pt.Item3);
                }
            }
        }

        /// <summary>
        /// 解析数据表名称：以“UD:”开头时，格式为“UD:sheet名称;描述”
        /// </summary>
        /// <param name="name">数据表名称</param>
        /// <returns>是否自定义、sheet名称、描述</returns>
        private static Tuple<bool, string, string> ParseDataTableName(string name)
        {
            // Parses "UD:sheet;description". For example, "UD:Stock;Qty by warehouse" gives (true,
            // "Stock", "Qty by warehouse"). Any other name, null or empty, gives (false, "", "").
            // A "UD:" name without ";" makes nameParts[1] throw IndexOutOfRangeException.
            if (string.IsNullOrEmpty(name) || !name.StartsWith("UD:"))
            {
                return new Tuple<bool, string, string>(false, string.Empty, string.Empty);
            }
            else
            {
                string[] nameParts = name.Split(new char[] { ';' });
                return new Tuple<bool, string, string>(true, nameParts[0].Substring(3), nameParts[1]);
            }
        }
        #endregion

        /// <summary>
        /// 构造一个工作表用以写入Excel
        /// </summary>
        /// <param name="workbook"></param>
        /// <param name="type"></param>
        /// <param name="list"></param>
        public static void WriteExportExcelByType(Workbook workbook, Type type, List<object> list, Stream response, DataTable dt = null, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            //表头样式
            Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.BottomBorder].Color = Color.Black;

            #region 获取列属性名
            QtGrid.JqGridParams jqGridPara = new QtGrid.JqGridParams();
            List<string> lsColNames = new List<string>();
            if (list != null)
            {
                // Column titles come from the grid definition without an export template, so user
                // templates do not affect this overload.
                lsColNames = JsonConvert.DeserializeObject<List<string>>(jqGridPara.GetColNames(type, false, null));

            }
            else
            {
                lsColNames.AddRange(dt.Columns.Cast<DataColumn>().Select(dataColumn => dataColumn.ColumnName));
            }
            #endregion

            //创建Excel工作表
            Worksheet wsTemp = null;
            //创建工作簿sheet
            string sheetName = CacheResources.GetResourceName(type.FullName, true, true);
            // Without a resource for the type, the sheet takes the short type name rather than the
            // full one.
            if (type.FullName == sheetName)
            {
                sheetName = type.Name;
            }
            workbook.Worksheets.Add(sheetName);
            // The sheet just added is the last one, so Last() returns it.
            wsTemp = workbook.Worksheets.Last();
            #region 填充数据
            for (int i3 = 0; i3 < lsColNames.Count; i3++)
            {
                wsTemp.Cells[0, i3].PutValue(lsColNames[i3]);
                wsTemp.Cells[0, i3].SetStyle(style); //设置表头样式                
            }

            //设置样式
            Style cellFormat = GetNoramlCellStyle();
            wsTemp.Cells.SetRowHeight(0, 20);
            string dataFormart = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
            #endregion
            #region 写入单元格数据
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    wsTemp.Cells.SetRowHeight(i + 1, 20);
                    string[] cellValues = QtGrid.GetCellValue(type, list[i], false, null);
                    for (int k = 0; k < cellValues.Length; k++)
                    {
                        wsTemp.Cells[i + 1, k].SetStyle(cellFormat); //设置单元格数据类型单元格格式                              
                        #region 设置数据字符格式
                        if (cellValues[k].StartsWith("0") && !cellValues[k].StartsWith("0."))
                        {
                            wsTemp.Cells[i + 1, k].PutValue(cellValues[k]);
                        }
                        else if (decimal.TryParse(cellValues[k], out decimal l) && l < 10000000000 && !cellValues[k].Contains(",")) //超过10位不再转decimal
                        {
                            wsTemp.Cells[i + 1, k].PutValue(decimal.Parse(cellValues[k]));
                        }
                        else if (DateTime.TryParse(cellValues[k], out DateTime dtj) && cellValues[k].Length > 7)
                        {
                            Style dateStyle = wsTemp.Cells[i + 1, k].GetStyle();
                            dateStyle.Custom = dataFormart;
                            wsTemp.Cells[i + 1, k].SetStyle(dateStyle);
                            wsTemp.Cells[i + 1, k].PutValue(dtj.ToString(dataFormart), true, false); //datatime类型写入excel                                   
                        }
                        else
                        {
                            wsTemp.Cells[i + 1, k].PutValue(cellValues[k]);
                        }
                        #endregion 
                    }
                }
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    wsTemp.Cells.SetRowHeight(i + 1, 20);
                    for (int k = 0; k < dt.Columns.Count; k++)
                    {
                        wsTemp.Cells[i + 1, k].SetStyle(cellFormat);
                        // In this overload the leading-zero check runs before the column-type
                        // check, so "0123" in an int column stays text.
                        if (dt.Rows[i][k].ToString().StartsWith("0") && !dt.Rows[i][k].ToString().StartsWith("0."))
                        {
                            wsTemp.Cells[i + 1, k].PutValue(dt.Rows[i][k].ToString());
                        }
                        else if ((dt.Columns[k].DataType == typeof(decimal) || dt.Columns[k].DataType == typeof(int)) && !string.IsNullOrEmpty(dt.Rows[i][k].ToString()) && decimal.TryParse(dt.Rows[i][k].ToString(), out decimal pro))
                            wsTemp.Cells[i + 1, k].PutValue(decimal.Parse(dt.Rows[i][k].ToString()));
                        else if (decimal.TryParse(dt.Rows[i][k].ToString(), out decimal parseResult) && parseResult < 10000000000m && !dt.Rows[i][k].ToString().Contains(","))
                        {
                            wsTemp.Cells[i + 1, k].PutValue(decimal.Parse(dt.Rows[i][k].ToString()));
                        }
                        else if (DateTime.TryParse(dt.Rows[i][k].ToString(), out DateTime dtEx))
                        {
                            Style dateStyle = wsTemp.Cells[i + 1, k].GetStyle();
                            dateStyle.Custom = dataFormart;
                            wsTemp.Cells[i + 1, k].SetStyle(dateStyle);
                            wsTemp.Cells[i + 1, k].PutValue(dtEx.ToString(dataFormart), true, false);
                        }
                        else
                        {
                            wsTemp.Cells[i + 1, k].PutValue(dt.Rows[i][k]);
                        }
                    }
                }
            }
            #endregion

            wsTemp.AutoFitColumns();
        }

        /// <summary>
        /// 数据单元格样式：四周细边框
        /// </summary>
        /// <returns></returns>
        private static Style GetNoramlCellStyle()
        {
            // Data cell style: solid pattern with thin borders on all four sides and no fill
            // colour set; date cells copy it and add a custom number format.
            Style cellFormat = new Style() { Pattern = BackgroundType.Solid };
            cellFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            cellFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            cellFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            cellFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            return cellFormat;
        }

        /// <summary>
        /// 按导入列设置的字段和顺序导出数据
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="list">数据列表</param>
        /// <param name="response">写出文件方法</param>
        /// <param name="qtImportSettingList">导入列设置</param>
        /// <param name="dt">数据表</param>
        /// <param name="saveFormat">导出格式</param>
        public static void WriteExportExcelBySetting<T>(List<T> list, Stream response, List<QtImportSetting> qtImportSettingList, DataTable dt = null, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            Type type = typeof(T);
            string dateFormatString = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            //表头样式
            Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.BottomBorder].Color = Color.Black;

            List<string> lsColNames = new List<string>();
            List<string> exportField = new List<string>();
            // ToDictionary throws ArgumentException if two settings share an ImportFieldID, so
            // each field may appear once in the list.
            Dictionary<string, int> dicExportSort = qtImportSettingList.ToDictionary(q => q.ImportFieldID, q => q.ImportSeqNo);
            if (list != null)
            {
                lsColNames = qtImportSettingList.OrderBy(q => q.ImportSeqNo).Select(q => q.ImportFieldName).ToList();
                exportField = qtImportSettingList.OrderBy(q => q.ImportSeqNo).Select(q => q.ImportFieldID).ToList();
            }
            else
            {
                lsColNames.AddRange(dt.Columns.Cast<DataColumn>().Select(dataColumn => dataColumn.ColumnName));
            }

            Workbook wbTemp = new Workbook();
            // The sheet is named from the first setting as passed, unsorted, with "/" replaced by
            // "-", since Excel rejects "/" in sheet names.
            wbTemp.Worksheets[0].Name = SubSheetName(qtImportSettingList[0].ImportSheetName.Replace("/", "-"));
            Worksheet wsTemp = wbTemp.Worksheets[0];

            for (int i3 = 0; i3 < lsColNames.Count; i3++)
            {
                wsTemp.Cells[0, i3].PutValue(lsColNames[i3]);
                wsTemp.Cells[0, i3].SetStyle(style);
            }

            //设置样式
            Style cellFormat = new Style() { Pattern = BackgroundType.Solid };
            cellFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            cellFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            cellFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            cellFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            wsTemp.Cells.SetRowHeight(0, 20);

            //各列数据类型
            List<string> columnTypes = new List<string>();
            // Keeps only the properties of T whose names are export field IDs; in DataTable mode
            // exportField is empty, so no property qualifies.
            IEnumerable<PropertyInfo> exportInfos = ReflectionTool.GetPropertyInfosFromCache(type).Where(q => exportField.Contains(q.Name));
            PropertyInfo[] sortedInfos = QtGrid.JqGridParams.SortProInfo(exportInfos);
            // Collection properties (generic, not Nullable) are left out, and the remaining ones
            // map property name to type name.
            Dictionary<string, string> dicColumnType = sortedInfos
                .Where(p => (!p.PropertyType.IsGenericType || p.PropertyType.GetGenericTypeDefinition() == typeof(Nullable<>))
                    && (ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute") == null || ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute") != null))
                .ToDictionary(x => x.Name, y => y.PropertyType.ToString());
            // Each property's sequence number comes from the settings; the entries are then
            // rebuilt in ascending ImportSeqNo, so the column types line up with the headers.
            var sortColumnTypes = dicColumnType.Select(x => new { id = dicExportSort[x.Key], p = x }).ToArray();
            dicColumnType = sortColumnTypes.OrderBy(a => a.id).ToDictionary(x => x.p.Key, y => y.p.Value);
            Dictionary<string, string> dicHiddenColumnType = sortedInfos
                .Where(p => ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute") != null && ReflectionTool.GetCustomAttributeEx<DTOQueryAttribute>(p, "DTOQueryAttribute").IsHidden)
                .ToDictionary(x => x.Name, y => y.PropertyType.ToString());

            //自定义字段
            List<UdfRecordSetLine> udfRecordSetLines = Base.GetUdfRecordSetLine(type);
            if (udfRecordSetLines != null && udfRecordSetLines.Any(x => x.IsShowInQuery == 1))
            {
                foreach (UdfRecordSetLine udfRecordSetLine in udfRecordSetLines.FindAll(x => x.IsShowInQuery == 1))
                {
                    switch (udfRecordSetLine.DataType.ToString())
                    {
                        case "0":
                            dicColumnType.Add(udfRecordSetLine.Name, "System.String");
                            break;
                        case "1":
                            dicColumnType.Add(udfRecordSetLine.Name, "System.Decimal");
                            break;
                        case "2":
                            dicColumnType.Add(udfRecordSetLine.Name, "System.DateTime");
                            break;
                        case "3":
                            dicColumnType.Add(udfRecordSetLine.Name, "System.String");
                            break;
                        case "4":
                            dicColumnType.Add(udfRecordSetLine.Name, "System.String");
                            break;
                    }
                }
            }
            // columnTypes is positional: columnTypes[j] describes the j-th value in each row.
            columnTypes.AddRange(dicColumnType.Select(x => x.Value));

            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    wsTemp.Cells.SetRowHeight(i + 1, 20);
                    // The property order is rebuilt by ImportSeqNo for every row, so values follow
                    // the same order as the headers.
                    var sortInfos = exportInfos.Select(x => new { id = dicExportSort[x.Name], p = x }).ToArray();
                    exportInfos = sortInfos.OrderBy(a => a.id).ToList().Select(p => p.p).ToArray();
                    // Carriage returns and line feeds become spaces, so each value stays on one
                    // line in its cell.
                    string[] cellValues = exportInfos.Select(propertyInfo => ReflectionTool.GetPropertyFormatValue(propertyInfo, list[i])).ToList()
                        .Select(val => val.Replace("\r", " ").Replace("\n", " ")).ToArray();
                    for (int j = 0; j < cellValues.Length; j++)
                    {
                        wsTemp.Cells[i + 1, j].SetStyle(cellFormat);
                        // Only columns typed System.Decimal or System.Int32 with a parsable,
                        // non-empty value become numbers; every other value, dates included, is
                        // written as text.
                        if ((columnTypes[j] == "System.Decimal" || columnTypes[j] == "System.Int32") && !string.IsNullOrEmpty(cellValues[j]) && decimal.TryParse(cellValues[j], out decimal parseResult))
                            wsTemp.Cells[i + 1, j].PutValue(decimal.Parse(cellValues[j]));
                        else
                            wsTemp.Cells[i + 1, j].PutValue(cellValues[j]);
                    }
                }
            }
            else
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    wsTemp.Cells.SetRowHeight(i + 1, 20);
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        wsTemp.Cells[i + 1, j].SetStyle(cellFormat);
                        if (dt.Rows[i][j].ToString().StartsWith("0") && !dt.Rows[i][j].ToString().StartsWith("0."))
                        {
                            wsTemp.Cells[i + 1, j].PutValue(dt.Rows[i][j].ToString());
                        }
                        else if (decimal.TryParse(dt.Rows[i][j].ToString(), out decimal parseResult) && parseResult < 10000000000m && !dt.Rows[i][j].ToString().Contains(","))
                        {
                            wsTemp.Cells[i + 1, j].PutValue(decimal.Parse(dt.Rows[i][j].ToString()));
                        }
                        else if (DateTime.TryParse(dt.Rows[i][j].ToString(), out DateTime dtEx) && dt.Rows[i][j].ToString().Length > 7)
                        {
                            Style dateStyle = wsTemp.Cells[i + 1, j].GetStyle();
                            dateStyle.Custom = dateFormatString;
                            wsTemp.Cells[i + 1, j].SetStyle(dateStyle);
                            // Dates are written through the format from the cached settings; this
                            // method does not look up UDF column formats.
                            wsTemp.Cells[i + 1, j].PutValue(dtEx.ToString(dateFormatString), true, false);
                        }
                        else
                            wsTemp.Cells[i + 1, j].PutValue(dt.Rows[i][j].ToString());
                    }
                }
            }
            wsTemp.AutoFitColumns();
            wbTemp.Save(response, saveFormat);
        }

        /// <summary>
        /// 以指定类型导出数据列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">数据列表</param>
        /// <param name="t">数据类型</param>
        /// <param name="stream">输出流</param>
        /// <param name="sheetName">sheet名称</param>
        public static void WriteExportExcelByType<T>(List<T> list, Type t, Stream stream, string sheetName)
        {
            // Forwards to the paging overload with the Excel 97-2003 format and the given sheet
            // name.
            WriteExportExcelByType<T>(list, t, stream, SaveFormat.Excel97To2003, sheetName);
        }

        /// <summary>
        /// 多个数据列表导出到同一个工作簿，每个列表写入各自的sheet
        /// </summary>
        /// <param name="list">数据列表及其类型</param>
        /// <param name="stream">输出流</param>
        /// <param name="saveFormat">导出格式</param>
        public static void WriteExportExcelByType(List<ComboxClass<List<object>, Type>> list, Stream stream, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            string dataFormart = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            //表头样式
            Style headStyle = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            headStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            headStyle.Borders[BorderType.BottomBorder].Color = Color.Black;

            Workbook wbTemp = new Workbook();
            int sheetIndex = 0;
            foreach (ComboxClass<List<object>, Type> item in list)
            {
                writeOneSheet(wbTemp, item.v1, item.v2, stream, dataFormart, headStyle, ref sheetIndex, saveFormat);
            }
            // The workbook is saved once, after every list has been written.
            wbTemp.Save(stream, saveFormat);
        }

        /// <summary>
        /// 将一个数据列表写入工作簿，数据超出单sheet行数时分多个sheet
        /// </summary>
        private static void writeOneSheet(Workbook workbook, List<object> list, Type t, Stream stream, string dataFormart, Style headStyle, ref int sheetIndex, SaveFormat saveFormat = SaveFormat.Excel97To2003)
        {
            QtGrid.JqGridParams jqGridPara = new QtGrid.JqGridParams();
            List<string> lsColNames = new List<string>();
            Dictionary<string, int> columnSort = new Dictionary<string, int>();
            if (list != null)
            {
                // For Hashtable rows the first element maps column key to position, and headers
                // are its keys' resource names in ascending position. {"Name":2,"Code":1} gives
                // columns Code then Name. That element is then removed from the data.
                if (t == typeof(Hashtable))
                {
                    //首行为列名及列顺序
                    object first = list.First();
                    foreach (DictionaryEntry entry in first as Hashtable)
                    {
                        columnSort.Add(entry.Key.ToString(), Convert.ToInt32(entry.Value));
                    }
                    lsColNames = columnSort.OrderBy(m => m.Value).Select(m => CacheResources.GetResourceName(m.Key, true, true)).ToList();
                    list = list.Skip(1).ToList();
                }
                else
                {
                    lsColNames = JsonConvert.DeserializeObject<List<string>>(jqGridPara.GetColNames(t, false, null));
                }
            }

            int rowCount = list.Count;
            // pageCount is the ceiling of rows divided by pageSize: 130000 rows in Excel 97-2003
            // give 2 full pages plus a remainder, so 3 sheets. An empty list gives 0 pages and no
            // sheet for this list.
            int pageSize = saveFormat == SaveFormat.Excel97To2003 ? 60000 : 1000000;
            int pageCount = rowCount / pageSize;
            if (rowCount % pageSize != 0)
                pageCount++;
            string typeSheetName = CacheResources.GetResourceName(t.FullName, true, true);
            int page = 0;
            for (int sheetNum = sheetIndex; sheetNum < sheetIndex + pageCount; sheetNum++)
            {
                List<object> pageList = list.Skip(page * pageSize).Take(pageSize).ToList();
                string sheetName = typeSheetName;
                if (pageCount > 1)
                {
                    // Multi-page names use the workbook-wide sheet number plus one, so a list
                    // starting at sheet index 1 with two pages gets suffixes "-2" and "-3".
                    sheetName = sheetName + "-" + (sheetNum + 1);
                }
                // Sheet 0 is the workbook's default sheet; every later page adds a sheet, which is
                // then fetched by index.
                if (sheetNum > 0)
                    workbook.Worksheets.Add();
                Worksheet wsTemp = workbook.Worksheets[sheetNum];
                string newSheetName = SubSheetName(sheetName);
                // A name already present, for example the same type's name from an earlier list,
                // has "..." replaced by "_" and a random number from 1000 to 99998 appended.
                if (workbook.Worksheets.Select(x => x.Name).Contains(newSheetName))
                {
                    Random random = new Random(DateTime.Now.Millisecond);
                    newSheetName = newSheetName.Replace("...", "_") + random.Next(1000, 99999);
                }
                wsTemp.Name = newSheetName;

                for (int i3 = 0; i3 < lsColNames.Count; i3++)
                {
                    wsTemp.Cells[0, i3].PutValue(lsColNames[i3]);
                    wsTemp.Cells[0, i3].SetStyle(headStyle);
                }

                Style cellFormat = new Style() { Pattern = BackgroundType.Solid };
                cellFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                cellFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                cellFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                cellFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                wsTemp.Cells.SetRowHeight(0, 20);

                if (pageList.Any())
                {
                    for (int i = 0; i < pageList.Count; i++)
                    {
                        List<string> cellValues = new List<string>();
                        if (t == typeof(Hashtable))
                        {
                            cellValues = new List<string>();
                            Hashtable hs = pageList[i] as Hashtable;
                            // Empty or non-Hashtable entries are skipped, but their row index is
                            // still used, which leaves a blank row in their place.
                            if (hs == null || hs.Count == 0)
                                continue;
                            // Values follow the column map's positions, so they line up with the
                            // headers.
                            cellValues = GetHashtableValues(hs, columnSort);
                        }
                        else
                        {
                            cellValues = QtGrid.GetCellValue(t, pageList[i], false, null).ToList();
                        }
                        wsTemp.Cells.SetRowHeight(i + 1, 20);
                        for (int j = 0; j < cellValues.Count; j++)
                        {
                            wsTemp.Cells[i + 1, j].SetStyle(cellFormat);
                            if (cellValues[j].StartsWith("0") && !cellValues[j].StartsWith("0."))
                            {
                                wsTemp.Cells[i + 1, j].PutValue(cellValues[j]);
                            }
                            else if (decimal.TryParse(cellValues[j], out decimal parseResult) && parseResult < 10000000000m && !cellValues[j].Contains(","))
                            {
                                wsTemp.Cells[i + 1, j].PutValue(decimal.Parse(cellValues[j]));
                            }
                            else if (DateTime.TryParse(cellValues[j], out DateTime dtj) && cellValues[j].Length > 7)
                            {
                                Style dateStyle = wsTemp.Cells[i + 1, j].GetStyle();
                                dateStyle.Custom = dataFormart;
                                wsTemp.Cells[i + 1, j].SetStyle(dateStyle);
                                wsTemp.Cells[i + 1, j].PutValue(dtj.ToString(dataFormart), true, false);
                            }
                            else
                            {
                                wsTemp.Cells[i + 1, j].PutValue(cellValues[j]);
                            }
                        }
                    }
                }
                wsTemp.AutoFitColumns();
                page++;
            }
            // The next list's first sheet index is advanced by the number of sheets this list
            // used.
            sheetIndex = sheetIndex + pageCount;
        }

        /// <summary>
        /// 以指定类型导出数据列表，数据超出单sheet行数时分多个sheet
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list">数据列表</param>
        /// <param name="t">数据类型</param>
        /// <param name="stream">输出流</param>
        /// <param name="saveFormat">导出格式</param>
        /// <param name="sheetName">sheet名称</param>
        public static void WriteExportExcelByType<T>(List<T> list, Type t, Stream stream, SaveFormat saveFormat = SaveFormat.Excel97To2003, string sheetName = "")
        {
            string dataFormart = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;

            //表头样式
            Style headStyle = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            headStyle.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
            headStyle.Borders[BorderType.BottomBorder].Color = Color.Black;

            QtGrid.JqGridParams jqGridPara = new QtGrid.JqGridParams();
            List<string> lsColNames = new List<string>();
            Dictionary<string, int> columnSort = new Dictionary<string, int>();
            if (list != null)
            {
                if (t == typeof(Hashtable))
                {
                    //首行为列名及列顺序
                    T first = list.First();
                    // Casting through object is needed because T is unconstrained, so a direct
                    // cast to Hashtable does not compile.
                    foreach (DictionaryEntry entry in (object)first as Hashtable)
                    {
                        columnSort.Add(entry.Key.ToString(), Convert.ToInt32(entry.Value));
                    }
                    lsColNames = columnSort.OrderBy(m => m.Value).Select(m => CacheResources.GetResourceName(m.Key, true, true)).ToList();
                    list = list.Skip(1).ToList();
                }
                else
                {
                    lsColNames = JsonConvert.DeserializeObject<List<string>>(jqGridPara.GetColNames(t, false, null));
                }
            }

            Workbook wbTemp = new Workbook();
            int rowCount = list.Count;
            // 60000 rows per sheet for Excel 97-2003 and 1000000 otherwise; an empty list gives 0
            // pages, so the saved workbook keeps only its default sheet.
            int pageSize = saveFormat == SaveFormat.Excel97To2003 ? 60000 : 1000000;
            int pageCount = rowCount / pageSize;
            if (rowCount % pageSize != 0)
                pageCount++;
            if (string.IsNullOrEmpty(sheetName))
            {
                sheetName = CacheResources.GetResourceName(t.FullName, true, true);
            }
            for (int sheetNum = 0; sheetNum < pageCount; sheetNum++)
            {
                // Page sheetNum covers list items from sheetNum * pageSize up to the next multiple
                // of pageSize.
                List<T> pageList = list.Skip(sheetNum * pageSize).Take(pageSize).ToList();
                string pageSheetName = sheetName;
                if (pageCount > 1)
                {
                    pageSheetName = pageSheetName + "-" + (sheetNum + 1);
                }
                if (sheetNum > 0)
                    wbTemp.Worksheets.Add();
                Worksheet wsTemp = wbTemp.Worksheets[sheetNum];
                wsTemp.Name = SubSheetName(pageSheetName);

                for (int i3 = 0; i3 < lsColNames.Count; i3++)
                {
                    wsTemp.Cells[0, i3].PutValue(lsColNames[i3]);
                    wsTemp.Cells[0, i3].SetStyle(headStyle);
                }

                Style cellFormat = new Style() { Pattern = BackgroundType.Solid };
                cellFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                cellFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                cellFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                cellFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;
                wsTemp.Cells.SetRowHeight(0, 20);

                if (pageList.Any())
                {
                    for (int i = 0; i < pageList.Count; i++)
                    {
                        List<string> cellValues = new List<string>();
                        if (t == typeof(Hashtable))
                        {
                            cellValues = new List<string>();
                            Hashtable hs = (object)pageList[i] as Hashtable;
                            if (hs == null || hs.Count == 0)
                                continue;
                            cellValues = GetHashtableValues(hs, columnSort);
                        }
                        else
                        {
                            cellValues = QtGrid.GetCellValue(t, pageList[i], false, null).ToList();
                        }
                        wsTemp.Cells.SetRowHeight(i + 1, 20);
                        for (int j = 0; j < cellValues.Count; j++)
                        {
                            wsTemp.Cells[i + 1, j].SetStyle(cellFormat);
                            if (cellValues[j].StartsWith("0") && !cellValues[j].StartsWith("0."))
                            {
                                wsTemp.Cells[i + 1, j].PutValue(cellValues[j]);
                            }
                            else if (decimal.TryParse(cellValues[j], out decimal parseResult) && parseResult < 10000000000m && !cellValues[j].Contains(","))
                            {
                                wsTemp.Cells[i + 1, j].PutValue(decimal.Parse(cellValues[j]));
                            }
                            else if (DateTime.TryParse(cellValues[j], out DateTime dtj) && cellValues[j].Length > 7)
                            {
                                Style dateStyle = wsTemp.Cells[i + 1, j].GetStyle();
                                dateStyle.Custom = dataFormart;
                                wsTemp.Cells[i + 1, j].SetStyle(dateStyle);
                                wsTemp.Cells[i + 1, j].PutValue(dtj.ToString(dataFormart), true, false);
                            }
                            else
                            {
                                wsTemp.Cells[i + 1, j].PutValue(cellValues[j]);
                            }
                        }
                    }
                }
                wsTemp.AutoFitColumns();
            }
            wbTemp.Save(stream, saveFormat);
        }

        /// <summary>
        /// sheet名称不少于30个字符时截取前20个字符
        /// </summary>
        /// <param name="sheetNameEx"></param>
        /// <returns></returns>
        private static string SubSheetName(string sheetNameEx)
        {
            if (string.IsNullOrEmpty(sheetNameEx) || sheetNameEx.Length < 30)
            {
                return sheetNameEx;
            }
            else
                return sheetNameEx.Substring(0, 20) + "...";
        }

        /// <summary>
        /// 按列顺序取出Hashtable中的值
        /// </summary>
        /// <param name="hs">数据行</param>
        /// <param name="dict">列名及列顺序</param>
        /// <returns></returns>
        public static List<string> GetHashtableValues(Hashtable hs, Dictionary<string, int> dict)
        {
            List<string> keys = dict.OrderBy(m => m.Value).Select(m => m.Key).ToList();
            List<string> values = new List<string>();
            foreach (string key in keys)
            {
                values.Add(hs[key].ToString());
            }
            return values;
        }

        #region [excel 异常汇总导出]
        /// <summary>
        /// [Excel 异常汇总导出]
        /// </summary>
        /// <param name="list"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string WriteErrorExcel(List<object> list, Type type)
        {
            if (type.FullName.Contains("SCM.WMS7.DTO"))
            {
                return WriteErrorExcelBySetting(list, type);
            }
            else
            {
                return WriteErrorExcelByType(list, type);
            }
        }
        /// <summary>
        /// 以数据导入异常类型为Excel文件格式规范导出数据文件，如有属性类型是List类型，创建数据sheet
        /// </summary>
        /// <param name="list"></param>
        /// <param name="type">类型</param>
        public static string WriteErrorExcelByType(List<object> list, Type type)
        {
            string fileName;
            string filePath;
            try
            {
                Workbook wbTemp = new Workbook();
                wbTemp.Worksheets.Clear();
                BuildWorkBookByType(type, wbTemp, list);
                // The GUID in "N" format is 32 hex digits without hyphens, which makes concurrent
                // exports of the same type produce distinct file names.
                fileName = System.Guid.NewGuid().ToString("N") +
                    CacheResources.GetResourceName(type.FullName, true, true) + "_Error.xls";
                filePath = AppDomain.CurrentDomain.BaseDirectory + fileName;
                wbTemp.Save(filePath, SaveFormat.Excel97To2003);

            }
            catch (Exception ex)
            {
                fileName = System.Guid.NewGuid().ToString("N") + "Error.txt";
                filePath = AppDomain.CurrentDomain.BaseDirectory + fileName;
                try
                {
                    // FileMode.CreateNew throws if the file exists; the GUID name makes that
                    // unlikely, and any failure here is swallowed so the upload still runs.
                    using (FileStream fs = new FileStream(filePath, FileMode.CreateNew, FileAccess.Write))
                    {
                        byte[] byteT = System.Text.Encoding.UTF8.GetBytes(ex.Message + ex.StackTrace);
                        fs.Write(byteT, 0, byteT.Length);
                    }
                }
                catch
                {
                }
            }
            FtpInfo ftpInfo = FtpInfo.GetDefault();
            string fileFTPFullPath = AllevikFtp.TempFilePath + "/" + fileName;
            // Uploads whichever file exists at filePath, workbook or error text, to the FTP temp
            // folder under the same name.
            AllevikFtp.StaticUpload(ftpInfo, filePath, fileFTPFullPath, "", true);
            // Deletion is delayed by 60 seconds rather than done immediately.
            DeleteFileAsyn(60, filePath);
            //本地异步删除导出文件
            DeleteFileAsyn(60, fileFTPFullPath);
            return fileFTPFullPath;
        }

        /// <summary>
        /// 以导出错误类型配置信息数据和业务渲染类型为Excel文件格式规范需导出数据文件，未配置时按类型导出
        /// </summary>
        /// <param name="list"></param>
        /// <param name="type"></param>
        public static string WriteErrorExcelBySetting(List<object> list, Type type)
        {
            BaseController baseController = new BaseController();
            // typeName becomes "FullName,ModuleName" without ".dll", for example
            // "App.Dto.OrderDTO,App.Dto", which the builder later edits to resolve sibling types
            // with Type.GetType.
            string typeName = type.FullName + "," + type.Module.Name.Replace(".dll", "");
            List<QtImportSetting> qtImportSettingList = baseController.GetImportSetting(type.Name);
            if (!string.IsNullOrEmpty(baseController.GetImportTemplateID()))
                qtImportSettingList = qtImportSettingList.Where(q => q.ImportTemplateID == baseController.GetImportTemplateID()).ToList();

            if (qtImportSettingList == null || qtImportSettingList.Count == 0)
            {
                return WriteErrorExcelByType(list, type);
            }
            else
            {
                Workbook wbTemp = new Workbook();
                wbTemp.Worksheets.Clear();
                BuildWorkBookBySetting(type, wbTemp, list, typeName, qtImportSettingList);
                string fileName = System.Guid.NewGuid().ToString("N") +
                          CacheResources.GetResourceName(type.FullName, true, true) + "_Error.xls";
                string filePath = ServiceLocator.WebRootPath + "/" + fileName;
                wbTemp.Save(filePath, SaveFormat.Excel97To2003);

                FtpInfo ftpInfo = FtpInfo.GetDefault();
                string fileFTPFullPath = AllevikFtp.TempFilePath + "/" + fileName;
                AllevikFtp.StaticUpload(ftpInfo, filePath, fileFTPFullPath, "", true);
                DeleteFileAsyn(60, filePath);
                //本地异步删除导出文件
                DeleteFileAsyn(60, fileFTPFullPath);
                return fileFTPFullPath;
            }
        }
        /// <summary>
        /// 构造错误信息专用工作表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="workbook"></param>
        private static void BuildWorkBookByType(Type type, Workbook workbook, IList list)
        {
            string dateFormatString = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
            PropertyInfo[] infos = ReflectionTool.GetPropertyInfosFromCache(type);
            string sheetName = CacheResources.GetResourceName(type.FullName, true, true);
            // Only logs long names; the sheet is still added under the full resource name.
            if (sheetName.Length > 30)
            {
                LogEx.LogInfo("type.FullName:" + type.FullName + ",sheetName:" + sheetName);
            }
            workbook.Worksheets.Add(sheetName);
            workbook.Worksheets[sheetName].Cells.ApplyStyle(new Style() { Custom = "@" }, new StyleFlag() { All = true, NumberFormat = false }); //默认单元格格式，文本格式


            //格式设置 可填写字段 
            Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

            //格式设置 必填字段 
            Style redFontFormat = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
            redFontFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
            redFontFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
            redFontFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
            redFontFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

            redFontFormat.Font.Color = Color.Red;

            List<int> delIndex = new List<int>();
            workbook.Worksheets[sheetName].Cells.SetRowHeight(0, 20);
            for (int i = 0; i < infos.Length; i++)
            {
                PropertyInfo propertyInfo = infos[i];
                var propertyType = propertyInfo.PropertyType;

                if (propertyType.IsGenericType && propertyType.GetGenericTypeDefinition() != typeof(Nullable<>))
                {
                    //特殊处理List类型
                    if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(propertyInfo, "NotImportAttribute") == null)
                    {
                        Type genericType = propertyType.GenericTypeArguments[0];
                        //构造新的泛型
                        Type listGenericType = typeof(List<>);
                        Type[] listType = new Type[] { genericType };
                        Type newListType = listGenericType.MakeGenericType(listType);
                        // A List of the element type is created by reflection, so the recursive
                        // call receives correctly typed children.
                        IList newlist = Activator.CreateInstance(newListType) as IList;
                        foreach (object parasobj in list)
                        {
                            List<object> paraList = parasobj as List<object>;
                            // GetObjectPropertyValue returns "" for a null collection, and "" as
                            // IList is null, so rows without children add nothing.
                            IList listObj = GetObjectPropertyValue(type, propertyInfo.Name, paraList[0]) as IList;
                            if (listObj != null && listObj.ToString() != "")
                            {
                                foreach (var obj in listObj)
                                {
                                    if (newlist != null)
                                        newlist.Add(obj);
                                }
                            }
                        }
                        // In the recursive call the items are the children themselves, not
                        // List<object> pairs, so values are read directly and the message column
                        // stays blank.
                        BuildWorkBookByType(genericType, workbook, newlist);
                    }
                }
                else
                {
                    if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(propertyInfo, "NotImportAttribute") != null)
                    {
                        delIndex.Add(i); continue;
                    }

                    //根据导入模板类型和表名得到字段名
                    string fieldName = CacheResources.GetResourceName(propertyInfo.Name, true, true);

                    //设置列宽
                    workbook.Worksheets[sheetName].Cells.SetColumnWidth(i, fieldName.Length * 2);
                    workbook.Worksheets[sheetName].Cells[0, i].PutValue(fieldName);
                    workbook.Worksheets[sheetName].Cells[0, i].SetStyle(ReflectionTool.GetCustomAttributeEx<RequiredAttribute>(propertyInfo, "RequiredAttribute") != null ? redFontFormat : style);

                    int j = 1;
                    foreach (object item in list)
                    {
                        List<object> item1 = item as List<object>;
                        // Non-pair items (child rows in the recursive call) are read directly;
                        // pairs use item 0.
                        object obj = GetObjectPropertyValue(type, propertyInfo.Name, item1 == null ? item : item1[0]);

                        // ConvertValue columns show display names instead of stored codes: "1,2"
                        // with codes 1 and 2 mapped to "A" and "B" gives "A,B". Both ASCII and
                        // full-width commas separate codes. One unknown code clears the result,
                        // and the raw value is written instead.
                        ConvertValueAttribute convertValueArribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(propertyInfo, "ConvertValueAttribute");
                        if (convertValueArribute != null)
                        {
                            Dictionary<string, string> dict = convertValueArribute.GetKeyNameDictionary();
                            string aa = obj.ToString();
                            string[] bbs = string.IsNullOrEmpty(aa) ? new string[0] : aa.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                            string bb = string.Empty;
                            foreach (string b in bbs)
                            {
                                if (dict.ContainsKey(b))
                                    bb = bb + dict[b] + ",";
                                else
                                {
                                    bb = string.Empty;
                                    break;
                                }
                            }
                            bb = bb.TrimEnd(',');
                            if (!string.IsNullOrEmpty(bb))
                            {
                                workbook.Worksheets[sheetName].Cells[j, i].PutValue(bb);
                            }
                            else
                            {
                                workbook.Worksheets[sheetName].Cells[j, i].PutValue(obj);
                            }
                        }
                        else
                        {
                            if (propertyType == typeof(DateTime?) || propertyType == typeof(DateTime))
                            {
                                // Null, empty or a value printing as "0001/1/1 0:00:00" becomes an
                                // empty cell; other dates are reparsed and written with the
                                // configured format.
                                if (obj == null || obj.ToString() == "0001/1/1 0:00:00" || string.IsNullOrEmpty(obj.ToString()))
                                {
                                    obj = "";
                                }
                                else
                                {
                                    // The formatted date is written and the loop moves to the next
                                    // row here, skipping the generic write below.
                                    workbook.Worksheets[sheetName].Cells[j, i].PutValue(DateTime.Parse(obj.ToString()).ToString(dateFormatString));
                                    j++;
                                    continue;
                                }
                            }
                            workbook.Worksheets[sheetName].Cells[j, i].PutValue(obj);
                        }
                        j++;
                    }
                }
            }

            // The message column index is infos.Length, one past the last property position.
            // Non-pair items get an empty cell.
            int o = 1;
            foreach (object item in list)
            {
                List<object> item1 = item as List<object>;
                workbook.Worksheets[sheetName].Cells[o, infos.Length].PutValue(item1 == null ? "" : item1[1].ToString().Length > 500 ? item1[1].ToString().PadLeft(500) : item1[1]);
                o++;
            }
            // Deleting NotImport columns from the highest index down also shifts the message
            // column left by one for each deleted column.
            foreach (var index in delIndex.OrderByDescending(i => i))
            {
                workbook.Worksheets[sheetName].Cells.DeleteColumn(index);
            }
            SetColumnWithAuto(workbook.Worksheets[sheetName]);
        }
        /// <summary>
        /// 根据导入列设置构造错误信息工作表
        /// </summary>
        /// <param name="parastype"></param>
        /// <param name="workbook"></param>
        /// <param name="paraslist"></param>
        /// <param name="typeName"></param>
        /// <param name="qtImportSettingList"></param>
        private static void BuildWorkBookBySetting(Type parastype, Workbook workbook, IList paraslist, string typeName, List<QtImportSetting> qtImportSettingList)
        {
            string dateFormatString = CommonModels.QtFormatSetting.GetQtFormatSettingByCache().DateFormatString;
            Dictionary<string, string> noRepetDictionary = new Dictionary<string, string>();
            Dictionary<string, string> primaryDictionary = new Dictionary<string, string>();
            string isImportPrimaryField = string.Empty;
            // Taken from the settings before sorting, so this is the first setting as passed, not
            // the lowest sequence number.
            string isMultSheet = qtImportSettingList[0].IsMultSheet;

            List<QtImportSetting> qtImportSettingMultList = new List<QtImportSetting>();
            List<string> guidesContain = new List<string>();
            //根据排序号排序
            qtImportSettingList = qtImportSettingList.OrderBy(s => s.ImportSeqNo).ToList();
            int qtimportSetCont;
            for (int i = 0; i < qtImportSettingList.Count; i++)
            {
                // Primary fields count only for the main type (ImportType equal to ImportSubType);
                // the last such field in sequence order decides isImportPrimaryField through its
                // IsImport value.
                if (qtImportSettingList[i].IsImportPrimaryField == "Y" && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                {
                    isImportPrimaryField = qtImportSettingList[i].IsImport;
                }
                if (qtImportSettingList[i].IsImportPrimaryField == "Y" && !primaryDictionary.ContainsKey(qtImportSettingList[i].ImportFieldID) && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                {
                    primaryDictionary.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                }

                // Imported key fields are collected by field ID, keeping the first name seen.
                if (qtImportSettingList[i].IsImportKeyField == "Y" && qtImportSettingList[i].IsImport == "Y" && !noRepetDictionary.ContainsKey(qtImportSettingList[i].ImportFieldID))
                {
                    noRepetDictionary.Add(qtImportSettingList[i].ImportFieldID, qtImportSettingList[i].ImportFieldName);
                }
                //主表和明细表分开Sheet没有关联其他表字段的情况进行Clone
                if (isMultSheet == "Y")
                {
                    if (!guidesContain.Contains(qtImportSettingList[i].ImportSubType) && qtImportSettingList[i].IsImport == "Y")
                    {
                        QtImportSetting qtImportSetting = new QtImportSetting();
                        qtImportSetting.ImportSubType = qtImportSettingList[i].ImportSubType;
                        qtImportSetting.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        qtImportSettingMultList.Add(qtImportSetting);

                    }
                }
                else
                {
                    // In single-sheet mode the one descriptor is the first main-type setting in
                    // sequence order.
                    if (qtImportSettingMultList.Count == 0 && qtImportSettingList[i].ImportType == qtImportSettingList[i].ImportSubType)
                    {
                        QtImportSetting qtImportSetting = new QtImportSetting();
                        qtImportSetting.ImportSubType = qtImportSettingList[i].ImportSubType;
                        qtImportSetting.ImportSheetName = qtImportSettingList[i].ImportSheetName;
                        qtImportSettingMultList.Add(qtImportSetting);
                    }
                }
                if (!guidesContain.Contains(qtImportSettingList[i].ImportSubType))
                {
                    guidesContain.Add(qtImportSettingList[i].ImportSubType);
                }
            }
            //主键、关键字表不管有没有列都清空
            if (isImportPrimaryField == "Y")
            {
                noRepetDictionary.Clear();
            }
            // Recomputed from the descriptors: only more than one sheet counts as multi-sheet in
            // the row grouping below.
            isMultSheet = qtImportSettingMultList.Count > 1 ? "Y" : "N";
            var baseController = new BaseController();
            IList list = new List<IList>();
            IList lists = new List<IList>();

            Dictionary<string, object> dictionaryGuid = new Dictionary<string, object>();
            Dictionary<string, List<object>> dictionaryPrimary = new Dictionary<string, List<object>>();
            Dictionary<string, List<object>> dictionaryOther = new Dictionary<string, List<object>>();
            Dictionary<string, IList> dictionaryTypeIlist = new Dictionary<string, IList>();

            foreach (object parasobj in paraslist)
            {
                List<object> paraList = parasobj as List<object>;
                // Each error row's key is the first string from the key list; two rows with the
                // same key make dictionaryGuid.Add throw ArgumentException.
                string guid = primaryDictionary.Count > 0 ? baseController.GetPrimaryKeyListBySetting(paraList[0], parastype, "STRING", primaryDictionary)[0] : baseController.GetKeyListBySetting(paraList[0], parastype, "STRING", noRepetDictionary)[0];
                dictionaryGuid.Add(guid, parasobj);

                list.Add(parasobj);
                if (isMultSheet == "Y")
                {
                    // In multi-sheet mode every main row starts its own group holding itself.
                    dictionaryPrimary.Add(guid, new List<object>() { parasobj });
                }
            }

            #region 关联有主表关键字表拆分sheet
            PropertyInfo[] infos = ReflectionTool.GetPropertyInfosFromCache(parastype);
            for (int i = 0; i < infos.Length; i++)
            {
                PropertyInfo propertyInfo = infos[i];
                foreach (string itemTypeString in guidesContain)
                {
                    // A property relates to a subtype when its type's full name contains the
                    // subtype name, for example List<OrderLineDTO> for "OrderLineDTO".
                    if (!propertyInfo.PropertyType.FullName.Contains(itemTypeString)) { continue; }
                    Type itemType = Type.GetType(typeName.Replace(parastype.Name, itemTypeString));

                    PropertyInfo[] infosRelation = ReflectionTool.GetPropertyInfosFromCache(itemType);

                    // Generic (collection) properties are handled here; single related objects are
                    // handled in the next pass.
                    if (propertyInfo.PropertyType.IsGenericType)
                    {
                        Dictionary<string, IList> dictionaryRelation = new Dictionary<string, IList>();

                        Type genericType = typeof(List<>);
                        Type[] genericParamsItemType = new Type[] { itemType };
                        Type listItemType = genericType.MakeGenericType(genericParamsItemType);
                        IList listf = Activator.CreateInstance(listItemType) as IList;
                        foreach (object parasobj in paraslist)
                        {
                            List<object> paraList = parasobj as List<object>;
                            IList listObj = GetObjectPropertyValue(parastype, propertyInfo.Name, paraList[0]) as IList;
                            if (listObj != null && listObj.ToString() != "")
                            {
                                foreach (var obj in listObj)
                                {
                                    if (listf != null)
                                    {
                                        listf.Add(obj);
                                        // Each child is keyed with the same primary or key fields
                                        // as the main rows, which is how it is matched back to its
                                        // parent row below.
                                        string itemguid = primaryDictionary.Count > 0 ? baseController.GetPrimaryKeyListBySetting(obj, itemType, "STRING", primaryDictionary)[0] : baseController.GetKeyListBySetting(obj, itemType, "STRING", noRepetDictionary)[0];
                                        if (!dictionaryRelation.ContainsKey(itemguid))
                                        {
                                            IList itemList = Activator.CreateInstance(listItemType) as IList;
                                            itemList.Add(obj);
                                            dictionaryRelation.Add(itemguid, itemList);
                                        }
                                        else
                                        {
                                            dictionaryRelation[itemguid].Add(obj);
                                        }
                                    }
                                }
                            }
                        }
                        // All children of this subtype, flattened across rows, are stored under
                        // the child type's name for the sheet writer.
                        dictionaryTypeIlist.Add(itemType.Name, listf);

                        if (isMultSheet != "Y")
                        {
                            // In single-sheet mode the main list is rebuilt so each parent row is
                            // repeated once per child. A parent with key K and three children
                            // keyed K appears three times, lining up with its three child rows.
                            list.Clear();
                        }
                        foreach (KeyValuePair<string, IList> item in dictionaryRelation)
                        {
                            int count = item.Value.Count;
                            var guid = item.Key;
                            for (int i1 = 0; i1 < count; i1++)
                            {
                                if (isMultSheet != "Y")
                                {
                                    list.Add(dictionaryGuid[guid]);
                                }
                                else if (isImportPrimaryField != "Y")
                                {
                                    // In multi-sheet mode without an imported primary field, the
                                    // repeated parent rows go to lists instead, which is used when
                                    // the sheet's row count differs from list.
                                    lists.Add(dictionaryGuid[guid]);
                                }

                                // dictionaryPrimary counts parent occurrences per key; the
                                // single-object pass uses these counts to repeat related objects.
                                if (dictionaryPrimary.ContainsKey(guid))
                                {
                                    dictionaryPrimary[guid].Add(dictionaryGuid[guid]);
                                }
                                else
                                {
                                    dictionaryPrimary.Add(guid, new List<object>() { dictionaryGuid[guid] });
                                }
                            }
                        }
                    }
                }
            }
            #endregion
            #region 关联无主表关键字表拆分sheet
            for (int i = 0; i < infos.Length; i++)
            {
                PropertyInfo propertyInfo = infos[i];
                foreach (string itemTypeString in guidesContain)
                {
                    if (!propertyInfo.PropertyType.FullName.Contains(itemTypeString)) { continue; }
                    Type itemType = Type.GetType(typeName.Replace(parastype.Name, itemTypeString));

                    PropertyInfo[] infosRelation = ReflectionTool.GetPropertyInfosFromCache(itemType);

                    // Non-generic properties whose type name contains a subtype name are single
                    // related objects.
                    if (!propertyInfo.PropertyType.IsGenericType)
                    {
                        Dictionary<string, object> dictionaryRelation = new Dictionary<string, object>();
                        List<object> listf = new List<object>();
                        foreach (object parasobj in paraslist)
                        {
                            List<object> paraList = parasobj as List<object>;
                            object objObj = GetObjectPropertyValue(parastype, propertyInfo.Name, paraList[0]);
                            if (objObj != null && objObj.ToString() != "")
                            {

                                // Related objects are keyed with the primary fields only; two rows
                                // yielding the same key make the Add below throw.
                                string itemguid = baseController.GetPrimaryKeyListBySetting(objObj, itemType, "STRING", primaryDictionary)[0];
                                listf.Add(objObj);
                                dictionaryRelation.Add(itemguid, objObj);
                            }
                        }
                        // In single-sheet mode each related object is repeated as many times as
                        // its parent key appears in dictionaryPrimary, so it lines up with the
                        // repeated parent rows.
                        if (isMultSheet != "Y")
                        {
                            foreach (KeyValuePair<string, List<object>> item in dictionaryPrimary)
                            {
                                int count = item.Value.Count;
                                var guid = item.Key;
                                for (int i1 = 0; i1 < count; i1++)
                                {
                                    if (dictionaryOther.ContainsKey(itemTypeString))
                                    {
                                        dictionaryOther[itemTypeString].Add(dictionaryRelation[guid]);
                                    }
                                    else
                                    {
                                        dictionaryOther.Add(itemTypeString, new List<object>() { dictionaryRelation[guid] });
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In multi-sheet mode the related objects are listed once each, in row
                            // order.
                            dictionaryOther.Add(itemTypeString, listf);
                        }

                    }

                }
            }
            #endregion
            qtimportSetCont = 0;
            foreach (QtImportSetting qtImportSettingMultItem in qtImportSettingMultList)
            {
                string sheetName = string.IsNullOrEmpty(qtImportSettingMultItem.ImportSheetName) ? CacheResources.GetResourceName(parastype.FullName, true, true) : qtImportSettingMultItem.ImportSheetName;

                workbook.Worksheets.Add(sheetName);
                workbook.Worksheets[sheetName].Cells.ApplyStyle(new Style() { Custom = "@" }, new StyleFlag() { All = true, NumberFormat = false }); //默认单元格格式，文本格式


                //格式设置 可填写字段 
                Style style = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
                style.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                style.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                //格式设置 必填字段 
                Style redFontFormat = new Style() { ForegroundColor = Color.LightGreen, Pattern = BackgroundType.Solid };
                redFontFormat.Borders[BorderType.TopBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.LeftBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.RightBorder].LineStyle = CellBorderType.Thin;
                redFontFormat.Borders[BorderType.BottomBorder].LineStyle = CellBorderType.Thin;

                redFontFormat.Font.Color = Color.Red;

                List<int> delIndex = new List<int>();
                workbook.Worksheets[sheetName].Cells.SetRowHeight(0, 20);
                // The default row count is the main list; in multi-sheet mode a subtype found
                // among the related objects or the flattened children uses that count instead.
                int rows = list.Count;

                //如果主表和明细表分开导入
                if (isMultSheet == "Y")
                {
                    if (dictionaryOther.ContainsKey(qtImportSettingMultItem.ImportSubType))
                    {
                        rows = dictionaryOther[qtImportSettingMultItem.ImportSubType].Count;
                    }
                    else if (dictionaryTypeIlist.ContainsKey(qtImportSettingMultItem.ImportSubType))
                    {
                        rows = dictionaryTypeIlist[qtImportSettingMultItem.ImportSubType].Count;
                    }
                }

                List<string> importFieldIDContain = new List<string>();
                int ij = 0;
                for (qtimportSetCont = 0; qtimportSetCont < qtImportSettingList.Count; qtimportSetCont++)
                {
                    QtImportSetting itemqtImportSetting = qtImportSettingList[qtimportSetCont];

                    // Uses the sorted first setting's IsMultSheet: in multi-sheet mode a setting
                    // from another subtype is kept only when its field is a key field.
                    if ((qtImportSettingList[0].IsMultSheet == "Y") && (itemqtImportSetting.ImportSubType != qtImportSettingMultItem.ImportSubType))
                    {
                        if (noRepetDictionary.Count > 0 && noRepetDictionary.ContainsKey(itemqtImportSetting.ImportFieldID))
                        {

                        }
                        else
                        {
                            continue;
                        }
                    }

                    if (itemqtImportSetting.IsImport != "Y" || importFieldIDContain.Contains(itemqtImportSetting.ImportFieldID))
                    {
                        continue;
                    }
                    importFieldIDContain.Add(itemqtImportSetting.ImportFieldID);
                    // Resolves the setting's subtype by replacing the parameter type's name in
                    // typeName, as in the template builder.
                    Type asmType = Type.GetType(typeName.Replace(parastype.Name, itemqtImportSetting.ImportSubType));
                    PropertyInfo[] infosExce = ReflectionTool.GetPropertyInfosFromCache(asmType);

                    for (int i3 = 0; i3 < infosExce.Length; i3++)
                    {
                        if (infosExce[i3].Name != itemqtImportSetting.ImportFieldID)
                        {
                            continue;
                        }

                        if (ReflectionTool.GetCustomAttributeEx<NotImportAttribute>(infosExce[i3], "NotImportAttribute") != null)
                        {
                            delIndex.Add(i3);
                            continue;
                        }
                        //根据导入模板类型和表名得到字段名
                        string fieldName = itemqtImportSetting.ImportFieldName;

                        var propertyType = infosExce[i3].PropertyType.ToString(); //类型
                        string coltype = GetColumnTypeName(infosExce[i3], asmType); //填写规范
                        var noteCom = workbook.Worksheets[sheetName].Comments;
                        int indexNote = noteCom.Add(0, ij);
                        Comment commentCom = noteCom[indexNote];
                        commentCom.Note = coltype;
                        //设置列宽
                        workbook.Worksheets[sheetName].Cells.SetColumnWidth(ij, fieldName.Length * 2);
                        workbook.Worksheets[sheetName].Cells[0, ij].PutValue(fieldName); // 写入物流要求的字段名
                        workbook.Worksheets[sheetName].Cells[0, ij].SetStyle(itemqtImportSetting.IsImportMust == "Y" ? redFontFormat : style);
                        // Row source for this column: the main type reads list when its count
                        // matches rows, and lists otherwise. A related type reads its
                        // single-object list first and its flattened children second. A type found
                        // in neither gets only the header.
                        IList lcs = new List<IList>();
                        if (asmType.Name == parastype.Name)
                        {
                            if (rows == list.Count)
                            {
                                lcs = list;
                            }
                            else
                            {
                                lcs = lists;
                            }
                        }
                        else
                        {
                            if (dictionaryOther.ContainsKey(asmType.Name))
                            {
                                lcs = dictionaryOther[asmType.Name];
                            }
                            else if (dictionaryTypeIlist.ContainsKey(asmType.Name))
                            {
                                lcs = dictionaryTypeIlist[asmType.Name];
                            }
                        }

                        int j = 1;
                        foreach (object objObj in lcs)
                        {
                            List<object> objObjList = objObj as List<object>;
                            string objObjValue = string.Empty;
                            Type propertyType1;

                            if (asmType.Name == parastype.Name || dictionaryOther.ContainsKey(asmType.Name))
                            {
                                // Main rows arrive as pairs whose item 0 is the object; related
                                // objects arrive bare and are read directly.
                                objObjValue = GetObjectPropertyValue(asmType, infosExce[i3].Name, objObjList == null ? objObj : objObjList[0]).ToString();
                            }

                            else if (dictionaryTypeIlist.ContainsKey(asmType.Name))
                            {
                                //主表的关键字字段可以存储多值，当绑定明细表时
                                if (workbook.Worksheets.Count > 1 && noRepetDictionary.Count > 0 && noRepetDictionary.ContainsKey(itemqtImportSetting.ImportFieldID))
                                {
                                    Type itmType = Type.GetType(typeName.Replace(parastype.Name, asmType.Name));
                                    //主表关联明细表的Guid
                                    string guidAs = baseController.GetPrimaryKeyListBySetting(objObjList == null ? objObj : objObjList[0], itmType, "STRING", primaryDictionary)[0];
                                    objObjValue = GetObjectPropertyValue(parastype, infosExce[i3].Name, (dictionaryGuid[guidAs] as List<object>)[0]).ToString();
                                }
                                else
                                {
                                    objObjValue = GetObjectPropertyValue(asmType, infosExce[i3].Name, objObjList == null ? objObj : objObjList[0]).ToString();
                                }
                            }

                            propertyType1 = infosExce[i3].PropertyType;
                            ConvertValueAttribute convertValueArribute = ReflectionTool.GetCustomAttributeEx<ConvertValueAttribute>(infosExce[i3], "ConvertValueAttribute");
                            // Same code-to-name conversion as in BuildWorkBookByType: every code
                            // must map, or the raw value is written.
                            if (convertValueArribute != null)
                            {
                                Dictionary<string, string> dict = convertValueArribute.GetKeyNameDictionary();
                                string aa = objObjValue.ToString();
                                string[] bbs = string.IsNullOrEmpty(aa) ? new string[0] : aa.Split(new char[] { ',', '，' }, StringSplitOptions.RemoveEmptyEntries);
                                string bb = string.Empty;
                                foreach (string b in bbs)
                                {
                                    if (dict.ContainsKey(b))
                                        bb = bb + dict[b] + ",";
                                    else
                                    {
                                        bb = string.Empty;
                                        break;
                                    }
                                }
                                bb = bb.TrimEnd(',');
                                if (!string.IsNullOrEmpty(bb))
                                {
                                    workbook.Worksheets[sheetName].Cells[j, ij].PutValue(bb);
                                }
                                else
                                {
                                    workbook.Worksheets[sheetName].Cells[j, ij].PutValue(objObjValue);
                                }
                            }
                            else
                            {
                                if (propertyType1 == typeof(DateTime?) || propertyType1 == typeof(DateTime))
                                {
                                    // Empty values and the minimum date text give a blank cell;
                                    // other dates are reparsed and written with the configured
                                    // format.
                                    if (objObjValue == null || objObjValue.ToString() == "0001/1/1 0:00:00" || string.IsNullOrEmpty(objObjValue.ToString()))
                                    {
                                        objObjValue = "";
                                    }
                                    else
                                    {
                                        workbook.Worksheets[sheetName].Cells[j, ij].PutValue(DateTime.Parse(objObjValue.ToString()).ToString(dateFormatString));
                                        j++;
                                        continue;

                                    }
                                }
                                workbook.Worksheets[sheetName].Cells[j, ij].PutValue(objObjValue);
                            }
                            j++;
                        }

                        // Only a written column advances ij and ends the search for the property.
                        ij++;
                        break;
                    }

                }
                //单sheet时在最后写入错误信息
                if (workbook.Worksheets.Count == 1)
                {
                    int o = 1;
                    foreach (object item in list)
                    {
                        List<object> item1 = item as List<object>;
                        // Messages go one column past the last written column, leaving column ij
                        // empty: with 5 columns written (0 to 4), messages land in column 6.
                        workbook.Worksheets[sheetName].Cells[o, ij + 1].PutValue(item1 == null ? "" : item1[1]);
                        o++;
                    }
                }

                SetColumnWithAuto(workbook.Worksheets[sheetName]);
            }
        }
        /// <summary>
        /// 获取对象属性值，属性不存在或值为空时返回空字符串
        /// </summary>
        /// <param name="type"></param>
        /// <param name="propertyname"></param>
        /// <param name="obj"></param>
        private static object GetObjectPropertyValue(Type type, string propertyname, object obj)
        {
            PropertyInfo propertyInfo = type.GetProperty(propertyname);
            if (propertyInfo == null) return string.Empty;
            object val = propertyInfo.GetValue(obj, null);
            if (val != null)
                return val;
            else
                return string.Empty;
        }

        #region 异步删除本地文件
        /// <summary>
        /// 异步文件方法删除本地文件方法
        /// </summary>
        /// <param name="delaySencods">启动线程睡眠时间单位秒</param>
        /// <param name="fileFullPath"></param>
        private static void DeleteFileAsyn(double delaySencods, string fileFullPath)
        {
            CommonUdfButtonJob job = new CommonUdfButtonJob();
            job.DeleteFileAsyn(delaySencods, fileFullPath);

        }

        #endregion
        #endregion
        #endregion
    }

}
