namespace Allevik.FrameWorkCore.CommonModels.Progress
{
    /// <summary>
    /// 画面批量导入参数
    /// </summary>
    [System.Serializable]
    public class QtGridImportParameter
    {
        /// <summary>
        /// 参数类型
        /// </summary>
        public string TypeName { set; get; }

        /// <summary>
        /// 画面数据
        /// </summary>
        public object Data { get; set; }

        /// <summary>
        /// 原始下载数据
        /// </summary>
        public object InitData { set; get; }
        /// <summary>
        /// Data and InitData are typed object, so readers must cast them to the expected type.
        /// </summary>
        public string CheckMsg { set; get; }
    }
}
