/*
 * Generic Entity Framework Core repository over the context taken from an IDbContextFactory. It
 * reads entities by key, by expression, by a dynamic QueryModel plus an optional Dynamic LINQ
 * string, or by raw SQL through Dapper. Inserts, updates and deletes are only staged in the change
 * tracker and are never saved here. The SearchParameters overload of GetByPage fills
 * PageInfo.TotalCount and returns rows already loaded into memory. For count-only requests on a
 * type marked with ViewOraModelAttribute, it may instead count against the mapped table by
 * reflection and return no rows. Size guards log or warn on very large conditions or results, but
 * the query still runs.
 */
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;
using Allevik.FrameWorkCore.ExceptionEx;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using System.Reflection;
using System.Linq.Dynamic.Core;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.Utility;
using System.Text.RegularExpressions;
using System.Data.Common;
using Dapper;

namespace Allevik.FrameWorkCore.EFEx
{
    public class CrudRepositoryBase : RepositoryTool
    {
        /// <summary>
        /// Row cap: GetByQuery takes at most this many rows, and reaching it raises a warning
        /// through ExceptionTool.
        /// </summary>
        int MaxQueryDataCount = 99999; //查询最大行数
        public CrudRepositoryBase(IDbContextFactory factory)
        {
            // With DbContextFactory<T> this is the single context the factory holds, so every
            // repository built from the same factory shares its change tracker and is affected
            // when the factory disposes it.
            Context = factory.GetDBContext();
        }

