/*
 * Returns object log records for OData query parameters. Users without an asset-management role
 * get ForbiddenException; for everyone else the parameters go unchanged to the repository and its
 * result is returned as is.
 */
using Mimerex.API.Common;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Services.AM;

public class ObjectLogService : BaseService, IObjectLogService
{
    private IObjectLogRepository objectLogRepository;

    public ObjectLogService(IObjectLogRepository objectLogRepository)
    {
        this.objectLogRepository = objectLogRepository;
    }

    public async Task<IEnumerable<QueryResult<ObjectLogRecord>>> GetByParamsAsync(ODataQueryParams queryParams)
    {
        if (!PersonRights.HaveAnyAssetManagementRole(PersonPrincipal.CurrentPersonId))
        {
            throw new ForbiddenException("User does not have permission to read object logs.");
        }

        var objectLog = await objectLogRepository.GetByParamsAsync(queryParams);

        return objectLog;
    }
}
