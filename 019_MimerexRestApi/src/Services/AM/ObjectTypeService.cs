/*
 * Returns object types from the repository only to persons who hold the asset-management
 * administrator role or the second role behavior tested here. Anyone else gets ForbiddenException
 * before any query runs.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;

namespace Mimerex.RestApi.Services.AM
{
    public class ObjectTypeService : BaseService, IObjectTypeService
    {
        private IObjectTypeRepository objectTypeRepository;

        public ObjectTypeService(IObjectTypeRepository objectTypeRepository)
        {
            this.objectTypeRepository = objectTypeRepository;
        }

        public async Task<IEnumerable<QueryResult<ObjectType>>> GetByParamsAsync(ODataQueryParams queryParams)
        {
            // Either role is enough. The check runs on every call, and its result is not cached.
            if (!HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.WithRight_AssetManagementAdministrator) &&
                !HaveGlobalRole(PersonPrincipal.CurrentPersonId, (RoleBehavior.BehaviorId)11))
            {
                throw new ForbiddenException("User does not have permission to read object types.");
            }

            return await this.objectTypeRepository.GetByParamsAsync(queryParams);
        }
    }
}
