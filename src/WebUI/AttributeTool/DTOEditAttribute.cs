using System;

namespace Allevik.FrameWorkCore.WebUI.AttributeTool
{
    /// <summary>
    ///  编辑DTO相关属性
    /// </summary>
    public class DTOEditAttribute : Attribute
    {
        /// <summary>
        ///  编辑DTO相关属性
        /// </summary>
        public DTOEditAttribute(string strGroupName)
        {
            // The group name is stored as given. A null value is accepted.
            GroupName = strGroupName;
            // Named arguments in an attribute usage are assigned after this constructor runs, so
            // they override every default set here. SortID is 999 unless given.
            SortID = 999;
            // By default a drop-down gets an empty first row. Set this to false to drop the row.
            DropDownListIsNeedEmpty = true;
            // -1 is the default and differs from any non-negative value given explicitly.
            CompositiveKey = -1;
            // With CharacterType None, and the obsolete Validate flags left false, no character
            // rule applies by default.
            CharacterType = CharacterType.None;
            // At most 10000 selections by default. Members not set here keep their type defaults:
            // Width and MaxLength are 0, and the bools other than DropDownListIsNeedEmpty are
            // false.
            MaxSeleted = 10000;
        }

        /// <summary>
        /// Each value is numbered explicitly. A new member should take a new number, since any int
        /// cast or stored value maps to these numbers.
        /// </summary>
        public enum ControlType
        {
            /// <summary>
            /// 文本框
            /// </summary>
            TextBox = 0,
            /// <summary>
            /// 长文本框
            /// </summary>
            LongTextBox = 1,
            /// <summary>
            /// 文本域
            /// </summary>
            Textarea = 2,
            /// <summary>
            /// 复选框
            /// </summary>
            CheckBox = 3,
            /// <summary>
            /// 下拉框
            /// </summary>
            DropDownList = 4,
            /// <summary>
            /// 时间框
            /// </summary>
            DateTime = 5,
            /// <summary>
            /// 隐藏框
            /// </summary>
            Hidden = 6,
            /// <summary>
            /// 自动查询框
            /// </summary>
            AutoComplate = 7,
            /// <summary>
            /// 密码框
            /// </summary>
            Password = 8,
            /// <summary>
            /// 状态栏
            /// </summary>
            StatusBar = 9,
            /// <summary>
            ///  强制状态栏
            /// </summary>
            StrongStatusBar = 10,
            /// <summary>
            ///  普通Label标签
            /// </summary>
            Label = 11,
            /// <summary>
            /// 长文本Label标签
            /// </summary>
            LongLabel = 12,
            /// <summary>
            /// 带有单位的数字框
            /// </summary>
            NumericWithUom = 13,
            /// <summary>
            /// 自动查询多选
            /// </summary>
            MuiltSelect = 14,
            /// <summary>
            /// 地址新增和编辑，Key为省市区县的Key
            /// </summary>
            Address = 15
        }
        /// <summary>
        ///  分组名字
        /// </summary>
        public string GroupName { get; set; }                         //分组名称

        /// <summary>
        /// 是否允许UDF
        /// </summary>
        public bool CanUdf { get; set; }                              //是否允许UDF

        /// <summary>
        ///  包括这个属性，是否强制换行，大于等于1个不换行，小于1个换行
        /// </summary>
        public bool IsNewLine { get; set; }                           //包括这个属性，是否强制换行，大于等于1个不换行，小于1个换行

        /// <summary>
        /// 是否允许删除
        /// </summary>
        public bool CanDelete { get; set; }                           //是否允许删除

        /// <summary>
        /// 排序ID
        /// </summary>
        public int SortID { get; set; }                               //排序ID

        /// <summary>
        /// 控件类型
        /// </summary>
        public ControlType CType { get; set; }                        //控件类型

        /// <summary>
        /// 仅仅允许Add发生时，做些控制用
        /// </summary>
        public bool AddOnly { get; set; }                             //仅仅允许Add发生时，做些控制用

        /// <summary>
        /// 只读
        /// </summary>
        public bool ReadOnly { get; set; }                            //只读

        /// <summary>
        /// 下拉框第一行是否为空
        /// </summary>
        public bool DropDownListIsNeedEmpty { get; set; }             //下拉框第一行是否为空

        /// <summary>
        /// 下拉框默认值
        /// </summary>
        public string DropDownListDefaultValue { get; set; }          //下拉框默认值

        /// <summary>
        /// 下拉框下拉项是否在ddl 字典没有物理名对应内容取名人是否需要详情
        /// </summary>
        public bool DropDownListIsNeedHelp { get; set; }              //如果没有能翻译的ddl 字典物理名，自动显示帮助，方便管理员维护ddl 字典

        /// <summary>
        /// 显示文本所在栏位没有取出
        /// </summary>
        public string DropDownListTextCopyID { get; set; }            //显示文本所在栏位没有取出

        /// <summary>
        /// 是否过滤值
        /// </summary>
        public bool DropDownListIsFilter { get; set; }                //是否过滤值

        /// <summary>
        /// 值
        /// </summary>
        public string DropDownListHelpKey { get; set; }               //值

        /// <summary>
        /// 邮箱限制
        /// </summary>
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool ValidateIsEmail { get; set; }                     //邮箱验证

        /// <summary>
        /// 移动电话限制
        /// </summary>
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool ValidateIsMobile { get; set; }                    //手机错误

        /// <summary>
        /// 是否时间
        /// </summary>
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool ValidateIsPeriod { get; set; }                    //是否时间

