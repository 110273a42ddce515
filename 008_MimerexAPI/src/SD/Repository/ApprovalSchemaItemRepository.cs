/*
 * Reads approval-schema steps in the context of a ticket's approval. The methods check that a step
 * belongs to the schema of the ticket's approval, load a step's settings, and find the first
 * eligible step of a schema or the next eligible step after an approved item. Steps are ranked by
 * iApprovalSchemaItemOrder. A step tied to a role is eligible only when some member of that role
 * may act on the ticket. When OnlyRequesterOrHisManager is set, that member must be the ticket
 * user or that user's manager in PersonManager.
 */
using Dapper;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using System;
using Mimerex.API.Common.Model;

namespace Mimerex.API.SD.Repository
{
    internal class ApprovalSchemaItemRepository : RepositoryBase, IApprovalSchemaItemRepository
    {
        public ApprovalSchemaItemRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public int GetItemIdForTicket(int ticketId, int schemaItemId)
        {
            Log.Trace("{TicketId} {SchemaItemId}", ticketId, schemaItemId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // Joins the ticket through its approval to the schema that approval uses. The
                // given item id comes back only if it is a step of that schema.
                string query = @"SELECT ASI2.iApprovalSchemaItemId FROM tHdTicket
                            JOIN tHdTicketApproval A ON A.iHdTicketApprovalId = ApprovalId
						    JOIN tApprovalSchemaItem ASI2 ON ASI2.liApprovalSchemaItemApprovalSchemaId = A.liHdTicketApprovalApprovalSchemaId
						    WHERE ASI2.iApprovalSchemaItemId = @nextStep AND iHdTicketId = @iHdTicketId";
                // ExecuteScalar yields null when no row matches, and as int? with ?? default turns
                // that into 0. So 0 means the item is not in the ticket's schema or the ticket has
                // no approval.
                return (scope.Connection.ExecuteScalar(query, new { iHdTicketId = ticketId, nextStep = schemaItemId }, transaction: scope.Transaction)) as int? ?? default;
            }
        }

        public ApprovalSchemaStepModel? GetStep(int ticketId, int approvalSchemaItemId, DateTime? approvedTime)
        {
            Log.Trace("{TicketId} {ApprovalSchemaItemId} {ApprovedTime}", ticketId, approvalSchemaItemId, approvedTime);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // The step is picked by its own id, and the schema comes from that step. The
                // ticket only has to exist and have an approval row. If any of these is missing
                // there is no row, and the method returns null.
                string query = @"
                        SELECT
                            tHdTicket.ApprovalId AS TicketApprovalId,
                            tApprovalSchemaItem.nExpirationHours AS ExpirationHours,
                            tApprovalSchemaItem.AutoApproveByRequester,
                            tApprovalSchemaItem.AuthorityRequester,
                            tApprovalSchema.AutoApproveStepsSameApprover,
                            tApprovalSchemaItem.bApprovalSchemaItemAuthorityManagerOfUser,
                            tApprovalSchemaItem.bApprovalSchemaItemAuthorityRootManagerOfUser
                        FROM tHdTicket
                        INNER JOIN tHdTicketApproval ON tHdTicketApproval.iHdTicketApprovalId = tHdTicket.ApprovalId
                        INNER JOIN tApprovalSchemaItem ON tApprovalSchemaItem.iApprovalSchemaItemId = @iApprovalSchemaItemId
                        INNER JOIN tApprovalSchema ON tApprovalSchema.iApprovalSchemaId = tApprovalSchemaItem.liApprovalSchemaItemApprovalSchemaId
                        WHERE iHdTicketId = @iHdTicketId";

                // The aliases match the property names of ApprovalSchemaStepModel, which lets
                // Dapper map each column by name.
                return scope.Connection.QueryFirstOrDefault<ApprovalSchemaStepModel>(
                    query, new { iApprovalSchemaItemId = approvalSchemaItemId, LastStepApprovedDate = approvedTime, iHdTicketId = ticketId },
                        transaction: scope.Transaction);
            }
        }

        public tApprovalSchemaItem GetById(int schemaItemId)
        {
            Log.Trace(schemaItemId);

            return this.Get<tApprovalSchemaItem>(schemaItemId);
        }

