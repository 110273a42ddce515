/*
 * Saves the service forms as the browser posts them. A page is rendered, Fields rebuilds the
 * form's posted values from its HTML and lays typed values over them, and PostAsync puts these
 * into the request's form, binds the model from the form alone and awaits the POST action. Binding
 * problems are left in the model state for the action to handle. The tests then check that the
 * action redirects and read the stored service.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Models;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The services' forms saved as the page posts them: a service's Properties (Section/Edit) and the multi-edit of
/// several services (Sections/EditSections), their fields bound by MVC's model binding and given to the POST action.
/// </summary>
public class ServiceFormsSaveTests
{
    /// <summary>The fields of the form posting to <paramref name="action"/> (a check box or radio when checked, a
    /// select's chosen option), with <paramref name="typed"/> over them.</summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // The inner HTML of the first form whose action ends with the given path; with no such
        // form, no fields are found.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline).Groups[1].Value;
        var fields = new List<(string Name, string Value)>();
        // Decodes the attribute value, so names and values are posted as a browser would post
        // them; a missing attribute gives "".
        string Attr(string tag, string name) => WebUtility.HtmlDecode(Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value);
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
            if (Attr(input.Value, "name") != "" && (Attr(input.Value, "type") is not ("checkbox" or "radio") || Regex.IsMatch(input.Value, "\\schecked")))
                fields.Add((Attr(input.Value, "name"), Attr(input.Value, "value")));
        foreach (Match area in Regex.Matches(form, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            fields.Add((area.Groups[1].Value, WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'))));
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*>|<option[^>]*>").Value;
            fields.Add((select.Groups[1].Value, Attr(option, "value")));
        }
        // Grouping keeps every value posted under a shared name, in the order found, such as a
        // check box with its hidden input.
        var result = fields.GroupBy(f => f.Name).ToDictionary(g => g.Key, g => new StringValues(g.Select(f => f.Value).ToArray()));
        foreach (var (name, value) in typed)
            result[name] = value;
        return result;
    }

    /// <summary>The controller's POST action given the fields as the request's form and its model bound from them
    /// (its model state holding what didn't bind, as in a request).</summary>
    static async Task<IActionResult> PostAsync<TController, TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TController, TModel, Task<ActionResult>> action)
        where TController : Controller where TModel : class, new()
    {
        site.HttpContext.Request.QueryString = QueryString.Empty;
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        // The fields become the request's form, and the form value provider is the only source for
        // binding.
        site.HttpContext.Request.Form = new FormCollection(fields);
        var controller = site.Controller<TController>();
        controller.ControllerContext.ValueProviderFactories = new List<IValueProviderFactory> { new FormValueProviderFactory() };
        var model = new TModel();
        // The result of binding is not checked; what failed to bind stays in ModelState for the
        // action to act on.
        await controller.TryUpdateModelAsync(model, "");
        return await action(controller, model);
    }

    [Fact]
    public async Task ServiceProperties_SavedWithOnlyItsMailAndTags_KeepItsCatalogueSettingAndFullName()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        // The rendered properties of service 2 are posted unchanged except for its mail address
        // and message tag prefix and suffix.
        var form = Fields(await site.RenderAsync<SectionController>(c => c.EditAsync(2, default)), "/Section/Edit",
            ("sHdSectionEmail", "support@example.test"), ("sHdSectionMessageTagPrefix", "[#"), ("sHdSectionMessageTagSuffix", "]"));

        var result = await PostAsync<SectionController, SectionEditModel>(site, form, (c, m) => c.EditAsync(m, default));

        Assert.IsType<RedirectToActionResult>(result);
        // Both values must survive a save that changes neither of them.
        Assert.Equal(true, site.Scalar("SELECT ShowInServiceCatalog FROM dbo.tHdSection WHERE iHdSectionId = 2"));
        Assert.Equal("Technical support", site.Scalar("SELECT sHdSection FROM dbo.tHdSection WHERE iHdSectionId = 2"));
    }

    [Fact]
    public async Task ServicesMultiEdit_WithItsCatalogueBoxTicked_StoresTheCatalogueSettingForEachService()
    {
        using var site = AddinOvertimeFeedbackConsentViewsTests.AdministratorsSite();
        // The multi-edit of services 2 and 3, with the catalogue setting marked as edited and set
        // to false.
        var form = Fields(await site.RenderAsync<SectionsController>(c => c.EditSectionsAsync("2,3", default)), "/Sections/Edit",
            ("ShowInServiceCatalogEnabled", "true"), ("ShowInServiceCatalog", "false"));

        var result = await PostAsync<SectionsController, SectionsEditModel>(site, form, (c, m) => c.EditAsync(m, false, default));

        Assert.IsType<RedirectToActionResult>(result);
        // A count of 0 means neither service is left in the catalogue.
        Assert.Equal(0, site.Scalar("SELECT COUNT(*) FROM dbo.tHdSection WHERE iHdSectionId IN (2, 3) AND ShowInServiceCatalog = 1"));
    }
}
