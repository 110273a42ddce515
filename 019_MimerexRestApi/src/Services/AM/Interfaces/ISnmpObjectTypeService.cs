/*
 * Declares a cancellable SNMP object type query with the same parameter types as its repository
 * counterpart.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface ISnmpObjectTypeService
{
    Task<IEnumerable<QueryResult<SnmpObjectType>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
}
