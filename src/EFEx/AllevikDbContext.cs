/*
 * Builds an EF Core context whose database connection is resolved in the constructor and then
 * bound to an Oracle, SQL Server or MySQL provider when the context is configured. A subclass
 * either supplies a ready connection through Connection or declares a DeploymentType, and the
 * connection is then looked up by the lowercased class name. Every instance gets lazy-loading
 * proxies and the two command interceptors, whether or not a connection was found.
 */
using Devart.Data.Oracle;
using Microsoft.EntityFrameworkCore;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using Allevik.FrameWorkCore.BaseClass;
using Allevik.FrameWorkCore.Cache;
using Allevik.FrameWorkCore.EFEx.MasterSlave;
using System;
using System.Data.Common;
using Allevik.FrameWorkCore.Log;
using Allevik.FrameWorkCore.ExceptionEx;
namespace Allevik.FrameWorkCore.EFEx
{
    public abstract class AllevikDbContext : DbContext
    {

        /// <summary>
        /// Read from the base constructor, so an override must not depend on state set in the
        /// subclass constructor body.
        /// </summary>
        protected abstract DeploymentType DeploymentType { get; }
        private DbConnection connection;

        protected virtual DbConnection Connection { get; }
        /// <summary>
        /// 配置
        /// </summary>
        /// <param name="optionsBuilder"></param>
        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseLazyLoadingProxies();

            // When no connection was resolved, no provider is configured here.
            if (connection != null)
            {


                if (connection is OracleConnection)
                {
                    // MaxBatchSize(1) sends each save command on its own rather than batched, and
                    // every provider gets the same limit.
                    optionsBuilder.UseOracle(connection, opt => opt.MaxBatchSize(1));
                }
                else if (connection is System.Data.SqlClient.SqlConnection)
                {
                    optionsBuilder.UseSqlServer(connection, opt => opt.MaxBatchSize(1));
                }
                else
                {
                    // Any connection that is neither Oracle nor SQL Server is treated as MySQL,
                    // and AutoDetect contacts the server to read its version.
                    optionsBuilder.UseMySql(connection, ServerVersion.AutoDetect(connection.ConnectionString), opt => opt.MaxBatchSize(1));

                }

            }
            optionsBuilder.AddInterceptors(new Microsoft.EntityFrameworkCore.Diagnostics.IInterceptor[] { new SQLServerNoLockInterceptor() });

            optionsBuilder.AddInterceptors(new Microsoft.EntityFrameworkCore.Diagnostics.IInterceptor[] { new AutoRouteRwCommandInterceptor() });

        }

        public AllevikDbContext()
        {
            if (connection == null)
            {
                connection = Connection;
                if (connection == null)
                {
                    // A context class named OrderDbContext gives the lookup key "orderdbcontext".
                    string key = this.GetType().Name.ToLower();
                    // Deployment types other than Global and Pool leave the connection null.
                    switch (DeploymentType)
                    {
                        case DeploymentType.Global:
                            DbInfo dbinfo = ServerSetting.GlobalDbInfos[key];
                            if (dbinfo == null)
                                throw new Exception(key + "所在的数据库是" + DeploymentType.Global.ToString() + ",但是在appsetting的ConnectionStrings节点中找不到");
                            connection = new ConnectionManager().CreateConection(dbinfo.ConnectionString, dbinfo.ProviderName);
                            break;
                        case DeploymentType.Pool:
                            // The system id chooses which pool lookup is used.
                            if (ServerSetting.Current.SysId.ToLower() == "wms")
                            {
                                connection = ConnectionManagerEx.GetWmsDbConnection(key);
                            }
                            else
                            {
                                connection = ConnectionManagerEx.GetPoolDbConnection(key);

                            }
                            break;
                    }

                }
            }

        }

        /// <summary>
        /// Keeps the given connection and skips the lookup entirely.
        /// </summary>
        public AllevikDbContext(DbConnection dbConection)
        {
            this.connection = dbConection;

        }
    }

}
