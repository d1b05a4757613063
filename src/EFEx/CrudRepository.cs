/*
 * Gives generic data access for one entity type over an EF Core context taken from a factory:
 * paging, key and id lookups, tracking-aware queries, and add, update and delete staged in the
 * change tracker. Paged search combines a QueryModel filter, an optional dynamic LINQ string and
 * Pagination.PageList. When only a total is wanted and every filtered field belongs to the table
 * type named by the entity's ViewOraModelAttribute, it counts that table through reflection
 * instead. Large reads are capped at MaxQueryDataCount rows with a warning. None of these methods
 * saves changes.
 */
using Allevik.FrameWorkCore;
using Allevik.FrameWorkCore.EFEx;
using Allevik.FrameWorkCore.EFEx.DynamicSearch;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using DynamicQueryableExtensions = System.Linq.Dynamic.Core.DynamicQueryableExtensions;
using System.Reflection;
using Allevik.FrameWorkCore.Reflection;
using Allevik.FrameWorkCore.WebUI.AttributeTool;
using Allevik.FrameWorkCore.ExceptionEx;
using System.Text.RegularExpressions;
using Allevik.FrameWorkCore.EFEx.DynamicSearch.Model;

namespace Allevik.FrameWorkCore.EFEx
{
    public class CrudRepository<T> : RepositoryTool where T : class, new()
    {
        /// <summary>
        /// Row cap for GetByQuery's Take, and the threshold for the over-limit warning in both
        /// GetByQuery and the search overload of GetByPage.
        /// </summary>
        private readonly int MaxQueryDataCount = 99999;

        /// <summary>
        /// The context is fetched once here, and every method below works against that same
        /// instance and its change tracker.
        /// </summary>
        public CrudRepository(IDbContextFactory factory)
        {
            Context = factory.GetDBContext();
        }

        /// <summary>
        /// A positive SkipCount wins over the page index, so a caller paging by index must leave
        /// SkipCount at zero.
        /// </summary>
        public IQueryable<T> GetByPage(Expression<Func<T, bool>> exp, PageInfo pageInfo, out int count, bool isGetTotalCount = true)
        {
            return GetByPage(exp, pageInfo.SkipCount > 0 ? pageInfo.SkipCount : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize,
                    pageInfo.SortField, pageInfo.SortDirection, out count, isGetTotalCount);
        }

        public IQueryable<T> GetByPage(Expression<Func<T, bool>> exp, int skipCount, int pageSize, string sort, string dir, out int count, bool isGetTotalCount = true)
        {
            return Pagination<T>.PageList(Context.Set<T>().Where(exp), skipCount, pageSize, sort, dir, out count, isGetTotalCount);
        }

        /// <summary>
        /// Unlike the overloads above, whether the total is counted comes from
        /// pageInfo.IsGetTotalCount rather than a parameter.
        /// </summary>
        public IQueryable<T> GetByPage(IQueryable<T> query, PageInfo pageInfo, out int count)
        {
            return Pagination<T>.PageList(query, pageInfo.SkipCount > 0 ? pageInfo.SkipCount : pageInfo.GetSkipCountByPageIndex(), pageInfo.PageSize,
                    pageInfo.SortField, pageInfo.SortDirection, out count, pageInfo.IsGetTotalCount);
        }

