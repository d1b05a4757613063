/*
 * Wraps a lazily created EF Core context of type T and saves its changes with one call to Commit,
 * optionally recording an audit trail through Z.EntityFramework.Plus. Commit takes the audit path
 * only when a user is logged in, automatic change detection is on and the audit tool allows it.
 * That path saves with an Audit object, keeps the modified and deleted entries, turns them into
 * AuditData using the configured audit and key columns, and stores them in the same transaction as
 * the save. Both paths reuse a transaction already open on the context or else open and commit
 * their own. Database errors are logged and rethrown as BusinessException or
 * EFConcurrencyException.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Allevik.FrameWorkCore.Audit;
using Allevik.FrameWorkCore.Audit.Model;
using Allevik.FrameWorkCore.CommonModels;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using Allevik.FrameWorkCore.ExceptionEx;
using Allevik.FrameWorkCore.UserSession;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Z.EntityFramework.Plus;
using Allevik.FrameWorkCore.Log;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Allevik.FrameWorkCore.EFEx
{
    public class UnitOfWork<T> : Disposable where T : DbContext
    {
        /// <summary>The _db context factory info: dbcontext</summary>
        private readonly IDbContextFactory _dbContextFactory;

        /// <summary>上下午Context对象</summary>
        private T _dbContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitOfWork&lt;T&gt;"/> class.
        /// </summary>
        /// <param name="dbContextFactory">The db context factory.</param>
        public UnitOfWork(IDbContextFactory dbContextFactory)
        {
            _dbContextFactory = dbContextFactory;
        }

        /// <summary>
        /// Raised only after a save succeeds. Because the event is static on a generic class, every
        /// UnitOfWork of the same T shares one list of handlers.
        /// </summary>
        public static event DbContextComplateEventArgs Complate;

        /// <summary>数据库上下文context</summary>
        public T DataContext
        {
            get
            {
                // The factory is asked once; later reads return the cached context. The cast
                // throws if the factory returns a context of another type.
                return _dbContext ?? (_dbContext = (T)_dbContextFactory.GetDBContext());
            }
        }

        /// <summary>Commits this instance.</summary>
        /// <exception cref="BusinessException"></exception>
        public virtual void Commit()
        {
            try
            {
                // Runs before any save, so whatever it sets on the context applies to both the
                // audited and the plain write paths below.
                MasterSlaveDBManager.ForceSetMaster(DataContext);

                // The audit path needs all three checks to pass. If any one fails, the changes are
                // saved without audit data.
                if (UserContext.IsLogin() && DataContext.ChangeTracker.AutoDetectChangesEnabled && Audit.Tool.CanAudit(DataContext.Database, UserContext.GetLoginUser()))
                {
                    var user = UserContext.GetLoginUser();
                    Z.EntityFramework.Plus.Audit audit = new Z.EntityFramework.Plus.Audit();
                    audit.CreatedBy = user == null ? string.Empty : user.UserID;
                    // Relationship additions, entity additions and soft additions or deletions are
                    // not recorded, so the audit holds only the remaining change kinds.
                    audit.Configuration.IgnoreRelationshipAdded = true;
                    audit.Configuration.IgnoreEntityAdded = true;
                    audit.Configuration.IgnoreEntitySoftAdded = true;
                    audit.Configuration.IgnoreEntitySoftDeleted = true;

                    // If the caller already opened a transaction on this context, the save and the
                    // audit rows join it. Committing is left to the code that opened it.
                    var tran = DataContext.Database.CurrentTransaction;
                    if (tran != null)
                    {
                        DataContext.SaveChanges(audit);

                        // 记录审计日志
                        if (audit?.Entries != null)
                        {
                            // Drops every entry that is neither a modification nor a deletion, so
                            // the audit data below only describes changes to rows that already
                            // existed.
                            audit.Entries = audit.Entries.Where(x => x.State == AuditEntryState.EntityModified || x.State == AuditEntryState.EntityDeleted).ToList();
                            if (audit.Entries.Any())
                            {
                                var auditData = AuditConvertToArgs(DataContext.Database, user, audit);
                                // Written through the same database facade before the transaction
                                // commits, so audit rows and data changes succeed or roll back
                                // together.
                                Audit.Tool.SaveAuditData(DataContext.Database, auditData);
                            }
                        }
                    }
                    else
                    {
                        // No ambient transaction: one is opened at ReadCommitted so that the save
                        // and the audit write form a single unit.
                        using (var transaction = DataContext.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                        {
                            try
                            {
                                DataContext.SaveChanges(audit);

                                // 记录审计日志
                                if (audit?.Entries != null)
                                {
                                    audit.Entries = audit.Entries.Where(x => x.State == AuditEntryState.EntityModified || x.State == AuditEntryState.EntityDeleted).ToList();
                                    if (audit.Entries.Any())
                                    {
                                        var auditData = AuditConvertToArgs(DataContext.Database, user, audit);
                                        Audit.Tool.SaveAuditData(DataContext.Database, auditData);
                                    }
                                }

                                transaction.Commit();
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch (Exception exTran)
                                {
                                    // A failed rollback is only logged. The throw below then
                                    // rethrows the original save error, which is more useful than
                                    // the rollback error.
                                    LogEx.LogError(exTran);
                                }

                                // Rethrown to the outer handlers, which translate it into a
                                // BusinessException or an EFConcurrencyException.
                                throw;
                            }
                        }
                    }

                }
                else
                {
                    var tran = DataContext.Database.CurrentTransaction;
                    if (tran != null)
                    {
                        DataContext.SaveChanges();
                    }
                    else
                    {
                        using (var transaction = DataContext.Database.BeginTransaction(IsolationLevel.ReadCommitted))
                        {
                            try
                            {
                                DataContext.SaveChanges();

                                transaction.Commit();
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    transaction.Rollback();
                                }
                                catch (Exception exTran)
                                {
                                    LogEx.LogError(exTran);
                                }

                                throw;
                            }
                        }
                    }
                }

                if (Complate != null)
                {
                    Complate(this);
                }
            }
            catch (DbUpdateConcurrencyException concurrencyEx)
            {
                var str = new StringBuilder();
                str.Append("系统并发日志：");
                // Details are gathered only when both the inner exception and the entries are
                // present; otherwise only the exception itself is logged.
                if (concurrencyEx.InnerException != null && concurrencyEx.Entries != null)
                {
                    foreach (var item in concurrencyEx.Entries)
                    {
                        str.Append("{");
                        str.Append("Type:" + item.Entity.GetType().Name + ",");
                        str.Append("EntityState:" + item.State.ToString() + ",");
                        str.Append("Propertys:{");
                        var vals = item.CurrentValues;

                        foreach (var pro in vals.Properties)
                        {
                            // Null values are skipped, so the log lists only properties that have
                            // a value.
                            if (vals[pro] != null)
                            {
                                var strVal = vals[pro].ToString();
                                str.AppendFormat("{0}:{1},", pro, strVal);
                            }
                        }
                        str.Append("}}");
                    }
                }
                LogEx.LogError(concurrencyEx);
                // Repairs the built text. For example "{Type:A,...,Propertys:{Id:1,}}{Type:B...}"
                // becomes "{Type:A,...,Propertys:{Id:1}},{Type:B...}", with separators between
                // entries and no trailing commas.
                LogEx.LogError(str.ToString().Replace("}{", "},{").Replace(",}", "}"));
                throw new EFConcurrencyException("数据已经被更改，请重新加载操作");
            }
            catch (DbUpdateException ex1)
            {
                Exception ex = ex1;
                if (ex1.Entries.Any())
                {
                    foreach (var item in ex1.Entries)
                    {
                        LogEx.LogError("Exception EntityName：" + item.Entity.GetType().FullName);
                    }
                }

                // Walks down to the innermost exception and logs each inner one. The database
                // message that is matched below comes from that innermost exception.
                while (ex.InnerException != null)
                {
                    ex = ex.InnerException;
                    LogEx.LogError(ex);
                }
                if (ex != null)
                {
                    if (ex.Message.Contains("QtException"))//存储过程异常
                    {
                        var tip = ex.Message.Replace("QtException", "");
                        // For a SqlException, only the first line of the message is kept as the
                        // user-facing tip.
                        if (ex is System.Data.SqlClient.SqlException && tip?.IndexOf("\r\n") > 0)
                        {
                            tip = tip.Substring(0, tip.IndexOf("\r\n", StringComparison.Ordinal));
                        }
                        throw new BusinessException(tip);
                    }
                    else if (ex.Message.StartsWith("Duplicate entry"))
                    {
                        // For a message such as "Duplicate entry 'abc' for key 'x'", the text
                        // after the first quote is "abc' for key 'x'", and cutting it at the next
                        // quote gives "abc".
                        var newStr = ex.Message.Substring(ex.Message.IndexOf("'") + 1);
                        throw new BusinessException(newStr.Substring(0, newStr.IndexOf("'")) + "数据重复");
                    }
                    else if (ex.Message.StartsWith("Unable to determine the principal end of the"))
                    {
                        // Regex.Match returns the first quoted fragment, quotes included, and its
                        // string value is placed in the message.
                        throw new BusinessException("数据" + Regex.Match(ex.Message, @"'.*?'") + "重复");
                    }
                    else
                    {
                        Regex reg = new Regex(@"违反了 PRIMARY KEY 约束.*?重复键值为 \((?<key>.*?)\)");

                        var match = reg.Match(ex.Message);
                        if (match.Success)
                        {
                            // The pattern has no unnamed groups, so group 1 is the named "key"
                            // group, which holds the duplicate key value.
                            throw new BusinessException(match.Groups[1].Value + "数据重复");
                        }
                        else if (ex.Message.Contains("PK_") && (ex.Message.Contains("PRIMARY KEY") || ex.Message.Contains("违反唯一约束条件")))
                        {
                            throw new BusinessException("数据重复");
                        }
                        else if (ex.Message.Contains("foreign key") || ex.Message.Contains("FOREIGN KEY") || ex.Message.Contains("REFERENCE"))
                        {
                            throw new BusinessException(",有外部数据引用");
                        }
                        else
                        {
                            throw new BusinessException("数据提交出错");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure becomes a generic BusinessException. The original exception is
                // logged only through its simplified message.
                var tip = ExceptionTool.GetSimpleErrorMsgByEFException(ex);
                LogEx.LogError(tip.ToString());
                throw new BusinessException("数据提交出错。");
            }
        }

        /// <summary>释放资源</summary>
        protected override void DisposeCore()
        {
            // Disposes the factory, not the context itself, so the cached context's lifetime
            // depends on the factory.
            if (_dbContextFactory != null)
            {
                _dbContextFactory.Dispose();
            }
        }

        /// <summary>
        /// Returns the lower-cased primary key field names configured for the table. Database and
        /// table names are compared case-insensitively, and the longest names come first. A null
        /// config list yields an empty list.
        /// </summary>
        internal static List<string> GetPrimaryKey(List<AuditConfigResult> results, string dbName, string tableName)
        {
            var args = results?
                .Where(x => x.DbName?.ToLower() == dbName?.ToLower() && x.TableName?.ToLower() == tableName?.ToLower() && x.IsPrimaryKey == 1)
                .OrderByDescending(x => x.FieldName?.Length)
                .ToList();
            var cols = args?.Select(x => x.FieldName?.ToLower()).ToList();
            return cols ?? new List<string>();
        }

        /// <summary>
        /// Joins key values with commas. Each value is taken from the audit property of the same
        /// name (compared in lower case) or, failing that, read from the entity. For example, keys
        /// ["orderno","id"] with values "A1" and 5 give "A1,5". Null values become empty strings,
        /// and no keys gives "".
        /// </summary>
        internal static string GetPrimaryValue(List<string> pks, List<AuditEntryProperty> properties, object entity)
        {
            System.Text.StringBuilder sb = new StringBuilder();
            pks?.ForEach(x =>
            {
                var val = properties?.FirstOrDefault(y => y.PropertyName?.ToLower() == x)?.NewValueFormatted ?? Tool.GetObjectProperty(entity, x);
                sb.AppendFormat("{0},", val ?? string.Empty);
            });
            if (sb.Length > 0)
            {
                // Drops the trailing comma that the loop appends after the last value.
                return sb.ToString(0, sb.Length - 1);
            }
            else
            {
                return sb.ToString();
            }
        }

        /// <summary>
        /// Same case-insensitive match as GetPrimaryKey, but it selects fields flagged for audit,
        /// not key fields.
        /// </summary>
        internal static List<string> GetAuditColumns(List<AuditConfigResult> results, string dbName, string tableName)
        {
            var args = results?.Where(x => x.DbName?.ToLower() == dbName?.ToLower() && x.TableName?.ToLower() == tableName?.ToLower() && x.IsAudit == 1).ToList();
            var cols = args?.Select(x => x.FieldName?.ToLower()).ToList();
            return cols ?? (cols = new List<string>());
        }

        /// <summary>
        /// Returns an empty list when no audit configuration exists for this connection's database
        /// and data source. Otherwise it returns one AuditData per entry that touches an audited
        /// column and really changes a value.
        /// </summary>
        private List<AuditData> AuditConvertToArgs(DatabaseFacade db, DTO_LOGIN_USER_INFO user, Z.EntityFramework.Plus.Audit audit)
        {
            List<AuditData> auditList = null;
            var conn = RelationalDatabaseFacadeExtensions.GetDbConnection(db);
            var dbName = conn.Database;
            var dataSource = conn.DataSource;
            var sysId = Audit.Tool.FindSysIdByDb(dbName, dataSource);
            var transId = LogEx.GetTransactionId();
            var cfgs = Audit.Tool.GetAuditConfig(user, dbName, dataSource);
            if (cfgs.Count == 0) //没有审计配置，直接返回
            {
                return new List<AuditData>();
            }
            //WMS审计统一采用一个DB数据库
            if (sysId.ToLower() == "wms")
            {
                // With dbName null, the config lookups below match only rows whose DbName is null.
                dbName = null;
            }
            auditList = new List<AuditData>();
            audit?.Entries.ForEach(x =>
            {
                var auditColumns = GetAuditColumns(cfgs, dbName, x.EntityTypeName);
                // Finds whether any changed property of this entry is an audited column. If none
                // is, the entry produces no AuditData.
                var prop = x.Properties?.FirstOrDefault(o => auditColumns.Contains(o.PropertyName?.ToLower()));
                //情况一：有审计列 但是没有变动列，表示基本表操作，跳过不处理
                if (auditColumns.Count > 0 && prop != null)
                {
                    var data = new AuditData
                    {
                        TableName = x.EntityTypeName,
                        AuditId = Guid.NewGuid().ToString("N"),
                        IsSql = false,
                        StateName = x.StateName,
                        TransactionId = transId,
                        CreatedDate = DateTime.Now,
                        Ttid = user.TTID,
                        UserId = user.UserID,
                        SysId = sysId,
                        PrimarkKey = GetPrimaryValue(GetPrimaryKey(cfgs, dbName, x.EntityTypeName), x.Properties, x.Entity),
                    };
                    x.Properties?.ForEach(y =>
                    {
                        // Only audited columns become lines. Each line carries the shared AuditId
                        // so that it links back to its header.
                        if (auditColumns.Contains(y.PropertyName?.ToLower()))
                        {
                            var newLine = GetAuditDataLine(y, data.AuditId);
                            if (newLine != null)
                            {
                                data.Properties.Add(newLine);
                            }
                        }
                    });
                    // All() is true for an empty list, so a modified entry whose lines all show
                    // identical formatted old and new values, or that has no lines, is skipped.
                    // Deleted entries are always kept.
                    if ((x.State == AuditEntryState.EntityModified && (data.Properties?.All(o => o.NewValueFormatted == o.OldValueFormatted) ?? true)))
                    {
                        // 修改无变化的日志不记录
                    }
                    else
                    {
                        auditList.Add(data);
                    }
                }

            });

            return auditList;
        }

        private static AuditDataLine GetAuditDataLine(AuditEntryProperty prop, string auditId)
        {
            if (prop == null) return null;
            AuditDataLine line = new AuditDataLine()
            {
                PropertyName = prop.PropertyName,
                NewValueFormatted = prop.NewValueFormatted,
                OldValueFormatted = prop.OldValueFormatted,
                AuditId = auditId,
            };
            // Reformats the values by type. For types it does not recognize, the formatted strings
            // copied from the audit entry stay as they are.
            FormatDataByType(prop, ref line);
            return line;
        }

        /// <summary>
        /// The value types that FormatDataByType can normalize. GetType matches against this list
        /// by simple type name.
        /// </summary>
        private static Type[] _myTypes = new Type[] { typeof(int), typeof(long), typeof(byte), typeof(DateTime), typeof(double), typeof(float), typeof(decimal) };

        private static void FormatDataByType(AuditEntryProperty prop, ref AuditDataLine line)
        {
            try
            {
                // The type is taken from the old value, or from the new value when the old one is
                // null. If both are null, the formatted strings are left unchanged.
                var compType = GetType(prop?.OldValue) ?? GetType(prop?.NewValue);
                if (compType == null) return;
                if (compType == typeof(DateTime))
                {
                    if (prop.OldValue == null)
                    {
                        line.OldValueFormatted = string.Empty;
                    }
                    else
                    {
                        line.OldValueFormatted = string.Format("{0:yyyy/MM/dd HH:mm:ss}", prop.OldValue);
                    }
                    if (prop.NewValue == null)
                    {
                        line.NewValueFormatted = string.Empty;
                    }
                    else
                    {
                        line.NewValueFormatted = string.Format("{0:yyyy/MM/dd HH:mm:ss}", prop.NewValue);
                    }
                }
                if (compType == typeof(decimal) || compType == typeof(double) || compType == typeof(float))
                {
                    if (prop.OldValue == null)
                    {
                        line.OldValueFormatted = string.Empty;
                    }
                    else
                    {
                        // The custom format keeps up to six decimals and at least one integer
                        // digit. For example, 12.5000m gives "12.5", 0.5 gives "0.5", and
                        // 0.1234567 rounds to "0.123457".
                        line.OldValueFormatted = string.Format("{0:#0.######}", prop.OldValue);
                    }
                    if (prop.NewValue == null)
                    {
                        line.NewValueFormatted = string.Empty;
                    }
                    else
                    {
                        line.NewValueFormatted = string.Format("{0:#0.######}", prop.NewValue);
                    }
                }
                if (compType == typeof(int) || compType == typeof(long) || compType == typeof(byte))
                {
                    if (prop.OldValue == null)
                    {
                        line.OldValueFormatted = string.Empty;
                    }
                    else
                    {
                        line.OldValueFormatted = prop.OldValue.ToString();
                    }
                    if (prop.NewValue == null)
                    {
                        line.NewValueFormatted = string.Empty;
                    }
                    else
                    {
                        line.NewValueFormatted = prop.NewValue.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // A formatting failure is logged at info level and does not stop the audit. The
                // line keeps whatever values it had before the failure.
                LogEx.LogInfo(ex.Message);
            }
        }

        /// <summary>
        /// 获取类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static Type GetType(object obj)
        {
            if (obj == null) return null;
            var type = obj.GetType();
            // A generic type other than Nullable<> yields null, so its values are not reformatted.
            if (type.IsGenericType)
            {
                if (type.GetGenericTypeDefinition() == typeof(Nullable<>))
                {
                    type = type.GetGenericArguments().First();
                }
                else
                {
                    return null;
                }
            }
            // Returns null for any type outside _myTypes, such as string or Guid.
            var compType = _myTypes.FirstOrDefault(x => x.Name == type.Name);
            return compType;
        }
    }
}
