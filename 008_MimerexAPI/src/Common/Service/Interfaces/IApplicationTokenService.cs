/*
 * Queries what an application registration is granted: assigned app-role ids and delegated
 * permissions per application type, with an optional tenant. It also checks whether given client
 * credentials hold a listed set of roles.
 */
using Mimerex.API.Context;
using System.Collections.Generic;

namespace Mimerex.API.Common.Service.Interfaces
{
    public interface IApplicationTokenService
    {
        IEnumerable<string> GetAssignedApplicationRoleIds(IWebServiceAuthenticationProvider.ApplicationType applicationType, string? tenantId = null);

        IEnumerable<string> GetGrantedDelegatedPermissions(IWebServiceAuthenticationProvider.ApplicationType applicationType, string? tenantId = null);

        bool HasApplicationPermissions(string clientId, string tenantId, string clientSecret, List<string> appRoleIdsOrNames);
    }
}
