/*
 * Filter attribute that runs Microsoft Entra ID bearer-token authentication before a controller or
 * action executes. Any failure is logged with its full exception text and then rethrown unchanged
 * to the pipeline.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using NLog;

namespace Mimerex.CustomApps.WebService.AAD;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class AADAuthorizeAttribute : Attribute, IAuthorizationFilter
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        try
        {
            AzureADHelper.AuthenticateRequestWithAAD();
        }
        catch (Exception ex)
        {
            Logger.Error(ex.ToString());
            throw;
        }
    }
}
