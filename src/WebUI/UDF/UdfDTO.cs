/*
 * Data-contract container that groups three UDF lists, each marked NotImport: record values, query
 * display columns and sub-module groupings.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Allevik.FrameWorkCore.WebUI.AttributeTool;

namespace Allevik.FrameWorkCore.WebUI.UDF
{
    /// <summary>
    ///  UDF编辑DTO
    /// </summary>
    [Serializable]
    [DataContract]
    public class UdfDTO
    {
        /// <summary>
        /// UDF编辑赋值与读取
        /// </summary>
        [DataMember]
        [NotImport]
        public List<UdfRecord> ListUdfRecords { get; set; }

        /// <summary>
        /// UDF编辑Lov使用
        /// </summary>
        [DataMember]
        [NotImport]
        public List<UdfDisplayForQuery> ListUdfDisplays { get; set; }

        /// <summary>
        /// UDF编辑面板使用
        /// </summary>
        [DataMember]
        [NotImport]
        public List<UdfDisplaySubModule> ListSubModules { get; set; }
    }

    /// <summary>
    /// UDF展示功能使用
    /// </summary>
    public class UdfDisplaySubModule
    {
        /// <summary>
        /// Pairs a module name with the IDs it groups; ModuleIds is an array and stays null until
        /// set.
        /// </summary>
        public string ModuleName { get; set; }

        public string[] ModuleIds { get; set; }
    }
}
