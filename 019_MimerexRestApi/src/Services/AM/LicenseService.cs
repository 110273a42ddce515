/*
 * Lists licenses for the current user from query parameters. Users without the right to read any
 * license get ForbiddenException; those with the ConfigAMAdministration global behavior are passed
 * to the repository as having full rights.
 */
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.AM.Interfaces;
using Mimerex.RestApi.Services.AM.Interfaces;
using Mimerex.RestApi.Services.Common;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.RestApi.Services.AM;

public class LicenseService : BaseService, Mimerex.RestApi.Services.AM.Interfaces.ILicenseService
{
    private ILicenseRepository licenseRepository;
    private readonly IPersonRightsService personRightsService;
    private Mimerex.API.AM.Service.Interfaces.ILicenseService licenseService;

    public LicenseService(ILicenseRepository licenseRepository, IPersonRightsService personRightsService, Mimerex.API.AM.Service.Interfaces.ILicenseService licenseService)
    {
        this.licenseRepository = licenseRepository;
        this.personRightsService = personRightsService;
        this.licenseService = licenseService;
    }

    public async Task<IEnumerable<QueryResult<License>>> GetByQueryParamsAsync(IQueryParams prms, CancellationToken cancellationToken)
    {
        // This gate blocks only users with no license read right at all; the narrower scope is
        // handled by the hasFullRights flag below.
        if (!licenseService.UserHasRightToReadAnyLicense(PersonPrincipal.CurrentPersonId))
        {
            throw new ForbiddenException("User does not have permission to read any licenses.");
        }

        // When false, the repository receives hasFullRights = false and applies whatever narrower
        // result it produces for such users.
        bool hasFullRights = personRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, RoleBehavior.BehaviorId.ConfigAMAdministration);

        var licenses = await licenseRepository.GetByQueryParamsAsync(prms, hasFullRights, cancellationToken);

        return licenses;
    }
}
