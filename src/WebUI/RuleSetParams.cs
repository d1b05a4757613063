/*
 * Data for a rule-set control: RuleSetParams names the entity type or DataTable to query, a
 * page-unique ID and default rows; RuleSetValue is one rule row, and RuleSetValueBinder reads a
 * JSON list of them from a form.
 */
using System;
using System.Collections.Generic;

namespace Allevik.FrameWorkCore.WebUI
{
    //规则组合参数类
    public class RuleSetParams
    {
        //T查询实体
        public Type T { set; get; }

        //T查询实体
        public System.Data.DataTable T_Table { set; get; }

        //一个页面上如果有多个规则设置，必须保证他们的ID不同，否则无法使用
        public string ID { set; get; }

        //默认值
        public List<RuleSetValue> DefaultValues { set; get; }
    }

    public class RuleSetValue
    {
        public int SortId { set; get; }
        public string Logic { set; get; }
        public string Group { set; get; }
        public string FiledValue { set; get; }
        public string Op { set; get; }
        public string Val { set; get; }
    }


}
