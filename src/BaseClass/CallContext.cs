/*
 * Keeps named values that flow with the async execution context, one AsyncLocal per name. The
 * logical and plain pairs use separate dictionaries, so the same name holds independent values in
 * each, though both behave alike.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace Allevik.FrameWorkCore.BaseClass
{
    /// <summary>
    /// 代替 .NET Framework 的 CallContext：数据随逻辑调用（async/await、新启动的 Task）流转
    /// </summary>
    public static class CallContext
    {
        private static readonly ConcurrentDictionary<string, AsyncLocal<object>> logicalState = new ConcurrentDictionary<string, AsyncLocal<object>>();
        private static readonly ConcurrentDictionary<string, AsyncLocal<object>> state = new ConcurrentDictionary<string, AsyncLocal<object>>();

        /// <summary>
        /// 取逻辑调用上下文中的数据
        /// </summary>
        public static object LogicalGetData(string name)
        {
            // A name never set returns null without adding an entry.
            return logicalState.TryGetValue(name, out AsyncLocal<object> data) ? data.Value : null;
        }

        /// <summary>
        /// 存数据到逻辑调用上下文
        /// </summary>
        public static void LogicalSetData(string name, object data)
        {
            // The dictionary is shared by all callers; only the AsyncLocal's value is per flow. A
            // value set inside an awaited callee does not flow back to its caller.
            logicalState.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;
        }

        /// <summary>
        /// 取调用上下文中的数据
        /// </summary>
        public static object GetData(string name)
        {
            return state.TryGetValue(name, out AsyncLocal<object> data) ? data.Value : null;
        }

        /// <summary>
        /// 存数据到调用上下文
        /// </summary>
        public static void SetData(string name, object data)
        {
            state.GetOrAdd(name, _ => new AsyncLocal<object>()).Value = data;
        }
    }
}
