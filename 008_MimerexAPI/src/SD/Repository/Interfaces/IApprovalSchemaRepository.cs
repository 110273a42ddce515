/*
 * Reads a schema by id or its id by name; both results are nullable.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IApprovalSchemaRepository
{
	tApprovalSchema? GetById(int schemaId);
	int? GetIdByName(string approvalSchemaName);
}
