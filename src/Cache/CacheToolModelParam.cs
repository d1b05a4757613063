/*
 * Holds the settings for one cached table and the operations that CacheTool calls on them: loading
 * all rows, building keys, and storing or removing values. Every key starts with BuildCachePrefix,
 * so TTPrefix together with the entity type separates one cache from another. The per-row and
 * group key lists are stored under that prefix plus fixed suffixes. Values are stored as T when T
 * and TDestination are the same type; otherwise AutoMapper maps them to TDestination first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.JsonEx;
using Allevik.FrameWorkCore.WebUI;

namespace Allevik.FrameWorkCore.Cache
{
    /// <summary>
    /// 缓存构造参数类型
    /// </summary>
    public class CacheToolModelParam<T, TDestination, TContext>
        where T : class, new()
        where TDestination : class, new()
        where TContext : Microsoft.EntityFrameworkCore.DbContext, new()
    {
        /// <summary>
        /// 相同表的缓存可以设置前缀来加以区分
        /// </summary>
        public String TTPrefix { set; get; }
        /// <summary>
        /// 默认为false
        /// 为true时不存储表的全量数据，此时无法按表全量获取缓存
        /// </summary>
        public bool DisableSaveAllTable { set; get; }

        /// <summary>
        /// 主键字段（必须传入），
        /// 例1：主键为单字段：new []{"Id"}
        /// 例2：多字段主键：new []{"Name"，"Sex"}
        /// </summary>
        public List<string> PKColumn { get; set; }

        /// <summary>
        /// 分组字段（可不传），将按指定的Groupyby进行匹配存储
        /// 例1：按某个字段进行分组：e=>e.Name
        /// </summary>
        public Func<T, string> GroupFun { set; get; }

        /// <summary>
        /// Pages through the table 1000 rows at a time, sorted by the key columns, until a page
        /// comes back empty. Example: with 2500 rows, pages 1 to 3 return 1000, 1000 and 500, page
        /// 4 is empty, and the method returns 2500 rows.
        /// </summary>
        public List<T> GetFromDB()
        {
            using (var ctx = new DbContextFactory<TContext>())
            {
                // Lazy loading and change detection are turned off because the rows are only read
                // and copied into the cache.
                ctx.GetDBContext().ChangeTracker.LazyLoadingEnabled = false;
                ctx.GetDBContext().ChangeTracker.AutoDetectChangesEnabled = false;
                List<T> ls = new List<T>();
                // The connection is used only for the data source and database name written to the
                // log.
                var con = ctx.GetDBContext().Database.GetDbConnection();
                CrudRepository<T> crudRepo = new CrudRepository<T>(ctx);
                // SortField joins the key columns with commas, for example "Name,Sex"; the tenant
                // filter is added to the same search before the first page is fetched.
                SearchParameters search = new SearchParameters() { PageInfo = { CurrentPage = 1, PageSize = 1000, SortField = String.Join(",", this.PKColumn) } };//获取数据视图时会自动按租户机制进行过滤
                ForceFilterCondition.FilterByTenant<T>(search);
                var tmpls = crudRepo.GetByPage(search).ToList();
                while (tmpls.Count > 0)
                {
                    ls.AddRange(tmpls);
                    search.PageInfo.CurrentPage++;
                    tmpls = crudRepo.GetByPage(search).ToList();
                }
                
                // The log entry includes the whole loaded list serialized as JSON.
                LogEx.LogInfo(
                    $"初始化缓存从{con.DataSource}:{con.Database}获取数据{ls.Count}条,内容{JsonConvert.JsonSerializer(ls)}");
                // Above 10000 rows a warning is raised through ExceptionTool, but the list is
                // still returned.
                if (ls.Count > 10000)
                {
                    ExceptionTool.CreateWarning(typeof(T).FullName + "初始化缓存内容达到了" + ls.Count);
                }
                return ls;
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <param name="obj"></param>
        public TDestination SaveCache(Interface.ICache cache, string cacheKey, T obj)
        {
            // In both branches the returned object is the one that was stored, which
            // GetDataFromCache hands back to its caller.
            if (typeof(T) == typeof(TDestination))
            {
                // Expiry is now plus CacheManager.LongTimeSpan, an absolute time.
                cache.Set(cacheKey, obj, DateTime.Now.Add(CacheManager.LongTimeSpan));
                return obj as TDestination;
            }
            var data = Mapper.Map<T, TDestination>(obj);
            cache.Set(cacheKey, data, DateTime.Now.Add(CacheManager.LongTimeSpan));
            return data;
        }

        /// <summary>
        /// 移除缓存
        /// </summary>
        /// <param name="cache"></param>
        /// <param name="cacheKey"></param>
        public void RemoveCache(Interface.ICache cache, string cacheKey)
        {
            cache.Remove(cacheKey);
        }

        /// <summary>
        /// 保存
        /// </summary>
        /// <param name="cacheKey"></param>
        /// <param name="list"></param>
        public void SaveCache(Interface.ICache cache, string cacheKey, List<T> list)
        {
            // Stores either a List<T> or a List<TDestination>; readers ask for List<TDestination>,
            // which matches in both cases because the first branch runs only when the two types
            // are equal.
            if (typeof(T) == typeof(TDestination))
            {
                cache.Set(cacheKey, list, DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
            else
            {
                var data = Mapper.Map<List<T>, List<TDestination>>(list);
                cache.Set(cacheKey, data, DateTime.Now.Add(CacheManager.LongTimeSpan));
            }
        }

        public TD GetCacheData<TD>(Interface.ICache cache, string s) where TD : class, new()
        {
            return cache.Get<TD>(s);
        }

        /// <summary>
        /// 建立键前缀
        /// </summary>
        /// <returns></returns>
        public String BuildCachePrefix()
        {
            // Prefix is TTPrefix, then "_", then the short type name; a null TTPrefix concatenates
            // as empty, so the prefix then starts with "_".
            return TTPrefix + "_" + Base.GetShortAssemblyQualifiedName(typeof(T));
        }

        /// <summary>
        /// 设置主键列表
        /// </summary>
        /// <param name="list"></param>
        /// <param name="cache"></param>
        public void SetPrimaryKeyList(List<string> list, Interface.ICache cache)
        {
            // Uses the Set overload without an expiry, unlike the data entries that SaveCache
            // writes.
            cache.Set(GetPrimaryKeyCacheKey(), list);
        }

        /// <summary>
        /// 获取主键列表
        /// </summary>
        /// <param name="cache"></param>
        /// <returns></returns>
        public List<string> GetPrimaryKeyList(Interface.ICache cache)
        {
            return cache.Get<List<string>>(GetPrimaryKeyCacheKey());
        }

        /// <summary>
        /// 设置分组主键列表
        /// </summary>
        /// <param name="list"></param>
        /// <param name="cache"></param>
        public void SetGroupKeyList(List<string> list, Interface.ICache cache)
        {
            cache.Set(GetGroupKeyCacheKey(), list);
        }

        /// <summary>
        /// 获取分组主键列表
        /// </summary>
        /// <param name="cache"></param>
        /// <returns></returns>
        public List<string> GetGroupKeyList(Interface.ICache cache)
        {
            return cache.Get<List<string>>(GetGroupKeyCacheKey());
        }

        /// <summary>
        /// 获取分组依赖列表-缓存键
        /// </summary>
        /// <returns></returns>
        private string GetGroupKeyCacheKey()
        {
            // The suffix is appended without a separator, giving the prefix followed by
            // "GROUP_KEY_LIST".
            return BuildCachePrefix() + "GROUP_KEY_LIST";
        }

        /// <summary>
        /// 获取主键列表-缓存键
        /// </summary>
        /// <returns></returns>
        private string GetPrimaryKeyCacheKey()
        {
            return BuildCachePrefix() + "PK_LIST";
        }
    }
}
