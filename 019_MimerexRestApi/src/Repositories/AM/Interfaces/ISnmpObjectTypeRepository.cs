/*
 * Declares a cancellable SNMP object type query that takes the concrete ODataQueryParams type
 * rather than IQueryParams.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface ISnmpObjectTypeRepository
{
    Task<IEnumerable<QueryResult<SnmpObjectType>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken);
}
