/*
 * Builds and reads a process-wide cache of one entity type's database rows, with every key
 * starting from the prefix that CacheToolModelParam builds. InitCacheData loads all rows through
 * cmp.GetFromDB and stores several things: the full list under the bare prefix, each group under
 * prefix + "_GROUP_" + group value, and each row under the prefix plus its joined key values. It
 * also records key lists so that the next rebuild can remove the old entries. Two static lists,
 * guarded by one lock, let one rebuild per prefix run while one more caller queues to run next;
 * any further caller only polls until both are done. The Get methods read the cache first, call
 * InitCacheData on a miss, and fall back to the database if waiting times out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// 本地缓存工具(仅支持单台主机使用)
    /// 确保注入为单例
    /// </summary>
    public class CacheTool
    {
        /// <summary>
        /// Prefixes whose rebuild is in progress in this process. The list is static, so every
        /// caller shares it, and it is read or changed only while lockObj is held.
        /// </summary>
        private static List<string> RunningKey = new List<string>();
        /// <summary>
        /// Guards both RunningKey and WaitRunningKey, so each check and the add or remove that
        /// follows it happen as one step across threads.
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// 进入等待列表
        /// 同一时刻仅存在一个正在初始化的任务
        /// </summary>
        private static List<string> WaitRunningKey = new List<string>();

        /// <summary>
        /// 初始化缓存数据
        /// </summary>
        /// <param name="cmp">相关参数</param>
        /// <param name="pkValues">特定被更新的数据</param>
        /// <typeparam name="T">数据表类型</typeparam>
        /// <typeparam name="TDestination">缓存的数据类型</typeparam>
        /// <typeparam name="TContext">EF,context类型信息</typeparam>
        /// <returns></returns>
        protected static bool InitCacheData<T, TDestination, TContext>(CacheToolModelParam<T, TDestination, TContext> cmp, List<string[]> pkValues = null)
            where T : class, new()
            where TDestination : class, new()
            where TContext : Microsoft.EntityFrameworkCore.DbContext, new()
        {
            //如果有人正在更新就略过-等待
            string cachePrefix = cmp.BuildCachePrefix();
            // Set when this caller took the single queue slot; it will run its own rebuild once
            // the current one releases the prefix.
            var isWaitTask = false;//是否在等待
            // Set when both the running slot and the queue slot are taken; this caller runs no
            // rebuild and only waits to read what the others store.
            var isWaitRunningTask = false;//是否在等待其他执行完
            lock (lockObj)
            {
                // Example with threads A, B and C arriving in that order for the same prefix: A
                // runs at once, B takes the queue slot and runs after A, and C polls until B has
                // also finished.
                if (RunningKey.Contains(cachePrefix))//执行的,有任务就等待
                {
                    if (WaitRunningKey.Contains(cachePrefix))
                    {
                        LogEx.LogInfo("等待" + cachePrefix);
                        isWaitRunningTask = true;//存在等待的任务，需等待
                    }
                    else
                    {
                        WaitRunningKey.Add(cachePrefix);
                        isWaitTask = true;//新增等待的任务，等待
                        LogEx.LogInfo("已加入等待" + cachePrefix);
                    }
                }
                else
                {
                    RunningKey.Add(cachePrefix);
                    LogEx.LogInfo("已加入执行" + cachePrefix);
                }
            }
            //等待执行完成的超时时间,如果超时直接去数据库取数，不倒腾缓存了，防止把程序卡死
            DateTime timeOut = DateTime.Now.AddMinutes(1);
            //等待执行完成
            while (isWaitRunningTask)
            {
                lock (lockObj)
                {
                    // Done only when neither list holds the prefix, that is, when both the running
                    // rebuild and the queued one have released it; returning true lets the caller
                    // read the fresh entries.
                    if (!RunningKey.Contains(cachePrefix) && !WaitRunningKey.Contains(cachePrefix))
                    {
                        LogEx.LogInfo("等待执行完成，可以直接读取缓存：" + cachePrefix);
                        return true; //等待执行完成，可以直接读取缓存
                    }
                }
                // Sleeps outside the lock, so the running rebuild can take the lock to release its
                // prefix.
                System.Threading.Thread.Sleep(1000);
                // After one minute of polling, false tells the caller not to read the cache.
                // GetAllDatasFromCache then reads the rows from the database instead.
                if (DateTime.Now > timeOut)
                {
                    LogEx.LogError("isWaitRunningTask 初始化缓存等待超时" + cachePrefix);
                    return false; //也不再等待执行，去直接取数据库吧
                }
            }
            //排队等待执行
            timeOut = DateTime.Now.AddMinutes(1);
            // The two flags are never both set, so a caller enters at most one of the two wait
            // loops, each with its own one-minute limit.
            while (isWaitTask)
            {
                lock (lockObj)
                {
                    // The queued caller moves itself from WaitRunningKey to RunningKey in one
                    // locked step once the prefix is free, which frees the queue slot for a later
                    // caller.
                    if (!RunningKey.Contains(cachePrefix) && WaitRunningKey.Contains(cachePrefix))
                    {
                        RunningKey.Add(cachePrefix);
                        WaitRunningKey.Remove(cachePrefix);
                        LogEx.LogInfo("由等待转入执行中" + cachePrefix);
                        break;
                    }
                }
                System.Threading.Thread.Sleep(1000);
                if (DateTime.Now > timeOut)
                {
                    //超时了删除队列
                    lock (lockObj)
                    {
                        // Gives up the queue slot so the prefix is not left queued; this return
                        // comes before the try, so the finally that removes RunningKey is not
                        // reached, and this caller never added that entry anyway.
                        WaitRunningKey.Remove(cachePrefix);
                    }
                    LogEx.LogError("isWaitTask 初始化缓存等待超时" + cachePrefix);
                    return false; //也不再等待执行，去直接取数据库吧
                }
            }
            // Only the caller holding the prefix in RunningKey gets here; the finally releases the
            // prefix on success and on exception, which is what lets waiting callers continue.
            try
            {
                // The check sits inside the try, so an empty PKColumn still releases the prefix
                // through the finally.
                if (cmp.PKColumn == null || !cmp.PKColumn.Any())
                {
                    throw new ArgumentNullException("PKColumn");
                }
                var cache = CacheManager.GetCache();
                var ls = cmp.GetFromDB();

                // Only logs a warning; loading goes on.
                if (ls.Count > 5000)
                {
                    //提醒开发者此缓存数据量大
                    LogEx.LogError(
                        "警告: 缓存数据量大于5000,请慎重考虑是否需要缓存, 如果需要,确认此缓存的变更1天不超过1次,否则CPU,redis连接数会爆满," +
                        cmp.BuildCachePrefix());
                }
                if (cmp.GroupFun != null)
                {
                    // Sorts by group value; GroupBy below keeps first-seen order, so the groups
                    // also come out in sorted order.
                    ls = ls.OrderBy(cmp.GroupFun).ToList();//按顺序
                }
                LogEx.LogInfo("初始化缓存:" + cachePrefix);

                // With DisableSaveAllTable set, no full list is stored, and GetAllDatasFromCache
                // refuses this cache.
                if (!cmp.DisableSaveAllTable)
                {
                    cmp.SaveCache(cache, cachePrefix, ls);//存储全量数据
                }

                // Group entries are rebuilt only when there is a GroupFun and at least one row.
                if (cmp.GroupFun != null && ls.Count > 0)////以及存储分组数据
                {
                    var gls = ls.GroupBy(cmp.GroupFun, a => a).ToList();
                    //先清空
                    ClearGroupKeyCacheData(cmp, cache);
                    List<string> groupKeyList = new List<string>();
                    foreach (var groupEntity in gls)
                    {
                        // For example, prefix "_Order" and group value "x" give "_Order_GROUP_x",
                        // the same key that GetGroupDatasFromCache builds.
                        groupKeyList.Add(cachePrefix + "_GROUP_" + groupEntity.Key);
                        cmp.SaveCache(cache, cachePrefix + "_GROUP_" + groupEntity.Key, groupEntity.ToList());
                    }
                    //建立主键到键名的分组关系,key-val(每个键),
                    cmp.SetGroupKeyList(groupKeyList, cache);
                }

                // A non-empty pkValues refreshes only the listed rows; each array holds one row's
                // key values in PKColumn order.
                if (pkValues != null && pkValues.Any())////存储主键缓存-按特定数据变更
                {
                    // Values are joined with "-", so {"7","M"} gives "7-M", matching the string
                    // built from each row's properties below.
                    var pkStrings = pkValues.Select(a => string.Join("-", a)).ToList();
                    foreach (var pkString in pkStrings)
                    {
                        // Scans the whole loaded list once for every requested key and compares
                        // the joined key strings.
                        var p =
                            ls.Select(obj => new
                            {
                                obj,
                                objPKs = string.Join("-",
                                    cmp.PKColumn.Select(m => ReflectionTool.GetPropertyValue(m, obj).ToString()))
                            })
                                .Where(a => a.objPKs == pkString).Select(a => a.obj)
                                .FirstOrDefault();
                        // Each requested key stores its own row under the prefix plus that key.
                        // A key whose row no longer exists has its entry removed.
                        if (p != null)
                        {
                            cmp.SaveCache(cache, cachePrefix + pkString, p);
                        }
                        else
                        {
                            cmp.RemoveCache(cache, cachePrefix + pkString);
                        }
                    }
                }
                else//存储主键缓存，全量变更
                {
                    // A full rebuild first removes every per-row key recorded by the previous
                    // rebuild, then records the new set, so rows deleted from the table also lose
                    // their entries.
                    ClearPrimaryKeyCacheData(cmp, cache);
                    List<string> pkList = new List<string>();
                    foreach (var obj in ls)
                    {
                        var pk = cmp.PKColumn.Select(m => ReflectionTool.GetPropertyValue(m, obj).ToString()).ToList();
                        // The per-row key is the prefix followed directly by the joined values,
                        // with no separator: prefix "_Order" and Id 5 give "_Order5", the same
                        // form GetDataFromCache builds.
                        var pkStr = cachePrefix + string.Join("-", pk);
                        pkList.Add(pkStr);
                        cmp.SaveCache(cache, pkStr, obj);//主键数据
                    }

                    //建立主键到键名的分组关系,key-val(每个键),
                    cmp.SetPrimaryKeyList(pkList, cache);
                }

            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Runs after success and after an exception, so the polling callers above always
                // see the prefix released.
                lock (lockObj)
                {
                    RunningKey.Remove(cachePrefix);
                    LogEx.LogInfo("执行完成并释放" + cachePrefix);
                }
            }
            // True tells the caller that the cache entries have just been written.
            return true;
        }
        /// <summary>
        /// Reads one row by its key values, which must be given in PKColumn order. On a miss it
        /// queries only that row instead of calling InitCacheData, and it takes no part in the
        /// rebuild lock.
        /// </summary>
        protected static TDestination GetDataFromCache<T, TDestination, TContext>(CacheToolModelParam<T, TDestination, TContext> cmp, params string[] pk)
             where T : class, new()
            where TDestination : class, new()
            where TContext : Microsoft.EntityFrameworkCore.DbContext, new()
        {
            pk = pk ?? new[] { "" };
            var cache = CacheManager.GetCache();
            var pkStr = String.Join("-", pk);
            var cachePrefix = cmp.BuildCachePrefix();
            var data = cmp.GetCacheData<TDestination>(cache, cachePrefix + pkStr);
            var isFromDB = data == null;
            if (isFromDB)
            {
                using (var ctx = new DbContextFactory<TContext>())
                {
                    var crudRepo = new CrudRepository<T>(ctx);
                    var search = new EFEx.DynamicSearch.SearchParameters();
                    // Adds one equality condition per key column, pairing PKColumn[i] with pk[i].
                    for (int i = 0; i < cmp.PKColumn.Count; i++)
                    {
                        search.QueryModel.Items.Add(new EFEx.DynamicSearch.Model.ConditionItem { Field = cmp.PKColumn[i], Method = EFEx.DynamicSearch.Model.QueryMethod.Equal, Value = pk[i] });
                    }
                    var obj = crudRepo.GetByPage(search).FirstOrDefault();
                    if (obj != null)
                    {
                        // A row that is found is stored under the same key, so the next call hits
                        // the cache; if no row is found, null is returned and nothing is stored.
                        data = cmp.SaveCache(cache, cachePrefix + pkStr, obj);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// 清空主键的所有键记录
        /// </summary>
        /// <param name="cmp"></param>
        /// <param name="cache"></param>
        /// <typeparam name="T">表对象</typeparam>
        /// <typeparam name="TDestination">目标缓存对象类型</typeparam>
        private static void ClearPrimaryKeyCacheData<T, TDestination, TContext>(CacheToolModelParam<T, TDestination, TContext> cmp, Interface.ICache cache)
        where T : class, new()
        where TDestination : class, new()
        where TContext : Microsoft.EntityFrameworkCore.DbContext, new()
        {
            // The list recorded by SetPrimaryKeyList during the last full rebuild; when none was
            // recorded there is nothing to remove.
            var cacheKeyList = cmp.GetPrimaryKeyList(cache);
            if (cacheKeyList == null || !cacheKeyList.Any()) return;
            foreach (var cacheKey in cacheKeyList)
            {
                cmp.RemoveCache(cache, cacheKey);
            }

        }
        /// <summary>
        /// 清空分组依赖的所有键记录 
        /// </summary>
        /// <param name="cmp"></param>
        /// <param name="cache"></param>
        /// <typeparam name="T">表对象</typeparam>
        /// <typeparam name="TDestination">目标缓存对象类型</typeparam>
        private static void ClearGroupKeyCacheData<T, TDestination, TContext>(CacheToolModelParam<T, TDestination, TContext> cmp, Interface.ICache cache)
            where T : class, new()
            where TDestination : class, new()
            where TContext : Microsoft.EntityFrameworkCore.DbContext, new()
        {
            // The list recorded by SetGroupKeyList during the last grouped rebuild; when none was
            // recorded there is nothing to remove.
            var cacheKeyList = cmp.GetGroupKeyList(cache);
            if (cacheKeyList == null || !cacheKeyList.Any()) return;
            foreach (var cacheKey in cacheKeyList)
            {
                cmp.RemoveCache(cache, cacheKey);
            }
        }

        /// <summary>
        /// 获取所有
        /// </summary>
        /// <returns></returns>
        protected static List<TDestination> GetAllDatasFromCache<T, TDestination, TContext>(
            CacheToolModelParam<T, TDestination, TContext> cmp)
            where T : class, new()
            where TDestination : class, new()
            where TContext : Microsoft.EntityFrameworkCore.DbContext, new()
        {
            var cache = CacheManager.GetCache();
            // Full-list reads work only when the full list is stored; otherwise a
            // BusinessException is thrown at the end.
            if (!cmp.DisableSaveAllTable)
            {
                var cachePrefix = cmp.BuildCachePrefix();
                var data = cmp.GetCacheData<List<TDestination>>(cache, cachePrefix);
                if (data == null)
                {
                    // True means this call rebuilt the cache or waited for others to finish, so
                    // the entry should now exist; false means waiting timed out, and the cache is
                    // not read again.
                    bool isWaitOther = InitCacheData(cmp);//启用等待其他线程（任务）执行完成的机制
                    if (isWaitOther)
                    {
                        data = cmp.GetCacheData<List<TDestination>>(cache, cachePrefix);
                    }
                    if (data == null)//如果等待后依旧取不到则直接取数据库
                    {
                        var obj = cmp.GetFromDB();
                        // When T and TDestination are the same type, the loaded list is returned
                        // without mapping; otherwise AutoMapper converts it.
                        if (typeof(T) == typeof(TDestination))
                        {
                            return obj as List<TDestination>;
                        }
                        //数据类型转换
                        data = Mapper.Map<List<T>, List<TDestination>>(obj);
                    }
                }
                return data;
            }
            throw new BusinessException(cmp.BuildCachePrefix() + "不支持全量获取");
        }

        /// <summary>
        /// Reads one group's list by its group value. A miss triggers a full InitCacheData for the
        /// prefix, because groups are only written all together during a rebuild.
        /// </summary>
        protected static List<TDestination> GetGroupDatasFromCache<T, TDestination, TContext>(
            CacheToolModelParam<T, TDestination, TContext> cmp, string groupKey)
            where T : class, new()
            where TDestination : class, new()
            where TContext : Microsoft.EntityFrameworkCore.DbContext, new()
        {
            var cache = CacheManager.GetCache();
            if (cmp.GroupFun != null)
            {
                var cachePrefix = cmp.BuildCachePrefix() + "_GROUP_" + groupKey;
                var data = cmp.GetCacheData<List<TDestination>>(cache, cachePrefix);
                if (data == null)
                {
                    // If this returns false, data stays null and is returned as it is.
                    bool isWaitOther = InitCacheData(cmp);//启用等待其他线程（任务）执行完成的机制
                    if (isWaitOther)
                    {
                        data = cmp.GetCacheData<List<TDestination>>(cache, cachePrefix);
                        // An empty list is stored so the next request for this group finds an
                        // entry. This call returns an empty list as well.
                        if (data == null) //再未取到的情况下，保存空集合相应下次请求
                        {
                            cmp.SaveCache(cache, cachePrefix, new List<T>());
                            data = new List<TDestination>();
                        }
                    }
                }
                return data;
            }
            throw new BusinessException(cmp.BuildCachePrefix() + "不支持分组获取");
        }
    }
}
