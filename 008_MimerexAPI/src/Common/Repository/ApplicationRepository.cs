/*
 * Reads and writes app records: single-row get, insert, update and delete go through the
 * RepositoryBase helpers, while version bumps, duplicate lookup and the certified-app listing run
 * raw SQL through Dapper on the scoped connection and transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    internal class ApplicationRepository(IDbContext dbContext) : RepositoryBase(dbContext), IApplicationRepository
    {
        public void UpdateVersionByScriptId(int scriptId)
        {
            Log.Trace("{ScriptId}", scriptId);
            using var connectionScope = dbContext.GetScope();

            // The increment happens inside the statement, so no prior read is needed; if no script
            // has the given id, the subquery yields NULL and no row is updated.
            connectionScope.Connection.Execute(@"update Apps.App set Version = Version + 1 
 where id = (select top 1 AppId from Apps.Script where id = @scriptId)",
                new { scriptId }, connectionScope.Transaction);
        }

        public App GetById(int id)
        {
            Log.Trace("{Id}", id);

            return Get<App>(id);
        }

        public int Insert(App app)
        {
            return (int)Create(app);
        }

        public void Update(App app)
        {
            Log.Trace("");
            Update<App>(app);
        }

        public void Delete(App app)
        {
            Log.Trace("");

            Delete<App>(app);
        }

        public App GetExistingApp(int? id, Guid? uniqueId, string name)
        {
            Log.Trace("{UniqueId} {Name}", uniqueId, name);

            using var connectionScope = dbContext.GetScope();

            // A row matches on any one of the three values, so the hit may be a different app than
            // the id names; without ORDER BY the row chosen among several is not fixed, and null
            // comes back when nothing matches.
            return connectionScope.Connection
                .QueryFirstOrDefault<App>(
                    "select * from Apps.App where id = @id or UniqueId = @uniqueId or Name = @name",
                    new { id, name, uniqueId }, connectionScope.Transaction);
        }

        public async Task<IEnumerable<App>> GetInstalledCertifiedAppsAsync(CancellationToken cancellationToken = default)
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            // An app counts as certified when at least one of its scripts has a non-null Codesign;
            // EXISTS returns each app once, however many signed scripts it has.
            const string sql = @"
SELECT A.*
FROM Apps.App AS A
WHERE EXISTS (
    SELECT 1
    FROM Apps.Script AS S
    WHERE S.AppId = A.id
      AND S.Codesign IS NOT NULL);";

            return await scope.Connection.QueryAsync<App>(
                new CommandDefinition(sql, transaction: scope.Transaction, cancellationToken: cancellationToken));
        }
    }
}
