// Stand-in for the paid Aspose.Cells library (not available here): only the members
// Allevik.FrameWorkCore's OperExcel calls. Cells, values, sizes and styles of one sheet, kept in
// memory until NPOI writes them at Save.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Aspose.Cells
{
    /// <summary>
    /// 工作表的单元格集合。宽度以字符为单位（默认 8.43），行高以磅为单位。
    /// </summary>
    public class Cells
    {
        internal const double DefaultColumnWidth = 8.43;

        private readonly Worksheet sheet;
        // Equal styles are kept once: SetStyle stores the shared copy, GetStyle hands out a clone.
        private readonly Dictionary<string, Style> sharedStyles = new Dictionary<string, Style>();
        private bool measured;
        private int maxDataRow;
        private int maxDataColumn;
        private int maxColumn;

        internal Dictionary<(int Row, int Column), Cell> Items = new Dictionary<(int Row, int Column), Cell>();
        internal Dictionary<int, double> ColumnWidths = new Dictionary<int, double>();
        internal readonly Dictionary<int, double> RowHeights = new Dictionary<int, double>();
        // firstRow, firstColumn, totalRows, totalColumns
        internal readonly List<int[]> MergedAreas = new List<int[]>();

        /// <summary>
        /// The whole-sheet style set by ApplyStyle: the style of every cell without one of its own
        /// and the default style of the columns.
        /// </summary>
        internal Style SheetStyle { get; private set; }

        internal Cells(Worksheet sheet)
        {
            this.sheet = sheet;
        }

        /// <summary>
        /// Gives the cell, making it when it is not there yet.
        /// </summary>
        public Cell this[int row, int column]
        {
            get
            {
                Cell cell;
                if (!Items.TryGetValue((row, column), out cell))
                {
                    cell = new Cell(this);
                    Items.Add((row, column), cell);
                }
                return cell;
            }
        }

        /// <summary>
        /// Last row index holding a value; -1 for an empty sheet.
        /// </summary>
        public int MaxDataRow
        {
            get { Measure(); return maxDataRow; }
        }

        /// <summary>
        /// Last column index holding a value; -1 for an empty sheet.
        /// </summary>
        public int MaxDataColumn
        {
            get { Measure(); return maxDataColumn; }
        }

        /// <summary>
        /// Last column index holding a value or a style; -1 for an empty sheet.
        /// </summary>
        public int MaxColumn
        {
            get { Measure(); return maxColumn; }
        }

        /// <summary>
        /// Gives the whole sheet the style (e.g. Custom = "@" makes every cell text format).
        /// The stand-in applies the whole style whatever the flag says.
        /// </summary>
        public void ApplyStyle(Style style, StyleFlag flag)
        {
            SheetStyle = style.Clone();
        }

        public void SetColumnWidth(int column, double width)
        {
            ColumnWidths[column] = width;
        }

        public void SetRowHeight(int row, double height)
        {
            RowHeights[row] = height;
        }

        /// <summary>
        /// Pixels = characters * 7 + 5 (a 7-pixel digit, 5 pixels padding): 8.43 characters are 64 pixels.
        /// </summary>
        public void SetColumnWidthPixel(int column, int pixels)
        {
            ColumnWidths[column] = Math.Max(0, (pixels - 5) / 7.0);
        }

        public int GetColumnWidthPixel(int column)
        {
            return (int)Math.Round(GetColumnWidth(column) * 7 + 5);
        }

        /// <summary>
        /// Removes a column: cells, widths and comments right of it move one column left.
        /// </summary>
        public void DeleteColumn(int columnIndex)
        {
            Dictionary<(int Row, int Column), Cell> items = new Dictionary<(int Row, int Column), Cell>();
            foreach (KeyValuePair<(int Row, int Column), Cell> item in Items)
            {
                if (item.Key.Column != columnIndex)
                {
                    items.Add((item.Key.Row, item.Key.Column > columnIndex ? item.Key.Column - 1 : item.Key.Column), item.Value);
                }
            }
            Items = items;
            Dictionary<int, double> widths = new Dictionary<int, double>();
            foreach (KeyValuePair<int, double> item in ColumnWidths)
            {
                if (item.Key != columnIndex)
                {
                    widths.Add(item.Key > columnIndex ? item.Key - 1 : item.Key, item.Value);
                }
            }
            ColumnWidths = widths;
            sheet.Comments.DeleteColumn(columnIndex);
            measured = false;
        }

        public void Merge(int firstRow, int firstColumn, int totalRows, int totalColumns)
        {
            MergedAreas.Add(new int[] { firstRow, firstColumn, totalRows, totalColumns });
        }

        internal double GetColumnWidth(int column)
        {
            double width;
            return ColumnWidths.TryGetValue(column, out width) ? width : DefaultColumnWidth;
        }

        internal bool IsMergedOverColumns(int row, int column)
        {
            return MergedAreas.Exists(m => m[3] > 1 && row >= m[0] && row < m[0] + m[2] && column >= m[1] && column < m[1] + m[3]);
        }

        internal Style ShareStyle(Style style)
        {
            string key = style.Key;
            Style shared;
            if (!sharedStyles.TryGetValue(key, out shared))
            {
                shared = style.Clone();
                sharedStyles.Add(key, shared);
            }
            measured = false;
            return shared;
        }

        internal void Changed()
        {
            measured = false;
        }

        private void Measure()
        {
            if (measured)
            {
                return;
            }
            maxDataRow = maxDataColumn = maxColumn = -1;
            foreach (KeyValuePair<(int Row, int Column), Cell> item in Items)
            {
                if (item.Value.Value != null)
                {
                    maxDataRow = Math.Max(maxDataRow, item.Key.Row);
                    maxDataColumn = Math.Max(maxDataColumn, item.Key.Column);
                }
                if (item.Value.Value != null || item.Value.OwnStyle != null)
                {
                    maxColumn = Math.Max(maxColumn, item.Key.Column);
                }
            }
            measured = true;
        }
    }

    /// <summary>
    /// 单元格：值为 null、string、double、DateTime 或 bool
    /// </summary>
    public class Cell
    {
        private readonly Cells owner;

        internal Cell(Cells owner)
        {
            this.owner = owner;
        }

        internal object Value { get; private set; }

        /// <summary>
        /// The text shown in the file a workbook was read from (NPOI's DataFormatter).
        /// </summary>
        internal string ShownText { get; set; }

        internal Style OwnStyle { get; private set; }

        /// <summary>
        /// Puts a value: numbers become double, DBNull becomes empty, other objects their text.
        /// </summary>
        public void PutValue(object value)
        {
            if (value == null || value is DBNull)
            {
                Value = null;
            }
            else if (value is string || value is DateTime || value is bool)
            {
                Value = value;
            }
            else if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal)
            {
                Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
            }
            else
            {
                Value = value.ToString();
            }
            ShownText = null;
            owner.Changed();
        }

        /// <summary>
        /// With isConverted, number text becomes a number and date text a date; setStyle gives a
        /// converted date without a number format the format "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public void PutValue(string stringValue, bool isConverted, bool setStyle)
        {
            double number;
            DateTime date;
            if (isConverted && double.TryParse(stringValue, NumberStyles.Float, CultureInfo.CurrentCulture, out number))
            {
                PutValue(number);
            }
            else if (isConverted && DateTime.TryParse(stringValue, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
            {
                PutValue(date);
                if (setStyle && string.IsNullOrEmpty(GetStyle().Custom))
                {
                    Style style = GetStyle();
                    style.Custom = NpoiBridge.DefaultDateFormat;
                    SetStyle(style);
                }
            }
            else
            {
                PutValue(stringValue);
            }
        }

        /// <summary>
        /// The value as text: as read from the file, else a date in the cell's format, else ToString.
        /// </summary>
        public string StringValue
        {
            get
            {
                if (ShownText != null)
                {
                    return ShownText;
                }
                if (Value == null)
                {
                    return "";
                }
                if (Value is DateTime)
                {
                    string format = GetStyle().Custom;
                    return ((DateTime)Value).ToString(string.IsNullOrEmpty(format) || format == "@" ? NpoiBridge.DefaultDateFormat : format);
                }
                return Value.ToString();
            }
        }

        /// <summary>
        /// Gives the cell a copy of the style; later changes to the style object do not reach the cell.
        /// </summary>
        public void SetStyle(Style style)
        {
            OwnStyle = owner.ShareStyle(style);
        }

        /// <summary>
        /// A copy of the cell's style (or of the sheet style, or a new style).
        /// </summary>
        public Style GetStyle()
        {
            Style style = OwnStyle ?? owner.SheetStyle;
            return style == null ? new Style() : style.Clone();
        }

        internal void Load(object value, string shownText)
        {
            Value = value;
            ShownText = shownText;
            owner.Changed();
        }
    }
}
