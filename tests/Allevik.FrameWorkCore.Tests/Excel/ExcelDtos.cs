using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

// Short namespaces: OperExcel names sheets by the type's full name when no resource names it.
namespace Sales
{
    public class Order
    {
        [DTOQuery(Alias = "单号", SortID = 1), DTOEdit("g", Alias = "订单号"), Required, ImportComment("唯一")]
        public string Code { get; set; }
        [DTOQuery(SortID = 2)]
        public int Qty { get; set; }
        [DTOQuery(SortID = 3)]
        public DateTime? Due { get; set; }
        [DTOQuery(IsHidden = true), NotImport]
        public string Memo { get; set; }
        public List<OrderLine> Lines { get; set; }
    }

    public class OrderLine
    {
        [DTOQuery(SortID = 1), Required]
        public string Sku { get; set; }
        [DTOQuery(SortID = 2)]
        public decimal Price { get; set; }
    }
}

// OperExcel.WriteErrorExcel lays out types of this namespace by the cached import settings; a sub-type is found
// by putting its name in place of the main type's name, so neither name may hold the other.
namespace SCM.WMS7.DTO
{
    public class AsnHead
    {
        public string AsnNo { get; set; }
        public string Owner { get; set; }
        public DateTime? Eta { get; set; }
        public List<AsnItem> Items { get; set; }
    }

    public class AsnItem
    {
        public string AsnNo { get; set; }
        public string Sku { get; set; }
        public decimal Qty { get; set; }
    }
}