        /// <summary>
        /// Fills searchParameters.PageInfo.TotalCount as a side effect and returns an already
        /// materialised page wrapped as IQueryable, so further operators run in memory.
        /// </summary>
        public IQueryable<T> GetByPage(SearchParameters searchParameters, string sqlwhere = "", bool isNoTracking = false)
        {
            CrudRepositoryBase.CheckSearchParameterLength(searchParameters, sqlwhere);

            //如果是单表，而且只需要总记录数，就走快速计算
            if ((searchParameters.PageInfo.IsGetTotalCount) && (searchParameters.PageInfo.PageSize <= 1))
            {
                var attr = typeof(T).GetCustomAttributeEx<ViewOraModelAttribute>();
                if (attr != null)
                {
                    var oraModelPropInfos = ReflectionTool.GetPropertyInfosFromCache(attr.OraModel);
                    // An empty sqlwhere splits to an empty array, which passes the All check
                    // below, so only the QueryModel fields then decide the quick path.
                    string[] propNames = sqlwhere.Split(new string[] { " And ", " Or ", " AND ", " OR ", " and ", " or " }, StringSplitOptions.RemoveEmptyEntries);
                    propNames = GetPropNameBySqlWhere(propNames);
                    // QueryModel field names are compared case-sensitively, but names taken from
                    // sqlwhere are compared case-insensitively; a null Items list disables the
                    // quick path.
                    var isSingeTable = searchParameters.QueryModel?.Items != null && searchParameters.QueryModel.Items.All(a => oraModelPropInfos.Any(b => b.Name == a.Field)) &&
                                       propNames.All(a => oraModelPropInfos.Any(b => a.ToLower().Equals(b.Name.ToLower())));
                    if (isSingeTable)
                    {
                        // The quick path returns no rows, only the total in PageInfo, which is why
                        // it is limited to requests with PageSize of one or less.
                        GetSingleTableQuickCount(searchParameters, sqlwhere,attr);
                        return new List<T>().AsQueryable();
                    }
                }
            }

            IQueryable<T> query = null;
            if (isNoTracking)
                query = Context.Set<T>().AsNoTracking().Where(searchParameters.QueryModel, "");
            else
                query = Context.Set<T>().Where(searchParameters.QueryModel, "");
            if (!string.IsNullOrEmpty(sqlwhere))
            {
                query = DynamicQueryableExtensions.Where(query, sqlwhere);
            }
            int tempCount = 0;
            var perDataList=GetByPage(query, searchParameters.PageInfo, out tempCount).ToList();
            searchParameters.PageInfo.TotalCount = tempCount;
            // Warns only when the page is full and the page size itself is at least the cap;
            // ordinary small pages never trigger it.
            if (perDataList.Count >= MaxQueryDataCount && perDataList.Count == searchParameters.PageInfo.PageSize)
                ExceptionTool.CreateWarning(typeof(T).FullName + "查询记录数超过了9.9万行, 系统将会出现Bug, 请立即排查");
            return perDataList.AsQueryable();
        }
        /// <summary>
        /// Rewrites the array in place, replacing each condition with the identifier before its
        /// first operator character, e.g. "Status=1" becomes "Status" and "Name.Contains(x)"
        /// becomes "Name". A condition with no match is kept whole. With a space before the
        /// operator, as in "Status = 1", the match is just "=", which gives an empty name that
        /// matches no property.
        /// </summary>
        private string[] GetPropNameBySqlWhere(string[] sqlWhereCondition)
        {
            for(var i=0;i< sqlWhereCondition.Length;i++)
            {
                Match match = Regex.Match(sqlWhereCondition[i], @"[A-Za-z|_]*?[/.|!|=|<|>]");
                if (match.Success)
                {
                    sqlWhereCondition[i] = match.Value.Remove(match.Value.Length - 1);
                }
            }
            return sqlWhereCondition;
        }

