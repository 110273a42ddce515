/*
 * Static facade over IApplicationTokenService: each method forwards its arguments through
 * ActionInvoker and returns the service's result unchanged. Tenant-scoped lookups take an optional
 * tenant id.
 */
using System.Collections.Generic;

using Mimerex.API.Utils;

using static Mimerex.API.Context.IWebServiceAuthenticationProvider;

namespace Mimerex.API.Internal;

public static class ApplicationToken
{
    /// <summary>
    /// The tenantId parameter defaults to null and is forwarded as is. Any tenant resolution
    /// happens in the service.
    /// </summary>
    public static IEnumerable<string> GetAssignedApplicationRoleIds(ApplicationType applicationType, string tenantId = null)
    {
        return ActionInvoker<Common.Service.Interfaces.IApplicationTokenService>.InvokeAction(s => s.GetAssignedApplicationRoleIds(applicationType, tenantId));
    }

    public static IEnumerable<string> GetGrantedDelegatedPermissions(ApplicationType applicationType, string tenantId = null)
    {
        return ActionInvoker<Common.Service.Interfaces.IApplicationTokenService>.InvokeAction(s => s.GetGrantedDelegatedPermissions(applicationType, tenantId));
    }

    /// <summary>
    /// Check if application has all specified permissions
    /// </summary>
    public static bool HasApplicationPermissions(string clientId, string tenantId, string clientSecret, List<string> appRoleIdsOrNames)
    {
        // The credentials and the role list go to the service together, and its yes or no answer
        // is returned.
        return ActionInvoker<Common.Service.Interfaces.IApplicationTokenService>.InvokeAction(s => s.HasApplicationPermissions(clientId, tenantId, clientSecret, appRoleIdsOrNames));
    }
}
