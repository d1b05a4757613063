/*
 * Carries a caller's user context onto another thread: construct it on the originating thread,
 * then call SetTaskContext on the worker thread.
 */
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.UserSession;

namespace Allevik.FrameWorkCore.CommonModels
{
    /// <summary>
    /// 多线程设置context
    /// </summary>
    public class TaskContext
    {
        /// <summary>
        /// TaskContext
        /// </summary>
        public TaskContext()
        {
            // The user is captured only when logged in, so it may stay null.
            if(UserContext.IsLogin())
            {
                user = UserContext.GetLoginUser();
            }
            lang = UserContext.GetUserLanguages();
            token = UserContext.GetToken();
            transactionId = LogEx.GetTransactionId();
            ssid = UserContext.GetUserSessionID();
        }

        /// <summary>
        /// 设置context
        /// </summary>
        public void SetTaskContext()
        {
            if (user != null)
            {
                // The user is restored with an empty second argument.
                UserContext.SetLogicalLoginUser(user, "");
            } 
            if (!string.IsNullOrEmpty(lang))
            {
                UserContext.SetUserLanguages(lang);
            }
            if (!string.IsNullOrEmpty(token))
            {
                UserContext.SetToken(token);
            }
            // The transaction id is always restored, even when null.
            LogEx.SetTransactionId(transactionId);
            if (!string.IsNullOrEmpty(ssid))
            {
                UserContext.SetUserSessionID(ssid);
            }
        }

        private DTO_LOGIN_USER_INFO user;
        private string transactionId;
        private string token;
        private string lang;
        private string ssid;
    }
}