        /// <summary>
        /// Repeats the search filters against the mapped table type, which is known only at run
        /// time, so Set, Where and Count are each bound through MakeGenericMethod.
        /// </summary>
        private void GetSingleTableQuickCount(SearchParameters searchParameters, string sqlwhere, ViewOraModelAttribute attr)
        {
            CrudRepositoryBase.CheckSearchParameterLength(searchParameters, sqlwhere);
            //反射运算
            var contextType = Context.GetType();
            // Type.EmptyTypes selects the parameterless Set overload.
            var setMethod = contextType.GetMethod("Set", Type.EmptyTypes).MakeGenericMethod(attr.OraModel);
            dynamic baseData = setMethod.Invoke(Context, null);
            var t = typeof(QueryableExtensions);
            var mi = t.GetMethod("Where").MakeGenericMethod(attr.OraModel);
            // The empty string matches the second argument the typed path passes to Where.
            baseData = mi.Invoke(null, new object[] { baseData, searchParameters.QueryModel, "" });
            if (!string.IsNullOrEmpty(sqlwhere))
            {
                // Single throws if the library exposes no such overload or more than one; the
                // chosen overload takes the source, the predicate string and an argument array,
                // which is passed as null.
                var miWhere = typeof(System.Linq.Dynamic.Core.DynamicQueryableExtensions).GetMethods(BindingFlags.Public | BindingFlags.Static)
                                                                           .Single(m => m.Name == "Where" && m.IsGenericMethodDefinition && m.GetParameters().Any(a=>a.ParameterType.Name== "IQueryable`1")
                                                                           && m.GetParameters().Count()==3)
                                                                           .MakeGenericMethod(attr.OraModel);
                baseData = miWhere.Invoke(null, new object[] { baseData, sqlwhere, null });
            }
            var miCount = typeof(Queryable).GetMethods(BindingFlags.Public | BindingFlags.Static).Single(m => m.Name == "Count" && m.IsGenericMethodDefinition && m.GetParameters().Length == 1)
                                                                        .MakeGenericMethod(attr.OraModel);
            // The boxed count is turned into an int through its text form.
            searchParameters.PageInfo.TotalCount = int.Parse(miCount.Invoke(null, new object[] { baseData }).ToString());
        }

        public virtual T GetByID(params object[] keyValue)
        {
            return Context.Set<T>().Find(keyValue);
        }


        /// <summary>
        /// The selector must be a plain member access such as x =&gt; x.Code; any other shape makes
        /// the cast yield null and the Member access throw. The ids are copied so the caller's list
        /// is not consumed. They are sent in StdIn batches of at most 1000, so 2500 ids run three
        /// queries of 1000, 1000 and 500.
        /// </summary>
        public virtual List<T> GetByIDs(Expression<Func<T, string>> propertyExp,List<string> ids,bool isNoTracking=false)
        {
            List<string> idListTemp = new List<string>(ids.ToArray());
            var propertyName=(propertyExp.Body as MemberExpression).Member.Name;
            List<T> retData = new List<T>();
            while (idListTemp.Count>0)
            {
                var takeCount = (idListTemp.Count >= 1000) ? 1000 : idListTemp.Count;
                QueryModel queryModel = new QueryModel()
                {
                    Items = new List<ConditionItem>()
                    {
                         new ConditionItem(){Field=propertyName,Method=QueryMethod.StdIn,Value=idListTemp.Take(takeCount).ToArray()}
                    }
                };
                idListTemp.RemoveRange(0, takeCount);
                List<T> tempData = new List<T>();
                if (isNoTracking)
                {
                    tempData= Context.Set<T>().AsNoTracking().Where(queryModel, "").ToList();

                }
                else
                {
                    tempData= Context.Set<T>().Where(queryModel, "").ToList();
                }
                retData.AddRange(tempData);
            }
            return retData;
        }

        /// <summary>
        /// Returns null when no row matches.
        /// </summary>
        public virtual T Get(Expression<Func<T, bool>> exp)
        {
            return Context.Set<T>().Where(exp).FirstOrDefault();
        }

        public virtual List<T> GetAll()
        {
            var query = Context.Set<T>().ToList();
            return query;
        }

        /// <summary>
        /// The entries are copied to an array before looping because Reload changes the tracker
        /// being enumerated; only Unchanged entries are refreshed, so pending adds, edits and
        /// deletes are kept.
        /// </summary>
        public virtual void ReloadAll()
        {
            var entries = Context.ChangeTracker.Entries().ToArray();
            foreach (var entry in entries)
            {
                if (entry.State == EntityState.Unchanged)
                    entry.Reload();
            }
        }

        public virtual void Reload(T t)
        {
            Context.Entry(t).Reload();
        }

