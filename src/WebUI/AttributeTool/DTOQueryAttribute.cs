/*
 * Holds per-property grid and query settings such as sort order, width, alignment, search, sum,
 * freezing, editing and an alias.
 */
using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    public class DTOQueryAttribute : Attribute
    {
        /// <summary>
        /// Defaults are SortID 999, Align "left" and IsSearch true; the other properties keep their
        /// type defaults.
        /// </summary>
        public DTOQueryAttribute():base()
        {
            SortID = 999;
            Align = "left";
            IsSearch = true;
        }

        /// <summary>
        /// 默认搜索时间段，单位：天
        /// </summary>
        public int DefaultSearchDay { get; set; }
        public bool IsFrozen { get; set; }
        public bool NotSort { get; set; }
        public bool IsHidden { get; set; }
        public bool IsSearch { get; set; }

        public bool IsSum { get; set; }
        public string FilterOption { get; set; }
        public int SortID { get; set; }
        public int Width { get; set; }
        public string Decimals { get; set; }

        public bool RowEditable { get; set; }
        public string Align { get; set; }
        public string Alias { get; set; }
    }
}