        /// <summary>
        /// 只能为字母或数字
        /// </summary>
        [Obsolete("this is Obsolete,Please Use CharacterType")]
        public bool ValidateSpecialCharacter { get; set; }            //字母数字

        /// <summary>
        ///  自动查询的SourceURL
        /// </summary>
        public string AutoComplateSourceUrl { get; set; }             //自动查询的SourceURL

        /// <summary>
        ///  自动查询是否是matchContains
        /// </summary>
        public bool AutoComplateIsMatch { get; set; }                 //是否是matchContains,  true 表示是

        /// <summary>
        ///  自动查询是否使用高级查询
        /// </summary>
        public bool AutoComplateIsAdvancedSearch { get; set; }        //自动查询是否使用高级查询

        /// <summary>
        ///  自动查询高级查询的Controller Type
        /// </summary>
        public Type AutoComplateAdvancedSearchType { get; set; }      //自动查询高级查询的Controller Type

        /// <summary>
        ///  自动查询高级查询的Controller Action
        /// </summary>
        public string AutoComplateAdvancedSearchAction { get; set; }  //自动查询高级查询的Controller Action

        /// <summary>
        ///  自动查询高级查询的Controller的名字
        /// </summary>
        public string AutoComplateContrller { get; set; }             //自动查询高级查询的Controller的名字

        /// <summary>
        /// 自动查询选中的ID
        /// </summary>
        public string AutoComplateSndID { get; set; }                 //自动查询选中的ID

        /// <summary>
        ///  自动查询高级链接回调
        /// </summary>
        public string AutoComplateCallBack { get; set; }              //自动查询高级链接回调

        /// <summary>
        /// 状态栏转换类
        /// </summary>
        public Type StatusBarConvertClass { get; set; }               //状态栏转换类

        /// <summary>
        /// 状态栏转换类的类型属性
        /// </summary>
        public string StatusBarConvertType { get; set; }              //状态栏转换类的类型属性

        /// <summary>
        ///  关联属性
        /// </summary>
        public string RelatedProperty { get; set; }                   //关联属性,多个用逗号（,）隔开

        /// <summary>
        /// 是不是负数数字
        /// </summary>
        public bool IsNegativeNumber { get; set; }                     //是不是负数数字

        /// <summary>
        /// 是不是整数
        /// </summary>
        public bool IsDigits { get; set; }                             //是不是整数

        /// <summary>
        /// 是不是可以编辑,如果是disable则原样输出，不可以编辑
        /// </summary>
        public bool Disabled { get; set; }                             //如果是disable则原样输出，不可以编辑

        /// <summary>
        ///  小数位数
        ///  填写数字
        ///  zero 则是表示不要小数点 例如 12345，如果不是正数或者zero， 则小数位保留4位 例如12345.6789            
        /// </summary>
        public string Decimals { get; set; }                           //小数位数

        /// <summary>
        ///  最大值，限定输入框允许输入的最大值
        /// </summary>
        public string MaxValue { get; set; }                           //最大值

        /// <summary>
        ///  最小值，限定输入框允许输入的最小值
        /// </summary>
        public string MinValue { get; set; }                           //最小值

        /// <summary>
        /// 输入框时候，如果输入框的宽度，如果没有设置，则自动根据“最大长度”计算长度输入框宽度
        /// </summary>
        public int Width { get; set; }                                 //宽度

        /// <summary>
        ///  可限定输入框选择的最大数量
        /// </summary>
        public int MaxSeleted { get; set; }                            //最大选中数

        /// <summary>
        ///  最大长度
        /// </summary>
        public int MaxLength { get; set; }                             //最大长度

        /// <summary>
        /// 描述，label 标签上面会有提示
        /// </summary>
        public string Description { get; set; }                        //描述

        /// <summary>
        /// 默认值
        /// </summary>
        public string DefaultValue { get; set; }                       //默认值

        /// <summary>
        ///  复合型key
        /// </summary>
        public int CompositiveKey { get; set; }                        //复合型key

        /// <summary>
        ///  前端模式地址选择器，告诉哪个栏位用于关联市
        /// </summary>
        public string CityByID { get; set; }                           //改字段用于关联市

        /// <summary>
        ///  前端模式地址选择器，告诉哪个栏位用于关联省
        /// </summary>
        public string ProvinceByID { get; set; }                       //改字段用于关联省

        /// <summary>
        ///  前端模式地址选择器，告诉哪个栏位用于关联区县
        /// </summary>
        public string CountyByID { get; set; }                         //改字段用于关联区县

        /// <summary>
        ///  关联链接模式用到         
        /// </summary>
        public string URL { get; set; }                                //管理链接模式用到

        /// <summary>
        ///  连带下拉框或者为自动查询框，赋初始值
        /// </summary>
        public string DefaultValueByID { get; set; }                   //连带下拉框或者为自动查询框，赋初始值

        /// <summary>
        ///  字符类型，例如：邮箱，手机号，年月等
        /// </summary>
        public CharacterType CharacterType { get; set; }               //字符类型

        /// <summary>
        ///  y-年格式          m-月格式      d-天格式 
        ///  h-小时格式        M-分钟格式    s-秒钟格式
        ///  例如 “yyyy-MM-dd”， 时间格式 
        /// </summary>
        public string DateTimeFormat { get; set; }                    // 日期格式

        /// <summary>
        /// 栏位冲突的时候，可以起栏位标签Alias
        /// </summary>
        public string Alias { get; set; }
    }
}
