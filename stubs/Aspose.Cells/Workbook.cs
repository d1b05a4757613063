// Stand-in for the paid Aspose.Cells library (not available here): only the members
// Allevik.FrameWorkCore's OperExcel calls. The workbook is an in-memory model; Save hands it on
// to NPOI (HSSF for .xls, XSSF for .xlsx) and Workbook(path) reads through NPOI's WorkbookFactory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Aspose.Cells
{
    /// <summary>
    /// 保存格式：Excel97To2003 为 .xls，Xlsx 为 .xlsx
    /// </summary>
    public enum SaveFormat
    {
        Excel97To2003 = 0,
        Xlsx = 1
    }

    /// <summary>
    /// 工作簿
    /// </summary>
    public class Workbook
    {
        /// <summary>
        /// A new workbook starts with one sheet, "Sheet1".
        /// </summary>
        public Workbook()
        {
            Worksheets = new WorksheetCollection();
            Styles = new StyleCollection();
            Worksheets.Add();
        }

        /// <summary>
        /// Reads an .xls or .xlsx file: every sheet with its cell values, shown texts and comments.
        /// </summary>
        public Workbook(string file)
        {
            Worksheets = new WorksheetCollection();
            Styles = new StyleCollection();
            FileName = file;
            NpoiBridge.Read(this, file);
        }

        public WorksheetCollection Worksheets { get; private set; }

        public StyleCollection Styles { get; private set; }

        public string FileName { get; set; }

        public void Save(Stream stream, SaveFormat saveFormat)
        {
            NpoiBridge.Write(this, stream, saveFormat);
        }

        public void Save(string fileName, SaveFormat saveFormat)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                NpoiBridge.Write(this, stream, saveFormat);
            }
        }
    }

    /// <summary>
    /// 工作表集合
    /// </summary>
    public class WorksheetCollection : IEnumerable<Worksheet>
    {
        private readonly List<Worksheet> sheets = new List<Worksheet>();

        /// <summary>
        /// Adds a sheet named "SheetN" (the first free N) and returns its index.
        /// </summary>
        public int Add()
        {
            int n = sheets.Count + 1;
            while (this["Sheet" + n] != null)
            {
                n++;
            }
            sheets.Add(new Worksheet("Sheet" + n));
            return sheets.Count - 1;
        }

        public Worksheet Add(string sheetName)
        {
            Worksheet sheet = new Worksheet(sheetName);
            sheets.Add(sheet);
            return sheet;
        }

        public Worksheet this[int index]
        {
            get { return sheets[index]; }
        }

        /// <summary>
        /// Sheet names compare without case, as in Excel; null when there is no such sheet.
        /// </summary>
        public Worksheet this[string sheetName]
        {
            get { return sheets.Find(s => string.Equals(s.Name, sheetName, StringComparison.OrdinalIgnoreCase)); }
        }

        public int Count
        {
            get { return sheets.Count; }
        }

        public void Clear()
        {
            sheets.Clear();
        }

        public IEnumerator<Worksheet> GetEnumerator()
        {
            return sheets.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
