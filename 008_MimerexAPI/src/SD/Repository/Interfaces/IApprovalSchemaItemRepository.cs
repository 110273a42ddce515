/*
 * Declares approval schema item lookups keyed by schema, ticket and item ids. GetFirstBySchema,
 * GetById and GetStep return nullable results, so callers must handle a missing value.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IApprovalSchemaItemRepository
{
	int? GetFirstBySchema(int schemaId, int ticketId, int? initialSchemaStep = null);
	tApprovalSchemaItem? GetById(int schemaId);
	int GetItemIdForTicket(int ticketId, int schemaItemId);
	ApprovalSchemaStepModel? GetStep(int ticketId, int approvalSchemaItemId, DateTime? approvedTime);
	int GetNextItemId(int ticketId, int approvedItemId);
}
