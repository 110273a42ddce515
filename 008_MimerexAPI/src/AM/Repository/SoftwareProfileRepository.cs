/*
 * Reads software profiles, assigns a profile and an all-allowed flag to nodes, and reads, deletes
 * and inserts per-node product exceptions in tNodeProduct. Node id lists are joined into one
 * comma-separated string and split on the server by ftCommaListToTableIds, so each batch runs as a
 * single statement. Every method opens its own scope from dbContext and runs on that scope's
 * connection and transaction.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository
{
    class SoftwareProfileRepository : RepositoryBase, ISoftwareProfileRepository
    {
        public SoftwareProfileRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public tSwProfile GetById(int id)
        {
            Log.Trace<int>($"{{Id}}", id);

            string query = "select * from tSwProfile where iSwProfileId = @id";
            using (var connection = dbContext.GetScope())
            {
                // QuerySingleOrDefault yields null when no profile has this id and throws if the
                // query returns more than one row.
                return connection.Connection.QuerySingleOrDefault<tSwProfile>(query, new { id }, connection.Transaction);
            }
        }

        public IEnumerable<tSwProfile> GetAll()
        {
            Log.Trace("");

            using (var connection = dbContext.GetScope())
            {
                return connection.Connection.Query<tSwProfile>("SELECT * FROM tSwProfile", transaction: connection.Transaction);
            }
        }

        /// <summary>
        /// Returns how many nodes were actually changed, which can be fewer than the number of ids
        /// passed.
        /// </summary>
        public int SetProfile(IEnumerable<int> objectIds, int? swProfileId, bool allSwAllowed)
        {
            Log.Trace($"{{ObjectIdsCount}} {{SwProfileId}} {{AllSwAllowed}}", objectIds?.Count() ?? 0, swProfileId, allSwAllowed);

            // The WHERE skips nodes that already hold both values, and ISNULL maps a null profile
            // to 0 so that null and null count as equal. Example: a node with profile null and
            // bSwAllAllowed 0, updated with null and false, is left alone and adds 0 to the count.
            const string query = @"
                        UPDATE tblNode SET liSwProfileId = @profileId, bSwAllAllowed = @allAllowed 
                        WHERE intNodeId in (SELECT id FROM dbo.ftCommaListToTableIds(@ids)) AND (ISNULL(liSwProfileId, 0) != ISNULL(@profileId, 0) OR bSwAllAllowed != @allAllowed)";
            using (var connection = dbContext.GetScope())
            {
                return connection.Connection.Execute(query, new { profileId = swProfileId, allAllowed = allSwAllowed, ids = string.Join(',', objectIds) }, connection.Transaction);
            }
        }

        public IEnumerable<ObjectSoftwareProfileException> GetObjectsExceptions(IEnumerable<int> objectIds)
        {
            Log.Trace<int>($"{{ObjectIdsCount}}", objectIds?.Count() ?? 0);

            // The aliases match the result type's property names so Dapper can map them; the left
            // join keeps exceptions whose product row is missing, with ProductName then null.
            const string query = @"
                        select 
                            np.liNodeId ObjectId,
                            np.liProductId ProductId,
                            np.liSwPresenceId PresenceId,
                            p.FullName ProductName
                        from tNodeProduct np
                            left join tblProduct p on np.liProductId = p.intProductId
                            join dbo.ftCommaListToTableIds(@ids) as l on np.liNodeId = l.id";
            using (var connection = dbContext.GetScope())
            {
                // ToList materializes the rows while the scope is still open.
                return connection.Connection.Query<ObjectSoftwareProfileException>(query, new { ids = string.Join(',', objectIds) }, connection.Transaction).ToList();
            }
        }

        public void RemoveExceptions(IEnumerable<int> objectIds)
        {
            Log.Trace<int>($"{{ObjectIdsCount}}", objectIds?.Count() ?? 0);

            // Deletes every exception row of each listed node, whatever its product.
            const string query = @"
                        delete np 
                        from tNodeProduct np
                            join dbo.ftCommaListToTableIds(@ids) l on np.liNodeId = l.id";
            using (var connection = dbContext.GetScope())
            {
                connection.Connection.Execute(query, new { ids = string.Join(',', objectIds) }, connection.Transaction);
            }
        }

        public void AddExceptions(IEnumerable<tNodeProduct> exceptions)
        {
            Log.Trace<int>("{ExceptionsCount}", exceptions?.Count() ?? 0);

            const string query = @"
                INSERT INTO tNodeProduct (liNodeId, liProductId, liSwPresenceId)
                VALUES (@liNodeId, @liProductId, @liSwPresenceId)";

            using (var connection = dbContext.GetScope())
            {
                // Given a sequence, Dapper runs the insert once per element, binding each
                // element's liNodeId, liProductId and liSwPresenceId properties.
                connection.Connection.Execute(query, exceptions, connection.Transaction);
            }
        }

        /// <summary>
        /// Returns true if there's any computer that uses software profile
        /// </summary>
        public bool IsSwProfileUsedOnAnyComputer()
        {
            // Only active nodes of a computer class count, and only those with a profile set and
            // not flagged as allowing all software; top 1 1 stops at the first match.
            const string query = @"select top 1 1 
from tblNode n
    join tblClass c on c.intClassId=n.lintClassId and c.bComputer=1
where n.IsActive=1
    and n.liSwProfileId is not null
    and n.bSwAllAllowed=0";
            using (var connection = dbContext.GetScope())
            {
                // No row gives the scalar default 0, hence false. The query runs in the scope's
                // transaction.
                return connection.Connection.ExecuteScalar<int>(query, transaction: connection.Transaction) == 1;
            }
        }
    }
}
