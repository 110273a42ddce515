/*
 * Serves object log queries by passing the caller's OData parameters to the object log repository,
 * but only after a rights check, and returns the repository's query results unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Mimerex.API.Common;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM;
using Mimerex.RestApi.Services.Common.Implementation;

namespace Mimerex.RestApi.Services.AM.Implementation;

public class ObjectLogService :  BaseService, IObjectLogService
{
    private IObjectLogRepository objectLogRepository;
    
    public ObjectLogService(IObjectLogRepository objectLogRepository)
    {
        this.objectLogRepository = objectLogRepository;
    }

    public async Task<IEnumerable<QueryResult<ObjectLogRecord>>> GetByParamsAsync(ODataQueryParams queryParams)
    {
        // The current person must hold an asset-management role, checked with the second argument
        // true; otherwise ForbiddenException is thrown before any repository call.
        if (!PersonRights.HaveAnyAssetManagementRole(PersonPrincipal.CurrentPersonId, true)) throw new ForbiddenException("User does not have permission to read object logs.");
        
        var recordsWithrecordCount = await objectLogRepository.GetByParamsAsync(queryParams);
        return recordsWithrecordCount;
    }
}
