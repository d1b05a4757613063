// Stand-in for the paid Aspose.Cells library (not available here): only the members
// Allevik.FrameWorkCore's OperExcel calls. A sheet of the in-memory model that NPOI writes at Save.
using System;
using System.Collections.Generic;

namespace Aspose.Cells
{
    /// <summary>
    /// 工作表
    /// </summary>
    public class Worksheet
    {
        internal Worksheet(string name)
        {
            Name = name;
            Cells = new Cells(this);
            Comments = new CommentCollection();
        }

        public string Name { get; set; }

        public Cells Cells { get; private set; }

        public CommentCollection Comments { get; private set; }

        /// <summary>
        /// Fits every column to its longest shown text.
        /// </summary>
        public void AutoFitColumns()
        {
            AutoFit(-1, 0, int.MaxValue);
        }

        /// <summary>
        /// Fits one column to its longest shown text within rows firstRow..lastRow.
        /// </summary>
        public void AutoFitColumn(int columnIndex, int firstRow, int lastRow)
        {
            AutoFit(columnIndex, firstRow, lastRow);
        }

        /// <summary>
        /// Width in characters = text units + 1; a CJK (full-width) character counts 2 units, the
        /// longest line of a cell counts, and cells merged over several columns are left out.
        /// Columns with no text keep their width.
        /// </summary>
        private void AutoFit(int columnIndex, int firstRow, int lastRow)
        {
            Dictionary<int, int> units = new Dictionary<int, int>();
            foreach (KeyValuePair<(int Row, int Column), Cell> item in Cells.Items)
            {
                int row = item.Key.Row;
                int column = item.Key.Column;
                if ((columnIndex >= 0 && column != columnIndex) || row < firstRow || row > lastRow || Cells.IsMergedOverColumns(row, column))
                {
                    continue;
                }
                string text = item.Value.StringValue;
                if (text.Length == 0)
                {
                    continue;
                }
                int max = 0;
                foreach (string line in text.Split('\n'))
                {
                    int count = 0;
                    foreach (char c in line)
                    {
                        count += c >= 0x2E80 ? 2 : 1;
                    }
                    max = Math.Max(max, count);
                }
                int old;
                units[column] = units.TryGetValue(column, out old) ? Math.Max(old, max) : max;
            }
            foreach (KeyValuePair<int, int> item in units)
            {
                Cells.SetColumnWidth(item.Key, Math.Min(255, item.Value + 1));
            }
        }
    }

    /// <summary>
    /// 批注集合
    /// </summary>
    public class CommentCollection
    {
        internal readonly List<Comment> Items = new List<Comment>();

        /// <summary>
        /// Adds a comment to a cell and returns its index; a cell that has one already gives that one.
        /// </summary>
        public int Add(int row, int column)
        {
            int index = Items.FindIndex(c => c.Row == row && c.Column == column);
            if (index >= 0)
            {
                return index;
            }
            Items.Add(new Comment(row, column));
            return Items.Count - 1;
        }

        public Comment this[int index]
        {
            get { return Items[index]; }
        }

        internal void DeleteColumn(int columnIndex)
        {
            Items.RemoveAll(c => c.Column == columnIndex);
            foreach (Comment comment in Items)
            {
                if (comment.Column > columnIndex)
                {
                    comment.Column--;
                }
            }
        }
    }

    /// <summary>
    /// 单元格批注
    /// </summary>
    public class Comment
    {
        internal Comment(int row, int column)
        {
            Row = row;
            Column = column;
        }

        internal int Row { get; set; }

        internal int Column { get; set; }

        public string Note { get; set; }
    }
}
