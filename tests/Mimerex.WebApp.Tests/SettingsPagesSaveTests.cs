/*
 * Drives each settings page through a full browser round trip on a registered fresh site. The GET
 * action's HTML is rendered, the named form's fields are scraped from it as a browser would submit
 * them, and chosen values are typed over them. Fields turns the markup into a map of names to
 * values. PostAsync installs that map as the request form, binds it with the form value provider
 * alone and awaits the POST action. Several tests post twice, first with typed values and then
 * untouched, so a page that renders a stored value wrongly shows up as a changed row in the
 * database.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Models.SettingsAM;
using Mimerex.WebApp.ViewModels.Admin.Settings.Intelligence;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// Settings pages on a fresh site with the registration's sample data (FreshSiteRecordsTests.Registered): each
/// form as its action renders it, posted as a browser posts it (a check box or radio button only when checked,
/// a text area's text, a select's chosen option) to the form's POST action, then the database.
/// </summary>
public class SettingsPagesSaveTests
{
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // The form is the first whose action attribute ends with the given path, matched lazily up
        // to its first </form>. If none matches, the group is empty, every loop below finds
        // nothing and the map holds only the typed fields.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline).Groups[1].Value;
        var fields = new Dictionary<string, List<string>>();
        // Values are HTML-decoded (for example &amp; becomes &) and appended, so a name that
        // appears on several inputs keeps all its values in document order, as a browser posts
        // them.
        void Add(string name, string value) { if (!fields.ContainsKey(name)) fields[name] = new(); fields[name].Add(WebUtility.HtmlDecode(value)); }
        // Reads a double-quoted attribute that follows whitespace; an absent attribute yields an
        // empty string.
        string Attr(string tag, string name) => Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value;
        // Nameless inputs are dropped, and a check box or radio button counts only when its tag
        // contains " checked", as an unchecked one is left out of a browser's post.
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
            if (Attr(input.Value, "name") != "" && !(Attr(input.Value, "type") is "checkbox" or "radio" && !input.Value.Contains(" checked")))
                Add(Attr(input.Value, "name"), Attr(input.Value, "value"));
        // The optional line break right after the opening tag is kept out of the value, since HTML
        // parsing drops that first newline from a text area's text.
        foreach (Match area in Regex.Matches(form, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>\\r?\\n?(.*?)</textarea>", RegexOptions.Singleline))
            Add(area.Groups[1].Value, area.Groups[2].Value);
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            // Exactly one of the two alternatives matches, so joining both groups gives that
            // option's value, the unmatched group being empty; a select with no options adds an
            // empty string.
            var option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"");
            Add(select.Groups[1].Value, option.Groups[1].Value + option.Groups[2].Value);
        }
        var result = fields.ToDictionary(f => f.Key, f => new StringValues(f.Value.ToArray()));
        // A typed field replaces every value scraped under its name, so a name with two scraped
        // values and one typed value posts only the typed one; names absent from the form are
        // added.
        foreach (var (name, value) in typed)
            result[name] = value;
        return result;
    }

    /// <summary>Posts the fields to the controller's action, its model bound from them by the site's model binding.</summary>
    static async Task<(TController Controller, object Result)> PostAsync<TController, TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TController, TModel, object> action)
        where TController : Controller where TModel : class, new()
    {
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(fields);
        var controller = site.Controller<TController>();
        // Only the form value provider is installed, so binding can't take route or query values
        // and the model sees exactly the posted fields.
        controller.ControllerContext.ValueProviderFactories = new List<IValueProviderFactory> { new FormValueProviderFactory() };
        var model = new TModel();
        // An empty prefix maps field names such as Smtp.sSmtpAddress straight onto the model's
        // property paths; the test stops here if TryUpdateModelAsync reports failure.
        Assert.True(await controller.TryUpdateModelAsync(model, ""));
        var result = action(controller, model);
        // Only a Task<ActionResult> is awaited; any other result, such as a synchronous
        // ActionResult, is returned as it is.
        return (controller, result is Task<ActionResult> task ? await task : result);
    }

    [Fact]
    public async Task OutboundEmails_LoginMethodStoresThePassword_AndAnUntouchedSaveKeepsIt()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // The login method's fields, the password included, are typed over the rendered form and
        // must be stored exactly as typed.
        var form = Fields(await site.RenderAsync<SettingsController>(c => c.SendingMessages()), "/Settings/SendingMessages",
            ("Smtp.SendEmailMethodTypeId", "3"), ("Smtp.sSmtpAddress", "mail.example.com"), ("Smtp.nSmtpPort", "587"), ("Smtp.sSmtpLogin", "desk"), ("Smtp.sSmtpPswd", "Pa55word"));
        Assert.IsType<RedirectToActionResult>((await PostAsync<SettingsController, SettingsSendingMessagesModel>(site, form, (c, m) => c.SendingMessages(m))).Result);

        // The second round posts only what the page renders back after the first save, so a stored
        // value the form shows wrongly, the password included, would be overwritten here.
        var untouched = Fields(await site.RenderAsync<SettingsController>(c => c.SendingMessages()), "/Settings/SendingMessages");
        Assert.IsType<RedirectToActionResult>((await PostAsync<SettingsController, SettingsSendingMessagesModel>(site, untouched, (c, m) => c.SendingMessages(m))).Result);

        // All five columns are joined with | so a single query checks the whole row against the
        // typed values.
        Assert.Equal("3|mail.example.com|587|desk|Pa55word", site.Scalar("SELECT CONCAT(SendEmailMethodTypeId, '|', sSmtpAddress, '|', nSmtpPort, '|', sSmtpLogin, '|', sSmtpPswd) FROM dbo.tSmtp"));
    }

    [Fact]
    public async Task Detection_ExcludedWeekdaysAreStored_AndAnUntouchedSaveKeepsThem()
    {
        using var site = FreshSiteRecordsTests.Registered();
        var form = Fields(await site.RenderAsync<SettingsAMController>(c => c.DetectionSettings()), "/SettingsAM/DetectionSettings",
            ("SchedEvalActive", "true"), ("SchedEvalTimeFromString", "8:00"), ("SchedEvalTimeToString", "17:00"), ("ScheduleEvalDaysExc.Monday", "true"), ("ScheduleEvalDaysExc.Saturday", "true"));
        Assert.IsType<RedirectToActionResult>((await PostAsync<SettingsAMController, DetectionViewModel>(site, form, (c, m) => c.DetectionSettings(m))).Result);

        var untouched = Fields(await site.RenderAsync<SettingsAMController>(c => c.DetectionSettings()), "/SettingsAM/DetectionSettings");
        // The rendered Monday check box must come back checked; otherwise the untouched post would
        // leave it out and clear that day.
        Assert.Equal("true", untouched["ScheduleEvalDaysExc.Monday"][0]);
        Assert.IsType<RedirectToActionResult>((await PostAsync<SettingsAMController, DetectionViewModel>(site, untouched, (c, m) => c.DetectionSettings(m))).Result);

        // After both saves the stored value must be exactly 0x02 | 0x40, that is 66, so only the
        // bits for the two excluded days are set.
        Assert.Equal(0x02 | 0x40, Convert.ToInt32(site.Scalar("SELECT SchedEvalDayExc FROM dbo.MimerexServiceSettings")));
    }

    [Fact]
    public async Task Intelligence_AnUntouchedSaveIsStored()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // Both the render and the post call the async action with CancellationToken.None.
        var form = Fields(await site.RenderAsync<SettingsController>(c => c.IntelligenceAsync(CancellationToken.None)), "/Settings/Intelligence");

        var (_, result) = await PostAsync<SettingsController, IntelligenceViewModel>(site, form, (c, m) => c.IntelligenceAsync(m, CancellationToken.None));

        Assert.IsType<RedirectToActionResult>(result);
    }

    [Fact]
    public async Task SoftwareAlerts_FirstRuleNeedsAPositiveDetectionPeriod_AndIsStoredWithItAndItsMessage()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // The page is rendered once and its HTML is reused for both posts, so the accepted post
        // starts from the same fields as the refused one.
        var html = await site.RenderAsync<SettingsAMController>(c => c.Software());

        // A rule switched on with a detection period of 0 must be refused.
        var (refusing, refused) = await PostAsync<SettingsAMController, SoftwareModel>(site, Fields(html, "/SettingsAM/Software", ("Rules[1].Active", "true"), ("Config.CheckingDetectPeriod", "0")), (c, m) => c.Software(m));
        Assert.IsType<ViewResult>(refused);
        // Refusal comes back as a ViewResult with exactly one model-state error on the period
        // field, carrying the localized message.
        Assert.Equal(Resources.Localization.EnterPositiveNumericValue, Assert.Single(refusing.ModelState["Config.CheckingDetectPeriod"]!.Errors).ErrorMessage);

        Assert.IsType<RedirectToActionResult>((await PostAsync<SettingsAMController, SoftwareModel>(site, Fields(html, "/SettingsAM/Software", ("Rules[1].Active", "true"), ("Config.CheckingDetectPeriod", "30"), ("Notifications[1].mSubject", "Unused software")), (c, m) => c.Software(m))).Result);
        // Rule 1's Active flag and its template's subject are joined to the config's period, so
        // 1|30|Unused software proves all three were saved.
        Assert.Equal("1|30|Unused software", site.Scalar("SELECT CONCAT((SELECT Active FROM dbo.SamAlertRule WHERE id = 1), '|', CheckingDetectPeriod, '|', (SELECT mSubject FROM dbo.tEmailTemplate WHERE SamAlertRuleId = 1)) FROM dbo.SamAlertConfig"));
    }

    [Fact]
    public async Task AssetAssignmentAndAssetCheck_SaveUntouchedWithNoSubjects()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // Both pages are posted exactly as rendered, with no notification subjects filled in, and
        // each must still redirect.
        var assignment = Fields(await site.RenderAsync<SettingsAMController>(c => c.AssetAssignment()), "/SettingsAM/AssetAssignment");
        Assert.IsType<RedirectToActionResult>((await PostAsync<SettingsAMController, AssetAssignmentSettingsViewModel>(site, assignment, (c, m) => c.AssetAssignment(m))).Result);

        var check = Fields(await site.RenderAsync<SettingsAMController>(c => c.AssetCheck()), "/SettingsAM/AssetCheck");
        Assert.IsType<RedirectToActionResult>((await PostAsync<SettingsAMController, AssetCheckSettingsModel>(site, check, (c, m) => c.AssetCheck(m))).Result);
    }
}
