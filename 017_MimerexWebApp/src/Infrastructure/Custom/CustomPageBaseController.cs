/*
 * Base controller for pages compiled from the Custom folder: it fixes the site id, "tickets" by
 * default, and the app id, picks a default view under ~/Custom from route values, and keeps a
 * resource manager taken from the model for views and code.
 */
using Mimerex.WebApp.Controllers;
using Mimerex.WebApp.Models;

namespace Mimerex.WebApp.Infrastructure.Custom;

/// <summary>
/// Base controller of custom pages.
/// </summary>
public class CustomPageBaseController : Controller
{
    public CustomPageBaseController() : base("tickets", AppIds.SD) { }
    public CustomPageBaseController(string siteId) : base(siteId, AppIds.SD) { }

    public override Microsoft.AspNetCore.Mvc.ViewResult View(string viewName, object model)
    {
        // With no view name, directory Orders and controller Invoice give
        // ~/Custom/Orders/Invoice.cshtml; without a directory the controller name is used, and
        // with neither the empty name goes to the base lookup.
        if(string.IsNullOrEmpty(viewName))
        {
            object directory = RouteData.Values["directory"];
            object controller = RouteData.Values["controller"];
            if (directory != null && controller != null)
            {
                viewName = $"~/Custom/{directory}/{controller}.cshtml";
            }
            else if (controller != null)
            {
                viewName = controller.ToString();
            }
        }
        return base.View(viewName, model);
    }

    ResxResourceManager CustomResources;
    /// <summary>
    /// GetResource needs this to have run first, because CustomResources is only assigned here.
    /// </summary>
    public void InitCustomResources(DynamicModel model)
    {
        model.SetCustomResources(this);
        CustomResources = model.CustomResources;
        this.ViewData["CustomResources"] = this.CustomResources;
    }
    public string GetResource(string resource, System.Globalization.CultureInfo cultureInfo = null)
    {
        return CustomResources.GetCurrentCultureString(resource, cultureInfo);
    }
}
