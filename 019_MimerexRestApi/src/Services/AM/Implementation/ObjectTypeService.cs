/*
 * Returns object types for an OData query only to callers who hold the property-reader or
 * asset-administrator global role. Anyone else gets Forbidden before the repository is queried.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM;

namespace Mimerex.RestApi.Services.AM.Implementation;

public class ObjectTypeService : Common.Implementation.BaseService, IObjectTypeService
{
    IObjectTypeRepository objectTypeRepository;

    public ObjectTypeService(IObjectTypeRepository objectTypeRepository)
    {
        this.objectTypeRepository = objectTypeRepository;
    }

    public async Task<IEnumerable<QueryResult<ObjectType>>> GetByParamsAsync(ODataQueryParams queryParams)
    {
        // Both roles are checked for the current person through the static PersonRights, not an
        // injected service.
        var hasPropertyReaderRole = PersonRights.HaveGlobalRole(Infrastructure.PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.ObjectPropertyReader, true);
        var hasAssetAdminRole = PersonRights.HaveGlobalRole(Infrastructure.PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.AssetAdministrator, true);

        if (!hasPropertyReaderRole && !hasAssetAdminRole)
            throw new ForbiddenException("User does not have permission to read object types.");

        var result = await objectTypeRepository.GetByParamsAsync(queryParams);

        return result;
    }
}
