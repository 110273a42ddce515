/*
 * Authorization filter that rejects a request with status 403 unless the activation-key service
 * reports enough modules as activated for the combination chosen in the attribute. OnAuthorization
 * resolves IActivationKeyService from the request's services and calls
 * AreRequiredModulesActivated. That method queries each module and maps the combination to a
 * result through a switch. On failure HandleUnauthorizedRequest sets the context result, which
 * stops the request before the action runs. The attribute can sit on a class or a method, and
 * OverrideFilterProvider removes instances from wider scopes when an override filter is present.
 */
using System;
using Mimerex.API.Common.Service.Interfaces;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace Mimerex.RestApi.Infrastructure;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
public class RequiredModuleAttribute : Attribute, IAuthorizationFilter
{
    /// <summary>
    /// The combination names list the modules that satisfy it, joined by Or: one active module from
    /// the list is enough.
    /// </summary>
    public enum ModulesCombination
    {
        None,
        SDEnterpriseApi,
        AMEnterpriseApi,
        OA,
        SDEnterpriseApiOrOA,
        SDOrAMEnterpriseApi,
        ConfigurationManagement,
        SDEnterpriseApiOrTA,
        SDEnterpriseApiOrTAOrOA,
        SDOrAMEnterpriseApiOrOA,
        SDorAMEnterpriseApiOrTAOrOA,
        AmEnterpriseApiOrSnmp,
        SDOrAMEnterpriseApiOrSnmp
    }

    /// <summary>
    /// Backing field read by the error message directly and by the switch through RequiredModules;
    /// the public setter lets the combination change after construction.
    /// </summary>
    private ModulesCombination requiredModules;

    public ModulesCombination RequiredModules
    {
        get => requiredModules;
        set => requiredModules = value;
    }

    public RequiredModuleAttribute(ModulesCombination modulesCombination)
    {
        requiredModules = modulesCombination;
    }

    /// <summary>
    /// Leaving Result unset lets the request continue. GetRequiredService throws if no
    /// IActivationKeyService is registered.
    /// </summary>
    public void OnAuthorization(AuthorizationFilterContext context)
    {
        var activationKeyService = context.HttpContext.RequestServices.GetRequiredService<IActivationKeyService>();
        if (!AreRequiredModulesActivated(activationKeyService))
        {
            HandleUnauthorizedRequest(context);
        }
    }


    /// <summary>
    /// The message embeds the enum name, so SDEnterpriseApiOrOA yields "Module SDEnterpriseApiOrOA
    /// is not activated." with status 403.
    /// </summary>
    private void HandleUnauthorizedRequest(AuthorizationFilterContext actionContext)
    {
        actionContext.Result = new ObjectResult($"Module {requiredModules} is not activated.")
        {
            StatusCode = StatusCodes.Status403Forbidden,
        };
    }

    private bool AreRequiredModulesActivated(IActivationKeyService activationKeyService)
    {
        // All six flags are fetched on every call, even for None, before the switch decides which
        // of them count.
        bool sdEnterpriseApiModuleActivated = activationKeyService.IsModuleActivated(3133);
        bool amEnterpriseApiModuleActivated = activationKeyService.IsModuleActivated(1512);
        bool oaModuleActivated = activationKeyService.IsModuleActivated(3850);
        bool configurationManagementModuleActivated = activationKeyService.IsModuleActivated(1533);
        bool taModuleActivated = activationKeyService.IsModuleActivated(3980);
        bool snmpModuleActivated = activationKeyService.IsModuleActivated(3500);

        switch (RequiredModules)
        {
            case ModulesCombination.None: return true;
            case ModulesCombination.SDEnterpriseApi: return sdEnterpriseApiModuleActivated;
            case ModulesCombination.AMEnterpriseApi: return amEnterpriseApiModuleActivated;
            case ModulesCombination.OA: return oaModuleActivated;
            case ModulesCombination.SDEnterpriseApiOrOA: return sdEnterpriseApiModuleActivated || oaModuleActivated;
            // With only the OA flag true, this returns true, because any single listed module
            // satisfies the combination.
            case ModulesCombination.SDOrAMEnterpriseApiOrOA: return sdEnterpriseApiModuleActivated || amEnterpriseApiModuleActivated || oaModuleActivated;
            case ModulesCombination.SDOrAMEnterpriseApi: return sdEnterpriseApiModuleActivated || amEnterpriseApiModuleActivated;
            case ModulesCombination.ConfigurationManagement: return configurationManagementModuleActivated;
            case ModulesCombination.SDEnterpriseApiOrTA: return sdEnterpriseApiModuleActivated || taModuleActivated;
            case ModulesCombination.SDEnterpriseApiOrTAOrOA: return sdEnterpriseApiModuleActivated || taModuleActivated || oaModuleActivated;
            case ModulesCombination.SDorAMEnterpriseApiOrTAOrOA: return sdEnterpriseApiModuleActivated || amEnterpriseApiModuleActivated || taModuleActivated || oaModuleActivated;
            case ModulesCombination.AmEnterpriseApiOrSnmp: return amEnterpriseApiModuleActivated || snmpModuleActivated;
            case ModulesCombination.SDOrAMEnterpriseApiOrSnmp: return sdEnterpriseApiModuleActivated || amEnterpriseApiModuleActivated || snmpModuleActivated;
            // Any value outside the declared members, such as an integer cast to the enum, is
            // denied.
            default: return false;
        }
    }
}
