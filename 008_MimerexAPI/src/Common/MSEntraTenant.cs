using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// The features a Microsoft Entra tenant can have on, and static entry points that resolve
/// IMSEntraTenantService through ActionInvoker.
/// </summary>
public static class MSEntraTenant
{
    /// <summary>
    /// A feature is named as the tenant's (AzureAdTenant) bool setting that switches it on.
    /// </summary>
    public enum Feature
    {
        AutomaticReplies,
        Calendar,
        ImportUserObjects,
        Intune,
        KnowledgeBaseSharepointIndex,
        M365Licenses,
        Shifts,
        UseOrganizationStructure,
        UserPortraits,
        UserPresence,
        InsertFileLink,
        // Named by 017's sign-in scopes; the tenant has no setting of these names, so they are off.
        Documents,
        Teams,
        Planner,
    }

    public static IEnumerable<AzureAdTenant> GetAll()
    {
        return ActionInvoker<IMSEntraTenantService>.InvokeAction(service => service.GetAll());
    }

    public static AzureAdTenant GetById(int tenantId)
    {
        return ActionInvoker<IMSEntraTenantService>.InvokeAction(service => service.GetById(tenantId));
    }

    public static string GetForLogin()
    {
        return ActionInvoker<IMSEntraTenantService>.InvokeAction(service => service.GetForLogin());
    }

    public static bool IsFeatureEnabled(Feature feature)
    {
        return ActionInvoker<IMSEntraTenantService>.InvokeAction(service => service.IsFeatureEnabled(feature));
    }
}
