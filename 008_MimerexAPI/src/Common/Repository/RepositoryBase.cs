/*
 * Gives repositories a logger and generic create, read, update and delete helpers over
 * Dapper.Contrib. Each helper logs the entity type at trace level, takes a scope from the injected
 * IDbContext for that one call, and runs on the scope's connection and transaction. The scope is
 * disposed when the call returns.
 */
using System;

using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Repository.Interfaces;


namespace Mimerex.API.Common.Repository
{
    internal abstract class RepositoryBase
    {
        protected readonly IDbContext dbContext;
        protected readonly NLog.ILogger Log;

        protected RepositoryBase(IDbContext dbContext)
        {
            // GetType() yields the derived repository, so log lines carry its class name rather
            // than RepositoryBase.
            Log = LogUtils.GetLoggerForClass(GetType());
            // A missing context fails here at construction, not at the first query.
            this.dbContext = dbContext ?? throw new ArgumentNullException(nameof(dbContext));
            Log.Trace("Repository created");
        }

        protected long Create<T>(T entity) where T : class
        {
            Log.Trace("{Typeof}", typeof(T));

            using (var c = dbContext.GetScope()) {
                // Dapper.Contrib's Insert returns the new row's key as a long, which Create passes
                // on.
                return c.Connection.Insert(entity, c.Transaction);
            }
        }
        
        protected async System.Threading.Tasks.Task<long> CreateAsync<T>(T entity) where T : class
        {
            Log.Trace("{Typeof}", typeof(T));

            // The await sits inside the using, so the scope outlives the insert and is disposed
            // only after it completes.
            using (var c = dbContext.GetScope()) {
                return await c.Connection.InsertAsync(entity, c.Transaction);
            }
        }

        protected T Get<T>(int entityId) where T : class
        {
            Log.Trace("{Typeof}", typeof(T));

            using (var c = dbContext.GetScope())
            {
                return c.Connection.Get<T>(entityId, c.Transaction);
            }
        }

        protected bool Update<T>(T entity) where T : class
        {
            Log.Trace("{Typeof}", typeof(T));

            using (var c = dbContext.GetScope())
            {
                return c.Connection.Update(entity, c.Transaction);
            }
        }
        
        protected async System.Threading.Tasks.Task<bool> UpdateAsync<T>(T entity) where T : class
        {
            Log.Trace("{Typeof}", typeof(T));

            using (var c = dbContext.GetScope())
            {
                return await c.Connection.UpdateAsync(entity, c.Transaction);
            }
        }

        protected bool Delete<T>(T entity) where T : class
        {
            Log.Trace("{Typeof}", typeof(T));

            using (var c = dbContext.GetScope())
            {
                return c.Connection.Delete(entity, c.Transaction);
            }
        }
    }
}
