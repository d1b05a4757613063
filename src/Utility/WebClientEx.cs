/*
 * Derives from WebClient so that every request it creates gets a millisecond timeout, which is set
 * through the constructor or TimeOut and applied in GetWebRequest.
 */
using System;

namespace Allevik.FrameWorkCore.Utility
{
    using System.Net;

    /// <summary>
    /// webClient加一个超时时间
    /// </summary>
    public class WebClientEx : WebClient
    {
        /// <summary>
        /// 默认3000毫秒
        /// </summary>
        private int _timeOut;
        /// <summary>
        /// 默认3000毫秒
        /// </summary>
        public int TimeOut
        {
            get { return _timeOut; }
            set { _timeOut = value; }
        }
        public WebClientEx()
        {
            this._timeOut = 3000;
        }
        public WebClientEx(int timeOut)
        {
            // Values below 3000 are raised to 3000, so 1000 gives 3000; the TimeOut setter applies
            // no such floor.
            this._timeOut = (timeOut > 3000) ? timeOut : 3000;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var objWebRequest = base.GetWebRequest(address);
            objWebRequest.Timeout = _timeOut;
            return objWebRequest;
        }
    }
}
