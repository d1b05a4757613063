using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.WebUI.UDF;

namespace Allevik.Example.Models
{
    /// <summary>
    /// The edit form of a DEMO_ITEM row: groups, controls and validation come from the attributes, the maximum length from DemoDb's model.
    /// </summary>
    [OraModel(typeof(DemoItem), typeof(DemoDb))]
    public class DemoItemDto : UdfDTO
    {
        [DTOEdit("基本信息", CType = DTOEditAttribute.ControlType.Hidden)]
        public int ID { get; set; }

        [Required]
        [DTOEdit("基本信息", SortID = 1)]
        public string NAME { get; set; }

        [DTOEdit("基本信息", SortID = 2)]
        public int QTY { get; set; }

        [DTOEdit("价格", SortID = 3, Decimals = "3")]
        public decimal PRICE { get; set; }

        [DTOEdit("基本信息", SortID = 4, CType = DTOEditAttribute.ControlType.DropDownList)]
        [ConvertValue(typeof(DemoStatus))]
        public string STATUS { get; set; }

        [DTOEdit("基本信息", SortID = 5, CharacterType = CharacterType.Email)]
        public string EMAIL { get; set; }

        [Required]
        public string REMARK { get; set; }
    }

    /// <summary>
    /// The names of the STATUS keys.
    /// </summary>
    public class DemoStatus : IConvertValue
    {
        public Dictionary<string, string> GetConvertDictionary(string param)
        {
            return new Dictionary<string, string> { { "N", "新建" }, { "D", "完成" } };
        }
    }
}
