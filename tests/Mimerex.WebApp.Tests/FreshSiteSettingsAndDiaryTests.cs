/*
 * Posts settings and user forms back the way a browser would, then reads the database; it also
 * renders an object's diary after property edits. Fields pulls the named form out of rendered HTML
 * into a field dictionary and overrides the values a person would type. PostAsync puts that
 * dictionary into the site's request as form data and binds a new model from it before calling the
 * action. Each form test renders, extracts, posts, then asserts a redirect and the stored row.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.AM.Object;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// What a fresh database (Database/099) gives the settings, a user's form and an object's diary: the outbound
/// mail settings' row, the time zones, the diary's texts; each form as its action renders it, posted as a
/// browser posts it (a select's chosen option), the database read after.
/// </summary>
public class FreshSiteSettingsAndDiaryTests
{
    /// <summary>
    /// Takes the first form whose action attribute ends with the given action. It collects
    /// non-checkbox inputs by name and value, with the first occurrence of a name kept through
    /// TryAdd. Each select gets one option's value, and the typed pairs overwrite last. For
    /// example, ("Smtp.nSmtpPort", "2525") replaces whatever port the form rendered.
    /// </summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // The non-greedy body with Singleline spans lines and stops at the first closing form tag.
        // With no match the body is empty, so only the typed pairs are returned.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline).Groups[1].Value;
        var fields = new Dictionary<string, StringValues>();
        // Only inputs whose name attribute comes before their value attribute are picked up;
        // values are HTML-decoded as a browser would send them.
        foreach (Match input in Regex.Matches(form, "<input(?![^>]*type=\"checkbox\")[^>]*name=\"([^\"]*)\"[^>]*value=\"([^\"]*)\""))
            fields.TryAdd(input.Groups[1].Value, WebUtility.HtmlDecode(input.Groups[2].Value));
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            // Only one of the two groups captures, so joining them gives that option's value, or
            // an empty string when the select has no option with a value.
            var option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"");
            fields[select.Groups[1].Value] = WebUtility.HtmlDecode(option.Groups[1].Value + option.Groups[2].Value);
        }
        foreach (var (name, value) in typed)
            fields[name] = value;
        return fields;
    }

    /// <summary>
    /// Makes the site's request a urlencoded POST holding the fields. It limits the controller's
    /// value providers to the form, binds a new TModel with an empty prefix so dotted names such as
    /// Smtp.sSmtpAddress reach nested properties, fails the test if binding reports failure, then
    /// calls the action.
    /// </summary>
    static async Task<IActionResult> PostAsync<TController, TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TController, TModel, IActionResult> action)
        where TController : Controller where TModel : class, new()
    {
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(fields);
        var controller = site.Controller<TController>();
        controller.ControllerContext.ValueProviderFactories = new List<IValueProviderFactory> { new FormValueProviderFactory() };
        var model = new TModel();
        Assert.True(await controller.TryUpdateModelAsync(model, ""));
        return action(controller, model);
    }

    [Fact]
    public async Task SendingMessages_OpensOnAFreshDatabase_AndSavesAServerAndPort()
    {
        using var site = new ViewRendering();
        // The form comes as the GET action renders it, with only the server address and port
        // overridden.
        var form = Fields(await site.RenderAsync<SettingsController>(c => c.SendingMessages()), "/Settings/SendingMessages",
            ("Smtp.sSmtpAddress", "smtp.example.test"), ("Smtp.nSmtpPort", "2525"));

        var result = await PostAsync<SettingsController, SettingsSendingMessagesModel>(site, form, (c, m) => c.SendingMessages(m));

        Assert.IsType<RedirectToActionResult>(result);
        // Address, port and row count are read as one string; the trailing 1 requires tSmtp to
        // hold exactly one row after the post.
        Assert.Equal("smtp.example.test|2525|1", site.Scalar("SELECT MAX(sSmtpAddress) + '|' + MAX(nSmtpPort) + '|' + CAST(COUNT(*) AS nvarchar) FROM dbo.tSmtp"));
    }

    [Fact]
    public async Task DiaryTab_NamesAPropertysChangeWithItsRecordKindAndItsOldAndNewValue()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'"));
        // The kind is looked up by its code, 12, and its id is passed with the serial-number
        // column in each edit.
        int kind = Convert.ToInt32(site.Scalar("SELECT intKindId FROM dbo.tblKind WHERE intKindCode = 12"));
        // Two successive edits, so the second one records a change from the first value to the
        // second.
        foreach (var value in new[] { "SN-OLD-1", "SN-REPLACED-1" })
            site.Controller<ObjectController>().EditPropertyValue(new EditPropertyValueViewModel
                { NodeId = pc1, KindId = kind, KindDataTypeId = 1, Name = "Serial number", ColumnName = "SerialNumber", IsEdit = true, StringValue = value });

        var html = await site.RenderAsync<ObjectController>(c => c.GetDetailContent(pc1, "diary", "object", DetailTabMode.None));
        // Decoded so that the quoted old and new values compare as plain quote characters.
        var rows = WebUtility.HtmlDecode((string)(await GridPage.FirstSelectAsync(site, html))["rowsHtml"]!);

        Assert.Contains(">Information<", rows);
        Assert.Contains("Serial number changed from \"SN-OLD-1\" to \"SN-REPLACED-1\"", rows);
    }

    [Fact]
    public async Task LanguageAndTime_OffersTheTimeZonesByName_AndSavesAnotherDefault()
    {
        using var site = new ViewRendering();
        var html = WebUtility.HtmlDecode(await site.RenderAsync<SettingsController>(c => c.LanguagesAndTimeZone()));
        // The option's value is the time zone id, and its text is the UTC offset followed by the
        // display name.
        Assert.Contains("<option value=\"Central Europe Standard Time\">(UTC+01:00) Central European Time (Budapest)</option>", html);

        var form = Fields(html, "/LanguagesAndTimeZone", ("DefaultTimeZoneUid", "Central Europe Standard Time"));
        var result = await PostAsync<SettingsController, LanguagesAndDefaultTimeZoneModel>(site, form, (c, m) => c.LanguagesAndTimeZone(m));

        Assert.IsType<RedirectToActionResult>(result);
        // The new default is stored as the tProperty row named DefaultTimeZone.
        Assert.Equal("Central Europe Standard Time", site.Scalar("SELECT sPropertyValue FROM dbo.tProperty WHERE sProperty = N'DefaultTimeZone'"));
    }

    [Fact]
    public async Task UserEdit_ChoosesTheLocaleAndTheTimeZoneFromTheirLists_AndSavesThem()
    {
        using var site = new ViewRendering();
        // Locale 1029 is enabled before rendering so that the form's locale list can offer it, as
        // the next assertion expects.
        site.Scalar("UPDATE dbo.tLocale SET bLocaleEnabled = 1 WHERE iLocaleId = 1029; SELECT 0");
        var html = WebUtility.HtmlDecode(await site.RenderAsync<UserController>(c => c.Edit(site.PersonId)));
        Assert.Matches("(?s)<select[^>]*name=\"iPersonLocaleId\"[^>]*>.*<option value=\"1029\">Čeština</option>", html);
        Assert.Matches("(?s)<select[^>]*name=\"TimeZone\"[^>]*>.*<option value=\"Tokyo Standard Time\">\\(UTC\\+09:00\\) Japan Standard Time \\(Tokyo\\)</option>", html);

        var form = Fields(html, "/User/Edit", ("iPersonLocaleId", "1029"), ("TimeZone", "Tokyo Standard Time"));
        var result = await PostAsync<UserController, EditUserViewModel>(site, form, (c, m) => c.Edit(m, false));

        Assert.IsType<RedirectToActionResult>(result);
        // Both saved columns are read as one string from the signed-in person's own row.
        Assert.Equal("1029|Tokyo Standard Time", site.Scalar("SELECT CAST(iPersonLocaleId AS nvarchar) + '|' + TimeZone FROM dbo.tPerson WHERE iPersonId = @id", ("@id", site.PersonId)));
    }
}