        /// <summary>
        /// Rows beyond MaxQueryDataCount are silently dropped; hitting the cap exactly raises the
        /// warning.
        /// </summary>
        public virtual List<T> GetByQuery(Expression<Func<T, bool>> exp, bool ignoreCachedChanges = true, bool isNoTracking = false)
        {
            List<T> query = new List<T>();
            if(isNoTracking)
                query = Context.Set<T>().AsNoTracking().Where(exp).Take(this.MaxQueryDataCount).ToList();
            else
                query = Context.Set<T>().Where(exp).Take(this.MaxQueryDataCount).ToList();
            if (query.Count == this.MaxQueryDataCount)
                ExceptionTool.CreateWarning(typeof(T).FullName + "查询记录数超过了9.9万行, 系统将会出现Bug, 请立即排查");
            // With ignoreCachedChanges false, the result is adjusted in memory to match the
            // tracker: entities marked Deleted are removed, and entities marked Added that satisfy
            // exp are appended. Union also drops duplicate references.
            if (!ignoreCachedChanges)
            {
                var deletedEntities = Context.ChangeTracker.Entries<T>().Where(x => x.State == EntityState.Deleted).Select(x => x.Entity).ToList();
                var query2 = query.AsQueryable().Except(Context.ChangeTracker.Entries<T>().Where(x => x.State == EntityState.Deleted).Select(x => x.Entity));
                query2 = query2.Union(Context.ChangeTracker.Entries<T>().Where(x => x.State == EntityState.Added).Select(x => x.Entity).AsQueryable().Where(exp));
                query = query2.ToList();
            }
            return query.ToList();
        }

        public virtual IQueryable<T> GetQueryableByQuery(Expression<Func<T, bool>> exp)
        {
            return Context.Set<T>().Where(exp);
        }

        /// <summary>
        /// Only marks the entity as Added; nothing reaches the database until the context saves.
        /// </summary>
        public virtual void Insert(T entity)
        {
            Context.Set<T>().Add(entity);
        }

        public void BatchInsert(T[] entites)
        {
            Context.Set<T>().AddRange(entites);
        }

        public virtual void Update(T entity)
        {
            // With auto detect on, tracked changes are picked up at save time, so nothing is done
            // here. With it off, or for a detached entity, the entity is attached and marked
            // wholly modified.
            if (!Context.ChangeTracker.AutoDetectChangesEnabled
                || Context.Entry(entity).State == EntityState.Detached)
            {
                Context.Set<T>().Attach(entity);
                Context.Entry(entity).State = EntityState.Modified;
            }
        }

        public virtual void Delete(T entity)
        {
            Context.Set<T>().Remove(entity);
        }

        /// <summary>
        /// Loads every matching row into memory first, since EF needs tracked instances to mark
        /// them Deleted.
        /// </summary>
        public virtual void BatchDelete(Expression<Func<T, bool>> exp)
        {
            IEnumerable<T> entities = Context.Set<T>().Where(exp).ToList();
            Context.Set<T>().RemoveRange(entities);
        }

        public virtual void Delete(Expression<Func<T, bool>> exp)
        {
            // The query runs when RemoveRange enumerates it.
            IEnumerable<T> entities = Context.Set<T>().Where(exp).AsEnumerable();
            Context.Set<T>().RemoveRange(entities);
        }

        /// <summary>
        /// Find checks already tracked entities before querying; an unknown key does nothing.
        /// </summary>
        public virtual void Delete(params object[] keyValue)
        {
            var entity = Context.Set<T>().Find(keyValue);
            if (entity != null)
            {
                Context.Set<T>().Remove(entity);
            }
        }

        /// <summary>
        /// Runs through Dapper on the context's own connection, mapping columns to T by name; the
        /// results are not tracked by the context.
        /// </summary>
        public virtual List<T> SqlQuery(string sql, object parameter = null)
        {
            return Context.Database.GetDbConnection().Query<T>(sql, parameter).ToList();
        }

        public string GetDbPrefix()
        {
            return DatabaseTool.GetDbPrefix(Context);
        }


    }
}
