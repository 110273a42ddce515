/*
 * Serves stylesheets: one built from the saved custom theme colours and one fixed colour-scheme
 * stylesheet. Both can be fetched without signing in, and clients may cache them for the longest
 * duration the attribute allows.
 */
using System.Drawing;

using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Color;
using Mimerex.WebApp.Service.Common;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Controller = Mimerex.WebApp.Infrastructure.Controller;

namespace Mimerex.WebApp.Controllers.Common;

[AllowAnonymous, ResponseCache(Location = ResponseCacheLocation.Client, Duration = int.MaxValue)]
public class ThemeController : Controller
{
    public ThemeController()
        : base("", Models.AppIds.SD)
    {
    }

    public ActionResult Dynamic()
    {
        CustomThemeService service = new CustomThemeService();
        Models.Settings.CustomThemeEditItem custom = service.Get();

        // With no saved custom theme the response is an empty stylesheet rather than an error.
        string css = custom != null ? $@"
html.custom-theme {{
    --primary-color-dark-3: {custom.DarkColor3};
    --primary-color-dark-2: {custom.DarkColor2};
    --primary-color-dark-1: {custom.DarkColor1};
    --primary-color: {custom.PrimaryColor};
    --primary-color-light-1: {custom.LightColor1};
    --primary-color-light-2: {custom.LightColor2};
    --primary-color-light-3: {custom.LightColor3};

    --primary-color__rgb: {ColorSchemas.ToRGBComponentsString(ColorTranslator.FromHtml(custom.PrimaryColor))};
}}" : "";

        return Content(css, "text/css");
    }

    public ActionResult Colors()
    {
        return Content(ColorSchemas.Css, "text/css");
    }
}
