/*
 * Runs a function over every item of an array on background tasks, and publishes progress and a
 * final error-file result through the shared cache under a generated id. Run builds an instance,
 * registers it in taskQueue under the writer lock, seeds a CurrentResult and calls doRun. doRun
 * starts an outer task that launches one task per item in waited batches. Each item task records
 * its Result and updates the counters under lockObj, then rewrites the cached progress. The item
 * that reaches the total saves failed items, starts the callback and schedules cleanup. Callers
 * poll GetCurrent and GetAllResult with the id that Run returns.
 */
namespace Allevik.FrameWorkCore.Utility
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Allevik.FrameWorkCore.Cache;
    using Allevik.FrameWorkCore.CommonModels;
    using Allevik.FrameWorkCore.FileEx;
    using Allevik.FrameWorkCore.Log;
    public class TaskEx<T>
    {
        //其实这个写法不够好，但是没有一合适的并行下载控制器能满足下载过程有异常还能继续，而且关闭响应窗口后还能继续的需求
        private static Dictionary<string, TaskEx<T>> taskQueue = new Dictionary<string, TaskEx<T>>();
        /// <summary>
        /// Guards taskQueue. Run and the delayed cleanup take it as writer with an 80 ms timeout.
        /// </summary>
        private static ReaderWriterLock readerWriter = new ReaderWriterLock();

        /// <summary>
        /// Shared by all instances. Progress and the error-file result are stored here under keys
        /// built from the task id, and each entry expires after CacheManager.TaskExTimeSpan.
        /// </summary>
        private static Allevik.FrameWorkCore.Cache.Interface.ICache cache = Allevik.FrameWorkCore.Cache.CacheManager.GetCache();

        /// <summary>
        /// Read when the last item finishes; false skips SaveErrorFile, so nothing is written under
        /// the all-result key.
        /// </summary>
        public bool saveExecl { get; set; }
        /// <summary>
        /// When above zero, this replaces the array length as the total and lets each Result's
        /// positive TotNum count as that many rows.
        /// </summary>
        private int _user_tot_num;
        /// <summary>
        /// current, success and _rst change only while lockObj is held by an item task.
        /// </summary>
        private int current = 0;
        private int success = 0;
        /// <summary>
        /// Batch size for doRun, capped at 2 by the constructor.
        /// </summary>
        private int taskNum;
        private object lockObj;
        private string id;
        public int Success
        {
            get
            {
                lock (lockObj)
                {
                    return this.success;
                }
            }
        }

        public int Current
        {
            get
            {
                lock (lockObj)
                {
                    return this.current;
                }
            }
        }

        public List<Result> Rst
        {
            get
            {
                lock (lockObj)
                {
                    return this._rst;
                }
            }
        }

        private Func<T, Result> _runOne;
        private T[] _tables;
        private List<Result> _rst;
        private Action<Result[]> _callBack;


        /// <summary>
        /// 任务唯一Id,请保存到cache或session中
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }
        }

        private TaskEx(T[] tables, Func<T, Result> runOne, string guid, Action<Result[]> callBack, int _taskNum, int userTotNum)
        {
            this._tables = tables;
            this._runOne = runOne;
            this.id = guid;
            this._rst = new List<Result>();
            this._callBack = callBack;
            this.lockObj = new object();
            // The default of 10 becomes 2 and 1 stays 1. Zero or negative values are kept, and
            // doRun then uses batches of 10.
            this.taskNum = (_taskNum > 2) ? 2 : _taskNum;
            this._user_tot_num = userTotNum;
            // tables must not be null. Its Length is read here, before Run's try block, so a null
            // array throws out of Run.
            LogEx.LogInfo(string.Format("TaskEx table:{0},userTotNum:{1}", tables.Length, userTotNum));
        }

        private TaskEx(T[] tables, Func<T, Result> runOne, int taskNum, int userTotNum)
            : this(tables, runOne, Guid.NewGuid().ToString("N"), null, taskNum, userTotNum)
        {
        }
        /// <summary>
        /// 此任务为异步任务，请使用ShowCurrent或ShowResult获取运行状态
        /// </summary>
        /// <param name="tables"></param>
        /// <param name="runOne"></param>
        /// <param name="taskNum"></param>
        /// <param name="userTotNum"></param>
        /// <param name="saveExecl">默认会存成Excel,若不需要则设为false,将会提高任务执行速度</param>
        /// <returns></returns>
        public static string Run(T[] tables, Func<T, Result> runOne, int taskNum = 5, int userTotNum = 0, bool saveExecl = true)
        {
            return Run(tables, runOne, null, taskNum, userTotNum, saveExecl);
        }
        /// <summary>
        /// 此任务为异步任务，请使用ShowCurrent或ShowResult获取运行状态
        /// </summary>
        /// <param name="tables"></param>
        /// <param name="runOne"></param>
        /// <param name="callBack"></param>
        /// <param name="taskNum"></param>
        /// <param name="userTotNum"></param>
        /// <param name="saveExecl">默认会存成Excel,若不需要则设为false,将会提高任务执行速度</param>
        /// <returns></returns>
        public static string Run(T[] tables, Func<T, Result> runOne, Action<Result[]> callBack, int taskNum = 10, int userTotNum = 0, bool saveExecl = true)
        {
            // The "N" format is 32 hex digits without hyphens. This one value keys taskQueue and
            // both cache entries.
            string guid = Guid.NewGuid().ToString("N");
            var taskEx = new TaskEx<T>(tables, runOne, guid, callBack, taskNum, userTotNum);
            taskEx.saveExecl = saveExecl;
            try
            {
                // If this times out, the catch logs and the task never starts, yet the guid is
                // still returned; the finally releases the lock only when it is held.
                readerWriter.AcquireWriterLock(80);
                taskQueue.Add(guid, taskEx);
                // Tot is userTotNum when positive, otherwise the item count, which is the same
                // total doRun uses.
                CurrentResult rs = new CurrentResult() { Current = 0, Success = 0, Tot = userTotNum > 0 ? userTotNum : tables.Length };
                cache.Set(getCurrentResultKey(guid), rs, DateTime.Now.Add(CacheManager.TaskExTimeSpan));
                // doRun only starts the outer task and returns, so the writer lock is released
                // without waiting for any item.
                taskEx.doRun();
            }
            catch (Exception ex)
            {
                LogEx.LogErrorLocalFile("TaskEx.Run", ex);
            }
            finally
            {
                if (readerWriter.IsWriterLockHeld)
                {
                    readerWriter.ReleaseWriterLock();
                }
            }

            return guid;
        }

        private static string getCurrentResultKey(string guid)
        {
            return string.Format("current_result_key_{0}", guid);
        }

        private static string getAllResultKey(string guid)
        {
            return string.Format("all_result_key_{0}", guid);
        }

        private void doRun()
        {
            // Created on the calling thread and applied with SetTaskContext on the outer task,
            // every item task and the callback task.
            var taskContext = new TaskContext();
            Task.Run(() =>
            {
                if (this._tables == null
                || this._runOne == null)
                {
                    return;
                }
                
                List<Task> tasks = new List<Task>();
                taskContext.SetTaskContext();
                for (int i = 0; i < this._tables.Length; i++)
                {
                    // Copying the element into a local inside the loop gives each task its own
                    // item rather than a shared loop variable.
                    var t = this._tables[i];
                    Task task = new Task(() =>
                    {
                        taskContext.SetTaskContext();
                        bool isSuccess = false;
                        Result rst;
                        try
                        {
                            rst = this._runOne.Invoke(t);
                            isSuccess = rst.IsSuccess;
                        }
                        catch (Exception ex)
                        {
                            // An exception becomes a failed Result that carries the item as
                            // ObjCxt, so SaveErrorFile can list it and the batch continues. A null
                            // return from _runOne also ends up here, because reading rst.IsSuccess
                            // throws.
                            rst = new Result { IsSuccess = false, Ex = ex, ObjCxt = t };
                            isSuccess = false;
                        }
                        lock (this.lockObj)
                        {
                            this._rst.Add(rst);
                            // An item counts as TotNum rows when set and userTotNum is given,
                            // otherwise as 1. Example:
                            // three items with TotNum 4, 4 and 2 against userTotNum 10 finish on
                            // the third.
                            var totNum = this._user_tot_num > 0 && rst.TotNum > 0 ? rst.TotNum : 1;
                            var total = this._user_tot_num > 0 ? this._user_tot_num : this._tables.Length;
                            // The check uses the count from before this item is added further
                            // down, so the item that brings current up to the total triggers
                            // completion. With 5 items and no userTotNum, the fifth item sees 4 +
                            // 1 >= 5.
                            if (this.current + totNum >= total)
                            {
                                if (this.saveExecl)
                                {
                                    // this.Rst takes lockObj again, and Monitor locks are
                                    // re-entrant, so this does not block. The file is written
                                    // while the lock is held, so other item tasks wait for it.
                                    var file = this.SaveErrorFile(this.Rst.ToArray());
                                    cache.Set(getAllResultKey(this.id), file, DateTime.Now.Add(CacheManager.TaskExTimeSpan));
                                }
                                if (this._callBack != null)
                                {
                                    // The callback runs on its own task and its exceptions are
                                    // only logged, so the counters are not affected.
                                    Task.Run(() =>
                                    {
                                        taskContext.SetTaskContext();
                                        try
                                        {
                                            this._callBack(this._rst.ToArray());
                                        }
                                        catch (Exception ex)
                                        {
                                            LogEx.LogErrorLocalFile("TaskEx.doRun", ex);
                                        }
                                    });
                                }
                                // Thirty seconds after completion, the id is removed from
                                // taskQueue and both cache keys are deleted. After that,
                                // GetCurrent reports Current -1.
                                Task.Run(() =>
                                {
                                    Thread.Sleep(30 * 1000);
                                    try
                                    {
                                        readerWriter.AcquireWriterLock(80);
                                        taskQueue.Remove(this.id);
                                        cache.Remove(getAllResultKey(this.id));
                                        cache.Remove(getCurrentResultKey(this.id));
                                    }
                                    catch
                                    {
                                    }
                                    finally
                                    {
                                        readerWriter.ReleaseWriterLock();
                                    }
                                });
                            }
                            if (isSuccess)
                            {
                                // A successful item adds its SuccessNum when positive, otherwise
                                // 1. A failed item adds its SuccessNum when positive, otherwise 0.
                                // So a failed item with SuccessNum 3 adds 3, and a successful one
                                // with the default -1 adds 1.
                                var successNum = rst.SuccessNum > 0 ? rst.SuccessNum : 1;
                                this.success = this.success + successNum;
                            }
                            else
                            {
                                var successNum = rst.SuccessNum > 0 ? rst.SuccessNum : 0;
                                this.success = this.success + successNum;
                            }

                            this.current = this.current + totNum;
                            var rs = new CurrentResult { Current = this.current, Success = this.success, Tot = total };
                            // Written after every item, so GetCurrent shows progress while the
                            // batch is still running.
                            cache.Set(getCurrentResultKey(this.id), rs, DateTime.Now.Add(CacheManager.TaskExTimeSpan));
                        }



                    });
                    task.Start();

                    tasks.Add(task);
                    // When a batch is full, or the last item has started, the outer task waits for
                    // the whole batch. With taskNum 2 and 5 items, it waits after items 2, 4 and
                    // 5.
                    if (tasks.Count >= (this.taskNum > 0 ? this.taskNum : 10) || i == (this._tables.Length - 1))
                    {
                        Task.WaitAll(tasks.ToArray());
                        tasks.Clear();
                    }
                    Thread.Sleep(1);
                }
            });
        }

        /// <summary>
        /// 错误的保存到excel中表
        /// </summary>
        /// <param name="impRst"></param>
        /// <returns></returns>
        private string SaveErrorFile(Result[] impRst)
        {
            // Builds one two-element row (item, message) per failed item and writes the rows with
            // OperExcel.WriteErrorExcel. When nothing failed or no row type is found, it returns
            // "100".
            if (impRst != null && impRst.Length > 0)
            {
                var result = new List<object>();
                foreach (var rs in impRst)
                {
                    if (!rs.IsSuccess)
                    {
                        // Only the exact type Dictionary<object, string> takes this branch. Each
                        // key is paired with its value as the message, and a key of a generic type
                        // is enumerated into one row per element.
                        if (rs.ObjCxt != null && rs.ObjCxt.GetType() == typeof(Dictionary<object, string>))
                        {
                            var dic = rs.ObjCxt as Dictionary<object, string>;
                            foreach (var obj in dic)
                            {
                                if (obj.Key.GetType().IsGenericType)
                                {
                                    var keyCxt = obj.Key as System.Collections.IEnumerable;
                                    foreach (var cxt in keyCxt)
                                    {
                                        result.Add(new List<object> { cxt, obj.Value });
                                    }
                                }
                                else
                                {
                                    result.Add(new List<object> { obj.Key, obj.Value });
                                }
                            }
                        }
                        else if (rs.ObjCxt != null && rs.ObjCxt.GetType().IsGenericType)
                        {
                            var cxt = rs.ObjCxt as System.Collections.IEnumerable;
                            foreach (var c in cxt)
                            {
                                result.Add(new List<object> { c, rs.Ex != null ? rs.Ex.Message : "" });
                            }
                        }
                        else
                        {
                            result.Add(new List<object> { rs.ObjCxt, rs.Ex != null ? rs.Ex.Message : "" });
                        }
                    }
                }
                // The row type comes from the first result, failed or not: its DataType, else the
                // first generic argument of its ObjCxt type, else that type itself. An ObjCxt of
                // List<string> gives string.
                var type = impRst.First().DataType;
                if (type == null)
                {
                    if (impRst.First().ObjCxt != null)
                    {
                        if (impRst.First().ObjCxt.GetType().IsGenericType)
                        {
                            type = impRst.First().ObjCxt.GetType().GenericTypeArguments[0];
                        }
                        else
                        {
                            type = impRst.First().ObjCxt.GetType();
                        }
                    }
                }
                if (result.Any() && type != null)
                {
                    var file = OperExcel.WriteErrorExcel(result, type);
                    return file;
                }
            }
            return "100";
        }




        /// <summary>
        /// An id that was never issued, or whose entry has expired or been cleaned up, reads as
        /// Current -1, Tot 0 and Success 0.
        /// </summary>
        public static CurrentResult GetCurrent(string guid)
        {
            var rs = cache.Get<CurrentResult>(getCurrentResultKey(guid));
            if (rs == null)
                rs = new CurrentResult { Current = -1, Tot = 0, Success = 0 };
            return rs;
        }

        /// <summary>
        /// Holds SaveErrorFile's return value, which is written only when saveExecl is true and the
        /// last item has finished.
        /// </summary>
        public static string GetAllResult(string guid)
        {
            //过期或没有就为空
            return cache.Get<string>(getAllResultKey(guid));
        }
    }

    /// <summary>
    /// 返回结果描述
    /// </summary>
    [Serializable]
    public class Result
    {
        public bool IsSuccess{ get; set; }

        public Exception Ex{ get; set; }

        public object ObjCxt{ get; set; }

        public int SuccessNum
        {
            get
            {
                return _successNum;
            }
            set
            {
                _successNum = value;
            }
        }

        /// <summary>
        /// 若此行处理合行对应实际多条，但支持多个，所以若TotNum没有，则默认为1行
        /// </summary>
        public int TotNum
        {
            get
            {
                return _totNum;
            }
            set
            {
                _totNum = value;
            }
        }

        /// <summary>
        /// When set on the first result, this replaces the row type that SaveErrorFile would
        /// otherwise derive from ObjCxt.
        /// </summary>
        public Type DataType { get; set; }

        /// <summary>
        /// -1 means unset; doRun treats any SuccessNum of 0 or below as unset.
        /// </summary>
        private int _successNum = -1;
        /// <summary>
        /// -1 means unset; doRun counts TotNum only when it is positive and the task has a positive
        /// userTotNum.
        /// </summary>
        private int _totNum = -1;
    }
    /// <summary>
    /// Progress snapshot stored in the cache. Current and Success count rows, Tot is the expected
    /// total, and Current -1 marks an unknown or removed task.
    /// </summary>
    [Serializable]
    public class CurrentResult
    {
        public int Current { get; set; }

        public int Success{ get; set; }

        public int Tot{ get; set; }
    }
}
