/*
 * Looks up approval schemas either by exact name or by id through the base class.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;


namespace Mimerex.API.SD.Repository
{
    internal class ApprovalSchemaRepository : RepositoryBase, IApprovalSchemaRepository
    {
        public ApprovalSchemaRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public int? GetIdByName(string approvalSchemaName)
        {
            Log.Trace(approvalSchemaName);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Returns null when no schema has this exact name. If several schemas share the
                // name, the first row returned wins, because the query sets no order.
                return scope.Connection.QueryFirstOrDefault<int?>(
                    "select iApprovalSchemaId from tApprovalSchema where sApprovalSchema = @approvalSchemaName",
                    new { approvalSchemaName = approvalSchemaName },
                    transaction: scope.Transaction);
            }
        }

        public tApprovalSchema GetById(int schemaId)
        {
            Log.Trace(schemaId);

            return this.Get<tApprovalSchema>(schemaId);
        }
    }
}
