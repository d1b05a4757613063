/*
 * Adds an exchange and a routing key to an event message and converts it to and from JSON with
 * Json.NET.
 */
using Newtonsoft.Json;

namespace Allevik.FrameWorkCore.Protocol.MQProtocol
{
   public class MQProtocol<M> : EventMsg<M> where M :class
    {
        private string _exChange;

        private string _routerKey;
        public string ExChange { get => _exChange; set => _exChange = value; }

        public string RouterKey { get => _routerKey; set => _routerKey = value; }
        /// <summary>
        /// The receiver is always null here, and ExChange and RouterKey have to be set after
        /// construction.
        /// </summary>
        public MQProtocol(string eventName, M msg,string from) :base(eventName, msg, null, from) 
        { 

        }
        /// <summary>
        /// Null or empty input gives null rather than an exception.
        /// </summary>
        public static MQProtocol<M> Parse(string msg)
        {
            if (string.IsNullOrEmpty(msg))
                return null;

            // With no parameterless constructor, Json.NET calls the one above, which makes a new
            // Msg_id. That id is then overwritten by the one in the JSON when present.
            return JsonConvert.DeserializeObject<MQProtocol<M>>(msg);
        }
        public override string ToString()
        {
           return JsonConvert.SerializeObject(this);
        }
    }
}
