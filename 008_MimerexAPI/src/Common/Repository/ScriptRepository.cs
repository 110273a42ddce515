/*
 * Handles script rows: one method deletes all scripts of an app with a parameterized Dapper
 * statement, and the other inserts one script through the base class's Create.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Transactions;

namespace Mimerex.API.Common.Repository
{
    internal class ScriptRepository : RepositoryBase, IScriptRepository
    {
        public ScriptRepository(IDbContext dbContext) : base(dbContext) { }

        public void DeleteScriptsByAppId(int appId)
        {
            Log.Trace("{AppId}", appId);

            using (var scope = dbContext.GetScope())
            {
                string sql = "delete Apps.Script where AppId = @appId";
                // The delete runs on the scope's connection and inside its transaction, so it
                // commits or rolls back with whatever else that scope covers.
                scope.Connection.Execute(sql, new { appId }, scope.Transaction);
            }
        }


        public void Insert(Script script)
        {
            Log.Trace("");
            base.Create(script);
        }

    }
}
