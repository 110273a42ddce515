/*
 * Reads and updates software-profile data for nodes with Dapper: profile lookups in tSwProfile,
 * profile assignment on tblNode and per-node product exceptions in tNodeProduct. Each method opens
 * a scope from the injected context and passes the scope's transaction, so its statement joins
 * that transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository.Implementation;

internal class SoftwareProfileRepository : RepositoryBase, ISoftwareProfileRepository
{
    public SoftwareProfileRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public tSwProfile GetById(int id)
    {
        Log.Trace("{Id}", id);

        var sql = "select * from tSwProfile where iSwProfileId = @id";
        using var scope = dbContext.GetScope();
        // Returns null when no profile has this id, and throws if more than one row matches.
        return scope.Connection.QuerySingleOrDefault<tSwProfile>(
            sql,
            new { id },
            scope.Transaction);
    }

    public IEnumerable<tSwProfile> GetAll()
    {
        Log.Trace("");

        using var scope = dbContext.GetScope();
        // Dapper buffers results by default, so all rows are read before the scope is disposed.
        return scope.Connection.Query<tSwProfile>("SELECT * FROM tSwProfile", transaction: scope.Transaction);
    }

    public int SetProfile(IEnumerable<int> objectIds, int? swProfileId, bool allSwAllowed)
    {
        Log.Trace("{ObjectIdsCount} {SwProfileId} {AllSwAllowed}", objectIds?.Count() ?? 0, swProfileId, allSwAllowed);

        using var scope = dbContext.GetScope();
        // The WHERE clause skips nodes that already hold these values, so the returned count
        // covers only changed rows. ISNULL maps null to 0, so a node with no profile is left alone
        // when swProfileId is null and the flag already matches.
        return scope.Connection.Execute(@"
                        UPDATE tblNode SET liSwProfileId = @profileId, bSwAllAllowed = @allAllowed 
                        WHERE intNodeId in @objectIds AND (ISNULL(liSwProfileId, 0) != ISNULL(@profileId, 0) OR bSwAllAllowed != @allAllowed)",
            new { profileId = swProfileId, allAllowed = allSwAllowed, objectIds },
            scope.Transaction);
    }

    public IEnumerable<ObjectSoftwareProfileException> GetObjectsExceptions(IEnumerable<int> objectIds)
    {
        Log.Trace("{ObjectIdsCount}", objectIds?.Count() ?? 0);

        using var scope = dbContext.GetScope();
        // The left join keeps exception rows whose product is missing from tblProduct, with
        // ProductName null. The column aliases match the model's property names.
        return scope.Connection.Query<ObjectSoftwareProfileException>(@"
                        select 
                            np.liNodeId ObjectId,
                            np.liProductId ProductId,
                            np.liSwPresenceId PresenceId,
                            p.FullName ProductName
                        from tNodeProduct np
                        left join tblProduct p on np.liProductId = p.intProductId
                        where np.liNodeId in @objectIds",
            new { objectIds },
            scope.Transaction).ToList();
    }

    public void RemoveExceptions(IEnumerable<int> objectIds)
    {
        Log.Trace("{ObjectIdsCount}", objectIds?.Count() ?? 0);

        using var scope = dbContext.GetScope();
        // Deletes every product row of the listed nodes, whatever its presence value.
        scope.Connection.Execute(@"
                        delete from tNodeProduct where liNodeId in @objectIds",
            new { objectIds },
            scope.Transaction);
    }

    public void AddExceptions(IEnumerable<tNodeProduct> exceptions)
    {
        Log.Trace("{ExceptionsCount}", exceptions?.Count() ?? 0);

        var sql = @"
                INSERT INTO tNodeProduct (liNodeId, liProductId, liSwPresenceId)
                VALUES (@liNodeId, @liProductId, @liSwPresenceId)";

        using var scope = dbContext.GetScope();
        // Given a sequence, Dapper runs the insert once per element and binds each tNodeProduct's
        // properties to the parameters by name.
        scope.Connection.Execute(sql, exceptions, scope.Transaction);
    }
}
