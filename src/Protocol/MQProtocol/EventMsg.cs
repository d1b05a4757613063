/*
 * Carries one event payload of type M with its event name, sender, receiver, a free-form context
 * object and a generated message id. Every value is a settable property, so serializers can fill
 * it.
 */
using System;

namespace Allevik.FrameWorkCore.Protocol.MQProtocol
{
    /// <summary>
    /// 事件消息协议基类
    /// </summary>
    [Serializable]
    public class EventMsg<M> where M : class
    {

        private string _msg_id;

        private string _eventName;

        private M _msg;

        private string _to;

        private string _from;

        private object _ctx;
        public EventMsg(string eventName, M msg, string to, string from)
        {
            _eventName = eventName;
            _msg = msg;
            _to = to;
            _from = from;
            // Each instance gets a fresh 32-digit hex id without hyphens, from the "N" GUID
            // format; Context stays null until it is set.
            _msg_id = Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 消息ID
        /// </summary>
        public string Msg_id { get => _msg_id; set => _msg_id = value; }

        /// <summary>
        /// 事件名称
        /// </summary>
        public string EventName { get => _eventName; set => _eventName = value; }

        /// <summary>
        /// 消息实例
        /// </summary>
        public M Msg { get => _msg; set => _msg = value; }

        /// <summary>
        /// 次消息接收人
        /// </summary>
        public string To { get => _to; set => _to = value; }

        /// <summary>
        /// 消息发送人
        /// </summary>
        public string From { get => _from; set => _from = value; }

        /// <summary>
        /// 自定义消息流转信息
        /// </summary>
        public object Context { get => _ctx; set => _ctx = value; }
    }
}
