// Stand-in for the paid Aspose.Cells library (not available here): this part hands the in-memory
// workbook on to NPOI 2.7.2 - HSSF writes .xls, XSSF writes .xlsx, WorkbookFactory reads both.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;

namespace Aspose.Cells
{
    internal static class NpoiBridge
    {
        /// <summary>
        /// Format of a date cell that has no number format of its own.
        /// </summary>
        internal const string DefaultDateFormat = "yyyy-MM-dd HH:mm:ss";

        // The .xls format has 256 columns; the whole-sheet style is given to as many columns in
        // both formats.
        private const int StyledColumns = 256;

        /// <summary>
        /// Writes the workbook into the stream. The file is built in memory first and then copied
        /// out asynchronously, so a response body that refuses synchronous writes takes it too.
        /// </summary>
        internal static void Write(Workbook workbook, Stream stream, SaveFormat saveFormat)
        {
            IWorkbook book = saveFormat == SaveFormat.Xlsx ? (IWorkbook)new XSSFWorkbook() : new HSSFWorkbook();
            StyleMaker styles = new StyleMaker(book);
            ICreationHelper helper = book.GetCreationHelper();
            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                ISheet sheet = book.CreateSheet(worksheet.Name);
                Cells cells = worksheet.Cells;
                if (cells.SheetStyle != null)
                {
                    ICellStyle sheetStyle = styles.Get(cells.SheetStyle);
                    // The whole-sheet style from ApplyStyle reaches only the first 256 columns in
                    // this stub, in .xlsx files as well. Aspose.Cells applies it to every column
                    // of the sheet.
                    for (int column = 0; column < StyledColumns; column++)
                    {
                        sheet.SetDefaultColumnStyle(column, sheetStyle);
                    }
                }
                foreach (KeyValuePair<int, double> item in cells.ColumnWidths)
                {
                    sheet.SetColumnWidth(item.Key, (int)Math.Round(Math.Min(255, item.Value) * 256));
                }
                foreach (KeyValuePair<int, double> item in cells.RowHeights)
                {
                    GetRow(sheet, item.Key).HeightInPoints = (float)item.Value;
                }
                foreach (KeyValuePair<(int Row, int Column), Cell> item in cells.Items)
                {
                    Cell cell = item.Value;
                    Style style = cell.OwnStyle ?? cells.SheetStyle;
                    if (cell.Value == null && style == null)
                    {
                        continue;
                    }
                    ICell target = GetCell(sheet, item.Key.Row, item.Key.Column, null);
                    if (cell.Value is string)
                    {
                        target.SetCellValue((string)cell.Value);
                    }
                    else if (cell.Value is double)
                    {
                        target.SetCellValue((double)cell.Value);
                    }
                    else if (cell.Value is bool)
                    {
                        target.SetCellValue((bool)cell.Value);
                    }
                    else if (cell.Value is DateTime)
                    {
                        target.SetCellValue((DateTime)cell.Value);
                        if (style == null || string.IsNullOrEmpty(style.Custom) || style.Custom == "@")
                        {
                            style = style == null ? new Style() : style.Clone();
                            style.Custom = DefaultDateFormat;
                        }
                    }
                    if (style != null)
                    {
                        target.CellStyle = styles.Get(style);
                    }
                }
                foreach (int[] area in cells.MergedAreas)
                {
                    if (area[2] * area[3] > 1)
                    {
                        sheet.AddMergedRegion(new CellRangeAddress(area[0], area[0] + area[2] - 1, area[1], area[1] + area[3] - 1));
                    }
                }
                IDrawing drawing = null;
                foreach (Comment comment in worksheet.Comments.Items)
                {
                    drawing = drawing ?? sheet.CreateDrawingPatriarch();
                    IClientAnchor anchor = helper.CreateClientAnchor();
                    anchor.Col1 = comment.Column + 1;
                    anchor.Row1 = comment.Row;
                    anchor.Col2 = comment.Column + 4;
                    anchor.Row2 = comment.Row + 4;
                    IComment note = drawing.CreateCellComment(anchor);
                    note.String = helper.CreateRichTextString(comment.Note ?? "");
                    GetCell(sheet, comment.Row, comment.Column, cells.SheetStyle == null ? null : styles.Get(cells.SheetStyle)).CellComment = note;
                }
            }
            using (MemoryStream memory = new MemoryStream())
            {
                book.Write(memory, true);
                memory.Position = 0;
                memory.CopyToAsync(stream).GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Reads every sheet of an .xls or .xlsx file: values (formulas by their saved result), the
        /// text Excel shows for them (DataFormatter), their number formats and the cell comments.
        /// </summary>
        internal static void Read(Workbook workbook, string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                IWorkbook book = WorkbookFactory.Create(stream);
                DataFormatter formatter = new DataFormatter();
                for (int i = 0; i < book.NumberOfSheets; i++)
                {
                    ISheet sheet = book.GetSheetAt(i);
                    Worksheet worksheet = workbook.Worksheets.Add(sheet.SheetName);
                    foreach (IRow row in sheet)
                    {
                        foreach (ICell source in row.Cells)
                        {
                            if (source.CellComment != null)
                            {
                                worksheet.Comments[worksheet.Comments.Add(source.RowIndex, source.ColumnIndex)].Note = source.CellComment.String.String;
                            }
                            // A formula cell is loaded only as its saved result, so the formula
                            // itself is lost and is not written back at Save. Aspose.Cells keeps
                            // the formula of the cell as well as its value.
                            CellType type = source.CellType == CellType.Formula ? source.CachedFormulaResultType : source.CellType;
                            object value;
                            string text;
                            switch (type)
                            {
                                case CellType.Numeric:
                                    value = DateUtil.IsCellDateFormatted(source) ? (object)DateUtil.GetJavaDate(source.NumericCellValue) : source.NumericCellValue;
                                    text = formatter.FormatRawCellContents(source.NumericCellValue, source.CellStyle.DataFormat, source.CellStyle.GetDataFormatString());
                                    break;
                                case CellType.String:
                                    value = text = source.StringCellValue;
                                    break;
                                case CellType.Boolean:
                                    value = source.BooleanCellValue;
                                    text = source.BooleanCellValue ? "TRUE" : "FALSE";
                                    break;
                                case CellType.Error:
                                    value = text = FormulaError.ForInt(source.ErrorCellValue).String;
                                    break;
                                default:
                                    continue;
                            }
                            Cell cell = worksheet.Cells[source.RowIndex, source.ColumnIndex];
                            // Of each cell's style, this stub reads back only the number format.
                            // Fonts, fills, borders, column widths, row heights and merged areas
                            // in the file are dropped, unlike Aspose.Cells, which loads them into
                            // the workbook.
                            string format = source.CellStyle.GetDataFormatString();
                            if (!string.IsNullOrEmpty(format) && format != "General")
                            {
                                cell.SetStyle(new Style() { Custom = format });
                            }
                            cell.Load(value, text);
                        }
                    }
                }
            }
        }

