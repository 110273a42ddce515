/*
 * Passes OData queries for SNMP object types straight to the repository, with no rights check or
 * post-processing.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common.Implementation;
using System.Threading;

namespace Mimerex.RestApi.Services.AM.Implementation;

public class SnmpObjectTypeService : BaseService, ISnmpObjectTypeService
{
    private readonly ISnmpObjectTypeRepository snmpObjectTypeRepository;

    public SnmpObjectTypeService(ISnmpObjectTypeRepository snmpObjectTypeRepository)
    {
        this.snmpObjectTypeRepository = snmpObjectTypeRepository;
    }

    public Task<IEnumerable<QueryResult<SnmpObjectType>>> GetByParamsAsync(ODataQueryParams queryParams, CancellationToken cancellationToken)
    {
        // The repository's task is returned without awaiting, so its exceptions surface where the
        // caller awaits.
        return snmpObjectTypeRepository.GetByParamsAsync(queryParams, cancellationToken);
    }
}
