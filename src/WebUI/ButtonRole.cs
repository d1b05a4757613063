/*
 * Serializable data types that describe a toolbar button: a base holding name, text, click script,
 * access key and display flags, and a role record that adds system, controller, view, service, API
 * and action identifiers. Only the members marked DataMember take part in data-contract
 * serialization; IsNotCheck, CheckRoleFunction and IsDefaultHidden do not.
 */
using System;
using System.Runtime.Serialization;

namespace Allevik.FrameWorkCore.WebUI
{
    [Serializable]
    [DataContract]
    public class BaseButtonParameter
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Text { get; set; }
        [DataMember]
        public string OnClick { get; set; }
        [DataMember]
        public string AccessKey { get; set; }
        /// <summary>
        /// 标示是否不按权限显示该按钮，固定显示
        /// </summary>
        public bool IsNotCheck { get; set; }

        /// <summary>
        /// 是否按反操作判断权限，主要是用在启用与禁用按钮需要一个按钮判断两个权限的情况
        /// </summary>
        public CheckRole CheckRoleFunction { get; set; }

        /// <summary>
        /// 是否默认隐藏按钮
        /// </summary>
        public bool IsDefaultHidden { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ButtonRole : BaseButtonParameter
    {
        [DataMember]
        public string ViewName { get; set; }
        [DataMember]
        public string ControllerName { get; set; }
        [DataMember]
        public string SysID { get; set; }
        [DataMember]
        public string ServiceName { get; set; }
        [DataMember]
        public string ApiName { get; set; }
        [DataMember]
        public string ActionName { get; set; }
    }
}
