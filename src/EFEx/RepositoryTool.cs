/*
 * Runs raw SQL through a DbContext with a ceiling on the rows each statement may affect, and
 * audits each statement that stays within it. Every public overload goes through
 * WarpTransactionExecuteSql, which opens its own ReadCommitted transaction on the master only when
 * the context has none. Otherwise it runs inside the caller's transaction without committing.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using Allevik.FrameWorkCore.Audit;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using System;

namespace Allevik.FrameWorkCore.EFEx
{
    public class RepositoryTool
    {
        protected DbContext Context;

        public virtual int ExecuteSqlCommand(string sql, params object[] parameters)
        {

            // Without an explicit limit each statement may touch at most 10000 rows.
            return WarpTransactionExecuteSql(Context, new List<string>() { sql }, 10000, parameters);
        }

        public virtual int ExecuteSqlCommand(IEnumerable<string> sqls)
        {
            // The multi-statement overloads run every statement with no parameters.
            return WarpTransactionExecuteSql(Context, sqls, 10000, new object[0]);

        }
        public virtual int ExecuteSqlCommandControlAffectRows(string sql, int affectRows, params object[] parameters)
        {
            return WarpTransactionExecuteSql(Context, new List<string>() { sql }, affectRows, parameters);
        }

        public virtual int ExecuteSqlCommandControlAffectRows(IEnumerable<string> sqls, int affectRows)
        {
            return WarpTransactionExecuteSql(Context, sqls, affectRows, new object[0]);

        }
        /// <summary>
        /// Returns the sum of rows affected, so statements affecting 2 and 5 rows return 7. The
        /// same parameters array is passed to every statement.
        /// </summary>
        protected int WarpTransactionExecuteSql(DbContext Context, IEnumerable<string> sqls, int affectRows, object[] parameters)
        {
            var needOpenTran = Context.Database.CurrentTransaction == null ? true : false;
            var rowCount = 0;
            //如果上下文没有事务，则开启隔离级别为can read committed的事务
            if (needOpenTran)
            {
                // Routes the context to the master before the transaction starts.
                MasterSlaveDBManager.ForceSetMaster(Context);
                using (var tran = Context.Database.BeginTransaction(System.Data.IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        foreach (var sql in sqls)
                        {
                            rowCount = rowCount + CheckAndExecute(Context, sql, affectRows, parameters);
                        }
                        tran.Commit();
                    }
                    catch (Exception)
                    {
                        // A failed rollback is only logged, so the original exception is the one
                        // rethrown.
                        try
                        {

                            tran.Rollback();
                        }
                        catch (Exception ex)
                        {
                            LogEx.LogError(ex);
                        }
                        throw;
                    }

                }

            }
            else
            {
                // The caller's transaction decides commit or rollback, even after a limit breach.
                foreach (var sql in sqls)
                {
                    rowCount = rowCount + CheckAndExecute(Context, sql, affectRows, parameters);
                }

            }
            return rowCount;

        }

        private int CheckAndExecute(DbContext Context, string sql, int affectRows, object[] parameters)
        {

            var currentRowCount = Context.Database.ExecuteSqlRaw(sql, parameters);
            // The check runs after execution, so with affectRows 1 an update of 3 rows has already
            // been applied. Only a rollback of the surrounding transaction undoes it.
            if (currentRowCount > affectRows)
            {
                throw new BusinessException("禁止使用更新影响行数大于" + affectRows + "的SQL");
            }
            // Only statements within the limit are audited.
            SQLAnalyze.AuditSql(sql, Context.Database, parameters);
            return currentRowCount;

        }
    }
}
