/*
 * Creates one DbContext of type T when the factory is constructed and returns that same instance
 * on every GetDBContext call. The context is disposed together with the factory. Unity uses the
 * ConnectionManager constructor, which reuses the manager's DbConnection when one is set.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.Common;
using Unity;

namespace Allevik.FrameWorkCore.EFEx
{
    public class DbContextFactory<T> : Disposable, IDbContextFactory where T : DbContext, new()
    {
        private DbContext context;

        public DbContextFactory()
        {
            context = new T();
        }

        [InjectionConstructor]
        public DbContextFactory(ConnectionManager connectionManager)
        {
            if (connectionManager.DbConnection != null)
            {
                // T needs a public constructor taking a DbConnection, otherwise Activator throws.
                this.context = (T)Activator.CreateInstance(typeof(T), connectionManager.DbConnection); ;
            }
            else
            {
                context = new T();
            }
        }
        public DbContextFactory(DbConnection dbConection)
        {
            this.context =(T) Activator.CreateInstance(typeof(T), new object[] { dbConection });
        }
        public DbContext GetDBContext()
        {
            return context;
        }

        protected override void DisposeCore()
        {
            context?.Dispose();
        }
    }
}
