/*
 * Reads, edits and deletes license-use rows in tblLicHistItem and removes ExternalObject rows that
 * no longer have a license-use row pointing at them. Every method opens a scope from the injected
 * context and passes scope.Transaction, so each call runs inside whatever transaction that scope
 * holds. Each method except Edit writes a trace log entry first.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.AM.Repository
{
    internal class LicenseItemRepository(IDbContext dbContext) : RepositoryBase(dbContext), ILicenseItemRepository
    {
        /// <summary>
        /// se vrati jeden objekt pouziti z dane licence (tblLicHistItem). Pokud pouziti nenalezne, tak vraci null
        /// </summary>
        public tblLicHistItem GetById(int licItemId)
        {
            Log.Trace("{LicItemId}", licItemId);
            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Get<tblLicHistItem>(licItemId, scope.Transaction);
            }
        }

        /// <summary>
        /// vraci jedno pouziti pripraveneho balicku pro dany pocitac (ObjectId). Pokud pouziti nenalezne, tak vraci null
        /// </summary>
        public tblLicHistItem GetAssigned(int licId, int objectId, int licItemId = 0)
        {
            Log.Trace("{LicId} {ObjectId} {LicItemId}", licId, objectId, licItemId);
            // With the default licItemId of 0, only a row whose id is 0 is excluded. There is no
            // ORDER BY, so when several rows match, the database decides which one comes back.
            const string sql = @"SELECT *
                            FROM tblLicHistItem
                            WHERE NodeId = @objectId AND lintLicHistId = @licId AND intLicHistItemId<>@licItemId";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.QueryFirstOrDefault<tblLicHistItem>(sql, new { licId, objectId, licItemId }, scope.Transaction);
            }
        }


        /// <summary>
        /// prejme zamena jedno pouziti balicku
        /// </summary>
        public void Move(int licenseItemId, int personId, int objectId, string costCenter)
        {
            Log.Trace("{LicenseItemId} {PersonId} {ObjectId} {CostCenter}", new object[] { licenseItemId, personId, objectId, costCenter });
            // The parameters are bound by name to the stored procedure, which does the transfer
            // itself.
            string sql = @"EXEC spTransferLicence @licenseItemId, @personId, @objectId, @costCenter";

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { licenseItemId, personId, objectId, costCenter }, scope.Transaction);
            }
        }

        public int DeleteAssignment(int licenseItemId)
        {
            Log.Trace("{LicenseItemId}", licenseItemId);
            // The order matters. Links in LicHistItemAssign are cleared first so nothing there
            // still points at the deleted row. ExternalObjectId is read before the DELETE because
            // the row is gone afterwards. The ExternalObject row is deleted only if no other item
            // still references it. The returned count comes from Execute over the whole batch, so
            // it can include rows from the update and the ExternalObject delete.
            const string sql = @"DECLARE @externalObjectId INT;

update LicHistItemAssign set LicHistItemId=null where LicHistItemId = @licenseItemId

SELECT @externalObjectId = ExternalObjectId 
FROM dbo.tblLicHistItem 
WHERE intLicHistItemId = @licenseItemId;

-- Delete from tblLicHistItem
DELETE FROM dbo.tblLicHistItem WHERE intLicHistItemId = @licenseItemId;

-- Delete from ExternalObject only if this ExternalObjectId is not used anywhere else
IF @externalObjectId IS NOT NULL 
   AND NOT EXISTS (
       SELECT 1 
       FROM dbo.tblLicHistItem 
       WHERE ExternalObjectId = @externalObjectId
   )
BEGIN
    DELETE FROM dbo.ExternalObject 
    WHERE Id = @externalObjectId;
END";

            using (var scope = dbContext.GetScope())
                return scope.Connection.Execute(sql, new { licenseItemId }, scope.Transaction);
        }
        /// <summary>
        /// return list of LicHistItem by product directly for device (NodeId) 
        /// </summary>
        public List<tblLicHistItem> GetByProductFromComputer(int objectId, int productId)
        {
            Log.Trace("{ObjectId} {ProductId}", objectId, productId);

            // Only valid licenses are included, and licenses with LicTypeId 4 are left out.
            string sql =
                @"select * from tblLicHistItem lhi
join tblLicHist lh on lhi.lintLicHistId = lh.intLicHistId
where lh.lintProductId = @productId and lhi.NodeId = @objectId
and lh.LicTypeId <> 4 and lh.IsValid = 1";

            using (var scope = dbContext.GetScope())
            {
                return scope.Connection.Query<tblLicHistItem>(sql, new { productId = productId, objectId = objectId }, scope.Transaction).ToList();
            }
        }

        public void Edit(tblLicHistItem assignment)
        {
            using (var scope = dbContext.GetScope())
            {
                // Dapper.Contrib's Update writes every mapped property to the row with the
                // object's key. The caller should pass a fully loaded object, for example one from
                // GetById.
                scope.Connection.Update(assignment, scope.Transaction);
            }
        }

        public void RemoveExternalObjectIfNotUsed(int externalObjectId)
        {
            Log.Trace("{ExternalObjectId}", externalObjectId);

            // The left join with the null check deletes the ExternalObject only when no
            // tblLicHistItem references it. An unknown id deletes nothing and raises no error.
            string sql = @"delete e
from ExternalObject e
	left join tblLicHistItem i on i.ExternalObjectId=e.Id
where e.Id=@externalObjectId
	and i.intLicHistItemId is null";

            using (var scope = dbContext.GetScope())
            {
                scope.Connection.Execute(sql, new { externalObjectId }, scope.Transaction);
            }
        }
    }
}