        public int? GetFirstBySchema(int schemaId, int ticketId, int? initialSchemaStep = null)
        {
            Log.Trace("{SchemaId} {TicketId} {InitialSchemaStep}", schemaId, ticketId, initialSchemaStep);

            string query;
            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // With initialSchemaStep null, every step of the schema is a candidate and the
                // lowest order wins. With a value, only that step is tested, so an ineligible
                // start step gives null instead of a later step. Example: order 1 requires a role
                // with no qualifying member and order 2 has no role, so step 2 is returned. A
                // ticket id that does not exist finds no row to join, which leaves only role-free
                // steps eligible.
                query = @"
                    SELECT TOP 1 ASI.iApprovalSchemaItemId
                    FROM tApprovalSchemaItem ASI
                    WHERE ASI.liApprovalSchemaItemApprovalSchemaId = @schemaId 
	                    AND ( @initialSchemaStep IS NULL OR ASI.iApprovalSchemaItemId = @initialSchemaStep )
	                    AND (
		                    ASI.liApprovalSchemaItemAuthorityRoleId IS NULL
		                    OR 
		                    EXISTS (
			                    SELECT TOP 1 1
			                    FROM tRolePerson RP 
			                    JOIN tHdTicket T ON T.iHdTicketId = @ticketId
			                    LEFT JOIN PersonManager PM ON PM.EmployeePersonId = T.liHdTicketUserPersonId AND PM.ManagerPersonId = RP.liRolePersonPersonId
			                    WHERE RP.liRolePersonRoleId = ASI.liApprovalSchemaItemAuthorityRoleId
				                    AND (
					                    ASI.OnlyRequesterOrHisManager = 0
					                    OR
					                    T.liHdTicketUserPersonId = RP.liRolePersonPersonId
					                    OR
					                    PM.ManagerPersonId IS NOT NULL
				                    )
		                    )
	                    )
                    ORDER BY ASI.iApprovalSchemaItemOrder ASC";

                // An empty result comes back from ExecuteScalar as null, and as int? keeps it
                // null, so null means no eligible step.
                return (scope.Connection.ExecuteScalar(query,
                    new { schemaId, initialSchemaStep, ticketId },
                    transaction: scope.Transaction)) as int?;
            }
        }

        public int GetNextItemId(int ticketId, int approvedItemId)
        {
            Log.Trace("{TicketId} {ApprovedItemId}", ticketId, approvedItemId);

            using (IConnectionScope scope = this.dbContext.GetScope())
            {
                // @approvedItemId is an approval item id, not a schema item id. Its schema item
                // gives the current order, and the candidates are later steps of the same schema,
                // lowest order first. A manager step is skipped when the requested-for person has
                // no manager, or when that manager is out of office and delegates back to that
                // person. A root-manager step is skipped when that person has no manager. Role
                // steps use the GetFirstBySchema rule against the ticket user.
                string query = @"
                        SELECT N.iApprovalSchemaItemId 
                            FROM tHdTicketApprovalItem ai
                            INNER JOIN tHdTicketApproval a ON iHdTicketApprovalId = ai.liHdTicketApprovalItemHdTicketApprovalId
                            INNER JOIN tApprovalSchemaItem O ON O.iApprovalSchemaItemId = ai.liHdTicketApprovalItemApprovalSchemaItemId
                            INNER JOIN tApprovalSchemaItem N ON N.liApprovalSchemaItemApprovalSchemaId = O.liApprovalSchemaItemApprovalSchemaId AND N.iApprovalSchemaItemOrder > O.iApprovalSchemaItemOrder
                            WHERE 
                                iHdTicketApprovalItemId = @approvedItemId
                                AND NOT EXISTS (
                                    SELECT * FROM tHdTicket
                                    INNER JOIN tPerson U ON U.iPersonId = RequestedForPersonId
		                            LEFT JOIN tPerson M ON M.iPersonId = U.liPersonManagerPersonId
                                    WHERE 
                                        iHdTicketId = @iHdTicketId
                                        AND N.bApprovalSchemaItemAuthorityManagerOfUser = 1
                                        AND (U.liPersonManagerPersonId IS NULL
				                            OR (
					                            M.IsOutOfOffice = 1 
					                            AND M.liPersonDelegatePersonId = RequestedForPersonId
				                            )
			                            )
                                )
                                AND NOT EXISTS (
                                    SELECT * FROM tHdTicket
                                    LEFT JOIN tPerson U ON U.iPersonId = RequestedForPersonId
                                    WHERE 
                                        iHdTicketId = @iHdTicketId
                                        AND N.bApprovalSchemaItemAuthorityRootManagerOfUser = 1
                                        AND U.liPersonManagerPersonId IS NULL
                                )
	                            AND (
		                            N.liApprovalSchemaItemAuthorityRoleId IS NULL
		                            OR 
		                            EXISTS (
			                            SELECT TOP 1 1
			                            FROM tRolePerson RP 
			                            JOIN tHdTicket T ON T.iHdTicketId = @iHdTicketId
			                            LEFT JOIN PersonManager PM ON PM.EmployeePersonId = T.liHdTicketUserPersonId AND PM.ManagerPersonId = RP.liRolePersonPersonId
			                            WHERE RP.liRolePersonRoleId = N.liApprovalSchemaItemAuthorityRoleId
				                            AND (
					                            N.OnlyRequesterOrHisManager = 0
					                            OR
					                            T.liHdTicketUserPersonId = RP.liRolePersonPersonId
					                            OR
					                            PM.ManagerPersonId IS NOT NULL
				                            )
		                            )
	                            )
                            ORDER BY N.iApprovalSchemaItemOrder ASC";

                // When no later step is eligible, the scalar is null and the method returns 0.
                return (scope.Connection.ExecuteScalar(
                    query,
                    new { iHdTicketId = ticketId, approvedItemId = approvedItemId },
                    transaction: scope.Transaction)) as int? ?? default;
            }
        }
    }
}