        #region Query

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="exp">The exp.</param>
        /// <param name="pageInfo"></param>
        /// <param name="count">The count.</param>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        public virtual IQueryable<T> GetByPage<T>(Expression<Func<T, bool>> exp, PageInfo pageInfo, out int count, bool isGetTotalCount = true)
            where T : class, new()
        {
            // A positive SkipCount wins over the page index; only when it is 0 or less is the skip
            // derived from the page index. Unlike the IQueryable overload, the total-count flag
            // comes from the argument, not from pageInfo.IsGetTotalCount.
            return GetByPage<T>(exp, pageInfo.SkipCount > 0 ? pageInfo.SkipCount
                : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize, pageInfo.SortField,
                pageInfo.SortDirection, out count, isGetTotalCount);
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="exp">The exp.</param>
        /// <param name="skipCount">The skip count.</param>
        /// <param name="pageSize">Size of the page.</param>
        /// <param name="sort">The sort.</param>
        /// <param name="dir">The dir.</param>
        /// <param name="count">The count.</param>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        public virtual IQueryable<T> GetByPage<T>(Expression<Func<T, bool>> exp, int skipCount,
            int pageSize, string sort, string dir, out int count, bool isGetTotalCount = true)
            where T : class, new()
        {
            // The filter is applied to the whole DbSet, and the result is handed to
            // Pagination<T>.PageList together with the sort and paging values.
            return Pagination<T>.PageList(Context.Set<T>().Where(exp), skipCount, pageSize, sort, dir, out count, isGetTotalCount);
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="query"></param>
        /// <param name="pageInfo"></param>
        /// <param name="count"></param>
        /// <returns>IQueryable&lt;T&gt;.</returns>
        public virtual IQueryable<T> GetByPage<T>(IQueryable<T> query, PageInfo pageInfo, out int count)
            where T : class, new()
        {
            // Takes an already composed query, so callers can add joins or includes before paging;
            // here the count flag is read from pageInfo.
            return Pagination<T>.PageList(query, pageInfo.SkipCount > 0 ? pageInfo.SkipCount
                : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize, pageInfo.SortField,
                pageInfo.SortDirection, out count, pageInfo.IsGetTotalCount);
        }

        /// <summary>
        /// 分页查询
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="searchParameters"></param>
        /// <returns></returns>
        public virtual IQueryable<T> GetByPage<T>(SearchParameters searchParameters, string sqlwhere = "",
            bool isNoTracking = false) where T : class, new()
        {
            // Only logs when the conditions are very large; the query still runs.
            CheckSearchParameterLength(searchParameters, sqlwhere);
            //是固定的 主表+SqlWhere, 并且 ISGetTotalCount=ture 可以优化 
            //1 判断出查的是固定的1张表{0}+SearchParameters中Field等于ModelPropName
            if (searchParameters.PageInfo.IsGetTotalCount
                && searchParameters.PageInfo.PageSize <= 1)// 行数大于1,跳过优化
            {
                var attr = ReflectionTool.GetCustomAttributeEx<ViewOraModelAttribute>(typeof(T));
                if (attr != null)
                {
                    var oraModelPropInfos = ReflectionTool.GetPropertyInfosFromCache(attr.OraModel);
                    // Breaks sqlwhere into single conditions at And/Or in three casings, so
                    // "Code='A' and Age>3" gives "Code='A'" and "Age>3". An empty sqlwhere yields
                    // an empty array, which lets the All check below pass.
                    var sqlWhereCondition = sqlwhere.Split(new string[] { " And ", " Or ", " AND ", " OR ", " and ", " or " }, StringSplitOptions.RemoveEmptyEntries);
                    sqlWhereCondition = GetPropNameBySqlWhere(sqlWhereCondition);
                    // QueryModel fields must match OraModel property names exactly, while sqlwhere
                    // names are compared case-insensitively; an empty Items list passes, but a
                    // null one skips the shortcut.
                    if ((searchParameters.QueryModel?.Items != null &&
                        searchParameters.QueryModel.Items.All(a => oraModelPropInfos.Any(b => b.Name == a.Field)) &&
                        sqlWhereCondition.All(a => oraModelPropInfos.Any(b => a.ToLower().Equals(b.Name.ToLower()))))) //说明只有1张表,到这里完成查询了
                    {
                        GetSingleTableQuickCount(searchParameters, sqlwhere, attr);
                        // Callers on this path get their answer only from
                        // searchParameters.PageInfo.TotalCount.
                        return new List<T>().AsQueryable();//返回空值
                    }
                }
            }
            //2 通用数据查询
            IQueryable<T> query = null;
            // Filters by the QueryModel through the DynamicSearch Where extension; AsNoTracking
            // keeps the loaded rows out of the change tracker.
            if (isNoTracking)
                query = Context.Set<T>().AsNoTracking().Where(searchParameters.QueryModel);
            else
                query = Context.Set<T>().Where(searchParameters.QueryModel);
            if (!string.IsNullOrEmpty(sqlwhere))
                query = query.Where(sqlwhere);

            var count = 0;
            var pageQuery = GetByPage(query, searchParameters.PageInfo, out count);
            // Writes the count back into the caller's PageInfo, so the passed SearchParameters
            // object is changed.
            searchParameters.PageInfo.TotalCount = count;
            // Materialises the page here; the returned IQueryable wraps an in-memory list, so
            // anything composed on it afterwards runs in memory, not in the database.
            List<T> data = pageQuery.ToList();

            // Warns only when the page was full and held at least MaxQueryDataCount rows, which
            // needs a page size of 99999 or more.
            if (data.Count >= MaxQueryDataCount && data.Count == searchParameters.PageInfo.PageSize)
            {
                ExceptionTool.CreateWarning($"{typeof(T).FullName}查询记录数超过了9.9万行, 系统将会出现Bug, 请立即排查");
            }
            return data.AsQueryable();
        }

        /// <summary>
        /// 查表时,根据Sqlwhere条件,移除后面的操作符,获取属性
        /// </summary>
        /// <param name="sqlWhereCondition"></param>
        /// <returns></returns>
        private string[] GetPropNameBySqlWhere(string[] sqlWhereCondition)
        {
            for (int i = 0; i < sqlWhereCondition.Length; i++)
            {
                // Takes the leftmost run of letters, underscores or pipes ending in one of / . | !
                // = < >, then drops that last character: "Age>=3" matches "Age>" and becomes
                // "Age", and "Dept.Name='x'" becomes "Dept". In "Age = 3" the match is "=" alone,
                // which becomes an empty string, matches no property and so skips the shortcut.
                Match match = Regex.Match(sqlWhereCondition[i], @"[A-Za-z|_]*?[/.|!|=|<|>]");
                if (match.Success)
                {
                    // Overwrites the array in place; a condition with no match stays whole and
                    // then has to equal a property name by itself.
                    sqlWhereCondition[i] = match.Value.Remove(match.Value.Length - 1);
                }
            }
            return sqlWhereCondition;
        }

        //1 查1张表,通过创建一个新的dynamic的Expression表达式,进行调用系统扩展函数Count
        private void GetSingleTableQuickCount(SearchParameters searchParameters, string sqlwhere, ViewOraModelAttribute attr)
        {
            CheckSearchParameterLength(searchParameters, sqlwhere);
            Type t = Context.GetType();
            // Picks the parameterless DbContext.Set method so it can be closed over the OraModel
            // type, which is only known at run time.
            var setMethod = t.GetMethod("Set", new Type[] { });
            var setRes = setMethod.MakeGenericMethod(attr.OraModel);
            dynamic resQuery = setRes.Invoke(Context, null);//Set方法执行完毕,返回DbSet<T>
            Type whereT = typeof(Allevik.FrameWorkCore.EFEx.DynamicSearch.QueryableExtensions);
            // Applies the same QueryModel to the mapped table through the DynamicSearch Where,
            // passing an empty string as its third argument.
            MethodInfo whereRef = whereT.GetMethod("Where").MakeGenericMethod(attr.OraModel);
            resQuery = whereRef.Invoke(null, new object[] { resQuery, searchParameters.QueryModel, "" });

            if (!string.IsNullOrEmpty(sqlwhere))
            {
                // Finds the generic three-parameter Dynamic LINQ Where on IQueryable<T>, which
                // takes the predicate string and an argument array. Single throws if none or
                // several overloads match, and the array is passed as null.
                var resWhere = (from m in typeof(System.Linq.Dynamic.Core.DynamicQueryableExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static)
                                where m.Name == "Where"
                                && m.IsGenericMethodDefinition
                                && m.GetParameters().Any(a => a.ParameterType.Name == "IQueryable`1")
                                && m.GetParameters().Count() == 3
                                select m).Single().MakeGenericMethod(attr.OraModel);
                resQuery = resWhere.Invoke(null, new object[] { resQuery, sqlwhere, null });
            }
            // Selects Queryable.Count<T> without a predicate, so the count is made by the query
            // provider over the filtered table.
            var countMethod = (from m in typeof(System.Linq.Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static)
                               where m.Name == "Count"
                               && m.IsGenericMethodDefinition
                               && m.GetParameters().Length == 1
                               select m).Single();
            var countRef = countMethod.MakeGenericMethod(attr.OraModel);
            // Invoke returns the count boxed as object, so it is converted to int through its
            // string form.
            int count = int.Parse(countRef.Invoke(null, new object[] { resQuery }).ToString());
            searchParameters.PageInfo.TotalCount = count;
        }

        /// <summary>
        /// Gets the by id.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="keyValue">The key value.</param>
        /// <returns>T.</returns>
        public virtual T GetByID<T>(params object[] keyValue) where T : class, new()
        {
            // Find returns an already tracked instance without querying. Key values must follow
            // the order of the key properties, and a missing key yields null.
            return Context.Set<T>().Find(keyValue);
        }
        public virtual List<T> GetByIDs<T>(Expression<Func<T, string>> propertyExp, List<string> ids, bool isNoTracking = false) where T : class, new()
        {
            // Copies the IDs so the RemoveRange below does not consume the caller's list.
            List<string> parentIDsParam = new List<string>(ids.ToArray());
            // propertyExp must be a direct member access such as x => x.Code; the member name
            // becomes the filter field.
            string pkName = (propertyExp.Body as MemberExpression).Member.Name;
            List<T> result = new List<T>();
            while (parentIDsParam.Count > 0)
            {
                // Queries in chunks of at most 1000 IDs per StdIn condition, so 2500 IDs give
                // three queries of 1000, 1000 and 500. An empty list runs no query and returns an
                // empty list. An ID repeated across chunks is looked up in each chunk.
                var cnt = parentIDsParam.Count >= 1000 ? 1000 : parentIDsParam.Count;
                var queryModel = new QueryModel { Items = new List<ConditionItem>() { new ConditionItem { Field = pkName, Method = QueryMethod.StdIn, Value = parentIDsParam.Take(cnt).ToArray() } } };
                parentIDsParam.RemoveRange(0, cnt);
                List<T> entities = new List<T>();
                if (isNoTracking)
                    entities = Context.Set<T>().AsNoTracking().Where(queryModel).ToList();
                else
                    entities = Context.Set<T>().Where(queryModel).ToList();

                result.AddRange(entities);
            }
            return result;
        }

        /// <summary>
        /// Gets the specified exp.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="exp">The exp.</param>
        /// <returns>T.</returns>
        public virtual T Get<T>(Expression<Func<T, bool>> exp) where T : class, new()
        {
            // Returns the first row the database yields for the filter, or null when nothing
            // matches.
            return Context.Set<T>().Where(exp).FirstOrDefault();
        }

        /// <summary>
        /// 将所有状态为Unchanged的实体从数据库reload
        /// </summary>
        public virtual void ReloadAll()
        {
            // Only Unchanged entries are refreshed, so pending Added, Modified and Deleted changes
            // are kept; each Reload issues its own query.
            List<EntityEntry> unchangedEntries = Context.ChangeTracker.Entries()
                    .Where(e => e.State == EntityState.Unchanged)
                    .ToList();
            foreach (EntityEntry item in unchangedEntries)
            {
                item.Reload();
            }
        }

        /// <summary>
        /// 强制从重新数据库获取最新记录覆盖实体属性
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="t">The t.</param>
        public virtual void Reload<T>(T t) where T : class, new()
        {
            // Overwrites the entity's values with the current database row, discarding its unsaved
            // changes.
            Context.Entry(t).Reload();
        }

        /// <summary>
        /// Gets all.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <returns>List&lt;T&gt;.</returns>
        public virtual List<T> GetAll<T>() where T : class, new()
        {
            // Loads the whole table with tracking and without the row cap.
            return Context.Set<T>().ToList();
        }

        /// <summary>  
        /// 通过查询条件获取集合  
        /// </summary>  
        /// <param name="exp">查询条件表达式</param>  
        /// <returns></returns>  
        public virtual List<T> GetByQuery<T>(Expression<Func<T, bool>> exp, bool ignoreCachedChanges = true, bool isNoTracking = false) where T : class, new()
        {
            List<T> list = new List<T>();
            // Both paths cap the result at MaxQueryDataCount rows.
            if (isNoTracking)
                list = Context.Set<T>().AsNoTracking().Where(exp).Take(MaxQueryDataCount).ToList();
            else
                list = Context.Set<T>().Where(exp).Take(MaxQueryDataCount).ToList();

            // Reaching the cap exactly means rows may have been cut off, so a warning is raised.
            if (list.Count == MaxQueryDataCount)
            {
                ExceptionTool.CreateWarning($"{typeof(T).FullName}查询记录数超过了9.9万行, 系统将会出现Bug, 请立即排查");
            }

            // Merges pending changes in memory: tracked Deleted entities of T are removed and
            // every tracked Added entity of T is appended, whether or not it satisfies exp. Except
            // and Union compare by the entities' equality, which is reference equality unless
            // overridden, and Union also drops duplicates.
            if (!ignoreCachedChanges) //我们希望查到已经修改的,但未保存的数据
            {
                IQueryable<T> tmpList = list.AsQueryable().Except(Context.ChangeTracker.Entries<T>()
                .Where(x => x.State == EntityState.Deleted).Select(x => x.Entity));
                tmpList = tmpList.Union(Context.ChangeTracker.Entries<T>().Where(x => x.State == EntityState.Added).Select(x => x.Entity));
                list = tmpList.ToList();
            }
            return list.ToList();
        }

        /// <summary>
        /// Gets the queryable by query.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="exp">The exp.</param>
        /// <returns>iQueryable&lt;T&gt;.</returns>
        public virtual IQueryable<T> GetQueryableByQuery<T>(Expression<Func<T, bool>> exp) where T : class, new()
        {
            return Context.Set<T>().Where(exp);
        }

        #endregion

        #region Insert

        /// <summary>
        /// Inserts the specified entity.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="entity">The entity.</param>
        public virtual void Insert<T>(T entity) where T : class, new()
        {
            // Only stages the entity as Added; it is written when the context is saved.
            Context.Set<T>().Add(entity);
        }

        /// <summary>
        /// 批量插入
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="entites"></param>
        public void BatchInsert<T>(T[] entites) where T : class, new()
        {
            Context.Set<T>().AddRange(entites);
        }

        #endregion

        #region Update

        /// <summary>
        /// Updates the specified entity.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="entity">The entity.</param>
        public virtual void Update<T>(T entity) where T : class, new()
        {
            // With automatic change detection on, tracked entities are picked up at save and
            // nothing is done here. With it off, or for a detached entity, the entity is attached
            // and marked Modified so every column is written.
            if (!Context.ChangeTracker.AutoDetectChangesEnabled
                || Context.Entry<T>(entity).State == EntityState.Detached)
            {
                // Attach throws if another instance with the same key is already tracked.
                Context.Set<T>().Attach(entity);
                Context.Entry<T>(entity).State = EntityState.Modified;
            }
        }

        #endregion

        #region Delete

        /// <summary>
        /// Deletes the specified entity.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="entity">The entity.</param>
        public virtual void Delete<T>(T entity) where T : class, new()
        {
            Context.Set<T>().Remove(entity);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp"></param>
        /// <returns></returns>
        public virtual void BatchDelete<T>(Expression<Func<T, bool>> exp) where T : class, new()
        {
            // Loads every matching entity into the tracker first, because RemoveRange needs
            // instances; each becomes a Deleted entry removed on save.
            IEnumerable<T> result = Context.Set<T>().Where(exp).ToList();
            Context.Set<T>().RemoveRange(result);
        }

        /// <summary>
        /// 批量删除
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="exp"></param>
        /// <returns></returns>
        public virtual void Delete<T>(Expression<Func<T, bool>> exp) where T : class, new()
        {
            // The query is not materialised here; RemoveRange enumerates it, which runs the
            // database query at this point.
            IEnumerable<T> result = Context.Set<T>().Where(exp);
            Context.Set<T>().RemoveRange(result);
        }

        /// <summary>
        /// Deletes the specified key value.
        /// </summary>
        /// <typeparam name="T">The type of the t.</typeparam>
        /// <param name="keyValue">The key value.</param>
        public virtual void Delete<T>(params object[] keyValue) where T : class, new()
        {
            // A key that finds nothing is ignored rather than raising an error.
            T entity = Context.Set<T>().Find(keyValue);
            if (entity != null)
            {
                Context.Set<T>().Remove(entity);
            }
        }

        #endregion
        #region 通过sql语句 查询操作


        public virtual List<T> SqlQuery<T>(string sql, object parameter = null) where T : class, new()
        {
            // Runs the SQL through Dapper on the context's own connection, outside the change
            // tracker. The rows come back untracked, and unsaved changes in the context are not
            // seen by the query. parameter supplies the named values used in the SQL.
            List<T> res = Context.Database.GetDbConnection().Query<T>(sql, parameter).ToList();
            return res;
        }
        #endregion        
        public static void CheckSearchParameterLength(SearchParameters searchParameters, string sqlwhere)
        {
            // Only logs; neither limit stops the caller. A null searchParameters, QueryModel or
            // Items does not count as over 500.
            if (searchParameters?.QueryModel?.Items?.Count > 500)
            {
                LogEx.LogError("警告: SearchParameter 长度大于500,Lamda 表达式可能会堆栈溢出:" + searchParameters.ToJson());
            }
            if (sqlwhere != null && sqlwhere.Length > 1000)
            {
                // Logs only the first 500 characters of the over-long condition.
                LogEx.LogError("警告: sqlwhere 长度大于1000,Lamda 表达式可能会堆栈溢出:" + sqlwhere.Substring(0, 500));
            }
        }

        public string GetDbPrefix()
        {
            // Delegates to DatabaseTool using this repository's context.
            return DatabaseTool.GetDbPrefix(this.Context);
        }
    }
}
