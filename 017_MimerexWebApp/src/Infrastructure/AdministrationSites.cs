using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Service.Common.Interfaces;

namespace Mimerex.WebApp.Infrastructure;

/// <summary>
/// The administration lists the signed-in person may open, for the administration layout's links:
/// the Index of each site controller that gives AppIds.Admin and a site id (its base constructor's
/// values), opened without parameters, whose AccessAuthorize roles the person holds (the action's own
/// alone where it overrides the controller's). Texts: the Localization entry named as the controller,
/// else its name.
/// </summary>
public static class AdministrationSites
{
    // a controller's site id and area, as its constructor gives them (the same for every instance)
    static readonly ConcurrentDictionary<Type, (string SiteId, AppIds AppId)?> Ids = new();

    public static List<Site> ForCurrentPerson(HttpContext context)
    {
        var services = context.RequestServices;
        var person = services.GetRequiredService<ICurrentPersonService>();
        var sites = new List<Site>();

        var indexes = services.GetRequiredService<IActionDescriptorCollectionProvider>().ActionDescriptors.Items
            .OfType<ControllerActionDescriptor>()
            .Where(a => a.ActionName == "Index" && a.ControllerTypeInfo.IsSubclassOf(typeof(Controller)))
            .Where(a => a.Parameters.All(p => p is ControllerParameterDescriptor c && c.ParameterInfo.HasDefaultValue))
            .GroupBy(a => a.ControllerTypeInfo.AsType())
            .Select(g => g.First());

        foreach (var index in indexes)
        {
            var ids = Ids.GetOrAdd(index.ControllerTypeInfo.AsType(), type => IdsOf(services, type));
            if (ids == null || ids.Value.AppId != AppIds.Admin || string.IsNullOrEmpty(ids.Value.SiteId) || !MayOpen(index, person))
            {
                continue;
            }

            var text = Resources.Localization.ResourceManager.GetString(index.ControllerName) ?? index.ControllerName;
            sites.Add(new Site(text, true, "Index", index.ControllerName, ids.Value.SiteId));
        }

        return sites.OrderBy(s => s.Text).ToList();
    }

    static (string, AppIds)? IdsOf(IServiceProvider services, Type type)
    {
        try
        {
            var controller = (Controller)ActivatorUtilities.GetServiceOrCreateInstance(services, type);
            return (controller.SiteId, controller.AppId);
        }
        catch (Exception)
        {
            // a controller the site can't make here is no list to link to
            return null;
        }
    }

    static bool MayOpen(ControllerActionDescriptor index, ICurrentPersonService person)
    {
        var method = index.MethodInfo;
        var checks = method.GetCustomAttributes<AccessAuthorizeAttribute>(true).ToList();
        if (method.GetCustomAttribute<OverrideAuthorizationAttribute>(true) == null)
        {
            checks.AddRange(index.ControllerTypeInfo.GetCustomAttributes<AccessAuthorizeAttribute>(true));
        }
        return checks.All(c => c.CheckRoles(person));
    }
}
