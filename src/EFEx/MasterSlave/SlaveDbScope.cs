/*
 * Holds a per-call-context permission for replica reads. Creating a scope or calling
 * SetAllowToSlave stores true under a fixed key, and MasterSlaveDBManager reads that value through
 * IsAllowToSlave.
 */
using Allevik.FrameWorkCore.BaseClass;
using System;

namespace Allevik.FrameWorkCore.EFEx.MasterSlave
{
    public class SlaveDbScope : IDisposable
    {
        private static string allowToSlaveKey = "IsAllowToSlave";
        /// <summary>
        /// 全局开启SlaveDb查找,自动切换到Slave，关闭Using Scope自动关闭
        /// </summary>
        public SlaveDbScope()
        {
            CallContext.LogicalSetData(allowToSlaveKey, true);
        }

        internal static void SetAllowToSlave()
        {
            CallContext.LogicalSetData(allowToSlaveKey, true);
        }

        internal static bool IsAllowToSlave()
        {
            // A key that was never set reads as null and counts as not allowed.
            if (CallContext.LogicalGetData(allowToSlaveKey) != null && ((bool)CallContext.LogicalGetData(allowToSlaveKey)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public void Dispose()
        {
            // Sets false rather than restoring any earlier value, so disposing a nested scope also
            // ends the enclosing one.
            CallContext.LogicalSetData(allowToSlaveKey, false);
        }
    }
}