        private static IRow GetRow(ISheet sheet, int rowIndex)
        {
            return sheet.GetRow(rowIndex) ?? sheet.CreateRow(rowIndex);
        }

        /// <summary>
        /// Gives the cell, making it (with newCellStyle when given) when it is not there yet.
        /// </summary>
        private static ICell GetCell(ISheet sheet, int rowIndex, int columnIndex, ICellStyle newCellStyle)
        {
            IRow row = GetRow(sheet, rowIndex);
            ICell cell = row.GetCell(columnIndex);
            if (cell == null)
            {
                cell = row.CreateCell(columnIndex);
                if (newCellStyle != null)
                {
                    cell.CellStyle = newCellStyle;
                }
            }
            return cell;
        }

        /// <summary>
        /// Turns styles into NPOI cell styles, one per style key and one font per font key;
        /// colours are exact RGB in .xlsx and the nearest palette colour in .xls.
        /// </summary>
        private class StyleMaker
        {
            private readonly IWorkbook book;
            private readonly IDataFormat dataFormat;
            private readonly Dictionary<string, ICellStyle> cellStyles = new Dictionary<string, ICellStyle>();
            private readonly Dictionary<string, IFont> fonts = new Dictionary<string, IFont>();

            internal StyleMaker(IWorkbook book)
            {
                this.book = book;
                dataFormat = book.CreateDataFormat();
            }

            internal ICellStyle Get(Style style)
            {
                string key = style.Key;
                ICellStyle cellStyle;
                if (cellStyles.TryGetValue(key, out cellStyle))
                {
                    return cellStyle;
                }
                cellStyle = book.CreateCellStyle();
                if (!string.IsNullOrEmpty(style.Custom))
                {
                    cellStyle.DataFormat = dataFormat.GetFormat(style.Custom);
                }
                if (style.Pattern == BackgroundType.Solid && !style.ForegroundColor.IsEmpty)
                {
                    cellStyle.FillPattern = FillPattern.SolidForeground;
                    if (cellStyle is XSSFCellStyle)
                    {
                        ((XSSFCellStyle)cellStyle).SetFillForegroundColor(Rgb(style.ForegroundColor));
                    }
                    else
                    {
                        cellStyle.FillForegroundColor = PaletteIndex(style.ForegroundColor);
                    }
                }
                foreach (KeyValuePair<BorderType, Border> item in style.Borders.Items)
                {
                    SetBorder(cellStyle, item.Key, item.Value);
                }
                if (!string.IsNullOrEmpty(style.Font.Name) || style.Font.Size > 0 || !style.Font.Color.IsEmpty)
                {
                    cellStyle.SetFont(GetFont(style.Font));
                }
                cellStyles.Add(key, cellStyle);
                return cellStyle;
            }

