// Stand-in for the paid Aspose.Cells library (not available here): only the members
// Allevik.FrameWorkCore's OperExcel calls. Styles are kept in memory and handed on to NPOI
// cell styles when the workbook is saved (see NpoiBridge.cs).
using System.Collections.Generic;
using System.Drawing;

namespace Aspose.Cells
{
    /// <summary>
    /// 背景填充方式
    /// </summary>
    public enum BackgroundType
    {
        None = 0,
        Solid = 1
    }

    /// <summary>
    /// 单元格的边
    /// </summary>
    public enum BorderType
    {
        TopBorder,
        BottomBorder,
        LeftBorder,
        RightBorder
    }

    /// <summary>
    /// 边框线型
    /// </summary>
    public enum CellBorderType
    {
        None = 0,
        Thin = 1
    }

    /// <summary>
    /// 字体：Name/Size 为空或 0 时用 NPOI 的默认字体
    /// </summary>
    public class Font
    {
        public string Name { get; set; }
        public int Size { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// 一条边框
    /// </summary>
    public class Border
    {
        public CellBorderType LineStyle { get; set; }
        public Color Color { get; set; }
    }

    /// <summary>
    /// 四条边框，按 BorderType 取
    /// </summary>
    public class BorderCollection
    {
        internal readonly Dictionary<BorderType, Border> Items = new Dictionary<BorderType, Border>();

        public Border this[BorderType borderType]
        {
            get
            {
                Border border;
                if (!Items.TryGetValue(borderType, out border))
                {
                    border = new Border();
                    Items.Add(borderType, border);
                }
                return border;
            }
        }
    }

    /// <summary>
    /// 单元格样式。Custom 为数字格式（如 "@" 文本、"yyyy-MM-dd HH:mm:ss" 日期）；
    /// ForegroundColor 只在 Pattern 为 Solid 时作为填充色。
    /// </summary>
    public class Style
    {
        public Style()
        {
            Font = new Font();
            Borders = new BorderCollection();
        }

        public string Custom { get; set; }
        public Color ForegroundColor { get; set; }
        public BackgroundType Pattern { get; set; }
        public Font Font { get; private set; }
        public BorderCollection Borders { get; private set; }

        internal Style Clone()
        {
            Style style = new Style() { Custom = Custom, ForegroundColor = ForegroundColor, Pattern = Pattern };
            style.Font.Name = Font.Name;
            style.Font.Size = Font.Size;
            style.Font.Color = Font.Color;
            foreach (KeyValuePair<BorderType, Border> item in Borders.Items)
            {
                style.Borders[item.Key].LineStyle = item.Value.LineStyle;
                style.Borders[item.Key].Color = item.Value.Color;
            }
            return style;
        }

        /// <summary>
        /// Equal settings give an equal key: one NPOI style is made per key (the .xls format holds
        /// about 4,000 styles only).
        /// </summary>
        internal string Key
        {
            get
            {
                string key = Custom + "|" + ColorKey(ForegroundColor) + "|" + (int)Pattern + "|" + Font.Name + "|" + Font.Size + "|" + ColorKey(Font.Color);
                foreach (BorderType borderType in new[] { BorderType.TopBorder, BorderType.BottomBorder, BorderType.LeftBorder, BorderType.RightBorder })
                {
                    Border border;
                    key += Borders.Items.TryGetValue(borderType, out border) ? "|" + (int)border.LineStyle + ColorKey(border.Color) : "|";
                }
                return key;
            }
        }

        private static string ColorKey(Color color)
        {
            return color.IsEmpty ? "" : color.ToArgb().ToString("X8");
        }
    }

    /// <summary>
    /// Cells.ApplyStyle 的应用范围标志
    /// </summary>
    public class StyleFlag
    {
        public bool All { get; set; }
        public bool NumberFormat { get; set; }
    }

    /// <summary>
    /// 工作簿的样式集合：Add 新建一个样式并返回其序号
    /// </summary>
    public class StyleCollection
    {
        private readonly List<Style> styles = new List<Style>();

        public int Add()
        {
            styles.Add(new Style());
            return styles.Count - 1;
        }

        public Style this[int index]
        {
            get { return styles[index]; }
        }
    }
}