            private void SetBorder(ICellStyle cellStyle, BorderType borderType, Border border)
            {
                NPOI.SS.UserModel.BorderStyle line = border.LineStyle == CellBorderType.Thin ? NPOI.SS.UserModel.BorderStyle.Thin : NPOI.SS.UserModel.BorderStyle.None;
                short index = border.Color.IsEmpty ? IndexedColors.Automatic.Index : PaletteIndex(border.Color);
                switch (borderType)
                {
                    case BorderType.TopBorder:
                        cellStyle.BorderTop = line;
                        cellStyle.TopBorderColor = index;
                        break;
                    case BorderType.BottomBorder:
                        cellStyle.BorderBottom = line;
                        cellStyle.BottomBorderColor = index;
                        break;
                    case BorderType.LeftBorder:
                        cellStyle.BorderLeft = line;
                        cellStyle.LeftBorderColor = index;
                        break;
                    case BorderType.RightBorder:
                        cellStyle.BorderRight = line;
                        cellStyle.RightBorderColor = index;
                        break;
                }
                if (cellStyle is XSSFCellStyle && !border.Color.IsEmpty)
                {
                    NPOI.XSSF.UserModel.Extensions.BorderSide side = borderType == BorderType.TopBorder ? NPOI.XSSF.UserModel.Extensions.BorderSide.TOP
                        : borderType == BorderType.BottomBorder ? NPOI.XSSF.UserModel.Extensions.BorderSide.BOTTOM
                        : borderType == BorderType.LeftBorder ? NPOI.XSSF.UserModel.Extensions.BorderSide.LEFT : NPOI.XSSF.UserModel.Extensions.BorderSide.RIGHT;
                    ((XSSFCellStyle)cellStyle).SetBorderColor(side, Rgb(border.Color));
                }
            }

            private IFont GetFont(Font font)
            {
                string key = font.Name + "|" + font.Size + "|" + (font.Color.IsEmpty ? "" : font.Color.ToArgb().ToString("X8"));
                IFont target;
                if (fonts.TryGetValue(key, out target))
                {
                    return target;
                }
                target = book.CreateFont();
                if (!string.IsNullOrEmpty(font.Name))
                {
                    target.FontName = font.Name;
                }
                if (font.Size > 0)
                {
                    target.FontHeightInPoints = font.Size;
                }
                if (!font.Color.IsEmpty)
                {
                    if (target is XSSFFont)
                    {
                        ((XSSFFont)target).SetColor(Rgb(font.Color));
                    }
                    else
                    {
                        target.Color = PaletteIndex(font.Color);
                    }
                }
                fonts.Add(key, target);
                return target;
            }

            private short PaletteIndex(Color color)
            {
                HSSFWorkbook hssf = book as HSSFWorkbook;
                if (hssf == null)
                {
                    return IndexedColors.Automatic.Index;
                }
                // The nearest of the 56 palette colours (indexes 8 to 63) by the "redmean" distance,
                // which weighs red, green and blue as the eye does (LightGreen gives light green, not grey).
                HSSFPalette palette = hssf.GetCustomPalette();
                short nearest = IndexedColors.Automatic.Index;
                int best = int.MaxValue;
                for (short index = 8; index < 64; index++)
                {
                    byte[] rgb = palette.GetColor(index).RGB;
                    int redMean = (rgb[0] + color.R) / 2;
                    int r = rgb[0] - color.R, g = rgb[1] - color.G, b = rgb[2] - color.B;
                    int distance = (((512 + redMean) * r * r) >> 8) + 4 * g * g + (((767 - redMean) * b * b) >> 8);
                    if (distance < best)
                    {
                        best = distance;
                        nearest = index;
                    }
                }
                return nearest;
            }

            private static XSSFColor Rgb(Color color)
            {
                return new XSSFColor(new byte[] { color.R, color.G, color.B });
            }
        }
    }
}
