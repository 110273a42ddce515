/*
 * Tests admin forms whose values are picked by name, the way a user picks them, end to end without
 * a browser. Each test renders the form through its GET action, asks a picker's suggestion action
 * for typed text and takes the id of the named suggestion with Picked. It then rebuilds the posted
 * fields from the HTML with Fields, laying the typed values over them. PostAsync turns the site's
 * request into a form POST and binds the fields into the view model with MVC's binding before
 * calling the POST action. The test then reads the stored rows back with SQL, and sometimes
 * renders the form again.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Models.Objects;
using Mimerex.WebApp.Models.SettingsAM;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// Admin forms whose records and kinds are chosen by name, on a fresh site with the registration's sample data
/// (FreshSiteRecordsTests.Registered): the form as its action renders it, a record picked from its picker's
/// suggestions for a typed name, the fields as a browser posts them bound to the form's POST action, then the database.
/// </summary>
public class AdminListChoicesTests
{
    /// <summary>The fields of the form posting to <paramref name="action"/> as a browser posts them (a check box
    /// only when checked, a select's chosen option), with <paramref name="typed"/> over them.</summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // Takes the inner HTML of the first form whose action ends with the given path; Singleline
        // lets the lazy match span lines, and when no form matches, the text is empty and no
        // fields are found.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
        var fields = new Dictionary<string, List<string>>();
        // Collects every value under its name, so a repeated name keeps all its values in order,
        // each decoded from HTML.
        void Add(string name, string value) { if (!fields.ContainsKey(name)) fields[name] = new(); fields[name].Add(WebUtility.HtmlDecode(value)); }
        // Reads an attribute preceded by whitespace and gives an empty string when it is absent;
        // in <input name="X"> the name gives X and the type gives an empty string.
        string Attr(string tag, string name) => Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value;
        // Inputs without a name are skipped, as are check boxes lacking the checked attribute, so
        // an unchecked box sends nothing, as in a browser, while hidden and text inputs send their
        // value.
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
            if (Attr(input.Value, "name") != "" && !(Attr(input.Value, "type") is "checkbox" && !input.Value.Contains(" checked")))
                Add(Attr(input.Value, "name"), Attr(input.Value, "value"));
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            // Both orders of selected and value within an option tag are tried; only one
            // alternative can match, so joining its two groups gives that alternative's value.
            var chosen = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"|<option[^>]*value=\"([^\"]*)\"[^>]*selected");
            // With no option selected, the first option's value is posted, as a browser does;
            // options 2 then 3 with none selected give 2.
            Add(select.Groups[1].Value, chosen.Success ? chosen.Groups[1].Value + chosen.Groups[2].Value : Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"").Groups[1].Value);
        }
        var result = fields.ToDictionary(f => f.Key, f => new StringValues(f.Value.ToArray()));
        // A typed value replaces every value found under that name, or adds a field the form did
        // not have.
        foreach (var (name, value) in typed)
            result[name] = value;
        return result;
    }

    /// <summary>Posts the fields to the controller's action, its model bound from them by MVC's model binding.</summary>
    static async Task<IActionResult> PostAsync<TController, TModel>(ViewRendering site, Dictionary<string, StringValues> fields, Func<TController, TModel, IActionResult> action)
        where TController : Controller where TModel : class, new()
    {
        // The request is turned into a form POST holding the fields before the controller is taken
        // from the site.
        site.HttpContext.Request.Method = "POST";
        site.HttpContext.Request.ContentType = "application/x-www-form-urlencoded";
        site.HttpContext.Request.Form = new FormCollection(fields);
        var controller = site.Controller<TController>();
        // Only the form value provider is used, so binding reads nothing from the route or the
        // query string.
        controller.ControllerContext.ValueProviderFactories = new List<IValueProviderFactory> { new FormValueProviderFactory() };
        var model = new TModel();
        // The empty prefix binds top-level names such as Name and dotted ones such as
        // ObjectType.IconId; a false result, which means the model state is invalid after binding,
        // fails the test.
        Assert.True(await controller.TryUpdateModelAsync(model, ""));
        return action(controller, model);
    }

    /// <summary>The id of the suggestion named <paramref name="name"/> among a picker's answer, as choosing it keeps it.</summary>
    static string Picked(JsonResult suggestions, string name, string idProperty = "Id") =>
        (string)JArray.FromObject(suggestions.Value!).First(s => (string)s["Name"] == name)[idProperty];

    /// <summary>
    /// The model the suggestion actions take here: the kind is suggestion and the query is the
    /// typed text.
    /// </summary>
    static SuggestClassModel Typed(string text) => new() { Type = "suggestion", Query = text };

    /// <summary>
    /// Usage comes from the select's own choice, while the property and the class come from their
    /// pickers' suggestions.
    /// </summary>
    [Fact]
    public async Task NumericSequence_TakesItsUsageFromTheList_AndItsPropertyAndClassesByName()
    {
        using var site = FreshSiteRecordsTests.Registered();
        var html = await site.RenderAsync<NumericSequencesController>(c => c.Edit(0));
        // The usage select must begin with the two options 2 and 3, in this order.
        Assert.Matches("<select[^>]*name=\"UsageId\"[^>]*>\\s*<option value=\"2\">Property</option>\\s*<option value=\"3\">Handover protocol</option>", html);

        string inventoryNumber = Picked(site.Controller<PropertyDefinitionController>().SuggestPropertyKind(Typed("Inventory")), "Inventory number");
        string computer = Picked(await site.Controller<NodeController>().SuggestClassesAsync(Typed("Comp")), "Computer");
        var form = Fields(html, "/NumericSequences/Edit", ("Name", "Asset tags"), ("NextNumber", "0100"), ("PropertyId", inventoryNumber), ("AssignedClasses", computer));
        // No value was typed for UsageId, so it comes from the select as Fields reads it.
        Assert.Equal("2", form["UsageId"]);
        Assert.IsType<RedirectToActionResult>(await PostAsync<NumericSequencesController, NumericSequenceEditViewModel>(site, form, (c, m) => c.Edit(m)));

        // The saved sequence is found by its name, by usage 2 and by the picked property's kind
        // id; its id is then used to find the class link.
        int id = Convert.ToInt32(site.Scalar("SELECT intIdSeqId FROM dbo.tblIdSeq WHERE sName = N'Asset tags' AND IdSeqTypeId = 2 AND liKindId = @kind", ("@kind", int.Parse(inventoryNumber))));
        Assert.Equal(computer, site.Scalar("SELECT liClassId FROM dbo.tIdSeqClass WHERE liIdSeqId = @id", ("@id", id)).ToString());
        // reopened, the sequence's classes are the field's value (shown by name), so a save keeps them
        Assert.Matches($"<input(?=[^>]*name=\"AssignedClasses\")(?=[^>]*value=\"{computer}\")(?=[^>]*data-suggest-url=\"/Node/SuggestClasses\")", await site.RenderAsync<NumericSequencesController>(c => c.Edit(id)));
    }

    [Fact]
    public async Task SwLibrary_TakesItsUpdateKindFromTheList()
    {
        using var site = FreshSiteRecordsTests.Registered();
        var html = await site.RenderAsync<SettingsAMController>(c => c.SwProductsLibrary());
        // The select must open with at least three options, since the regex is not anchored after
        // the third.
        Assert.Matches("<select[^>]*name=\"UpdateKindId\"[^>]*>(\\s*<option[^>]*>[^<]*</option>){3}", html);

        // UpdateKindId is given the option value File, which overrides whatever the select had
        // chosen.
        var form = Fields(html, "/SettingsAM/SwProductsLibrary", ("UpdateKindId", "File"), ("LoadFromPath", "/srv/swlib"), ("SendContactEmail", "admin@example.test"));
        Assert.IsType<RedirectToActionResult>(await PostAsync<SettingsAMController, SwLibViewModel>(site, form, (c, m) => c.SwProductsLibrary(m)));

        Assert.Equal("/srv/swlib", site.Scalar("SELECT SwLibLoadFromPath FROM dbo.MimerexServiceSettings"));
        // Reopened, the page marks the File option as selected.
        Assert.Matches("<option selected=\"selected\" value=\"File\">Load from folder</option>", await site.RenderAsync<SettingsAMController>(c => c.SwProductsLibrary()));
    }

    [Fact]
    public async Task NewTemplate_TakesItsTemplateAndItsNewTypesIconByName()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // Adds an icon row to pick by name; the trailing SELECT 0 gives Scalar a result.
        site.Scalar("INSERT dbo.tblIcon (txtDesc) VALUES (N'Badge reader'); SELECT 0");
        var html = await site.RenderAsync<ObjectTemplatesController>(c => c.Create((int?)null, true));
        // The & between query parameters appears as &amp; in the rendered attribute.
        Assert.Matches("<input(?=[^>]*name=\"TemplateId\")(?=[^>]*data-suggest-url=\"/Search/SuggestDevice\\?serviceDeskField=False&amp;templates=True\")", html);
        Assert.Matches("<input(?=[^>]*name=\"ObjectType.IconId\")(?=[^>]*data-suggest-url=\"/AMIcons/SuggestIcon\")(?=[^>]*data-value-property=\"IconId\")", html);

        // The named arguments mirror the picker URL's parameters checked above.
        string template = Picked(await site.Controller<SearchController>().SuggestDevice(Typed("Templ"), CancellationToken.None, serviceDeskField: false, templates: true), "Template");
        // Icon suggestions carry their id under IconId rather than Id.
        string icon = Picked(await site.Controller<AMIconsController>().SuggestIcon(Typed("Badge"), CancellationToken.None), "Badge reader", "IconId");
        var form = Fields(html, "/ObjectTemplates/Create", ("TemplateId", template), ("CreateNewObjectType", "true"), ("ObjectType.Name", "Badge reader"), ("ObjectType.IconId", icon));
        // Create with false answers JSON, whose Id is the new template node's id.
        var created = JObject.FromObject(Assert.IsType<JsonResult>(await PostAsync<ObjectTemplatesController, NewObjectTemplateModel>(site, form, (c, m) => c.Create(m, false))).Value!);

        // The template node must hold the picked icon.
        Assert.Equal(icon, site.Scalar("SELECT lintIconId FROM dbo.tblNode WHERE intNodeId = @id AND IsTemplate = 1", ("@id", (int)created["Id"])).ToString());
    }

    [Fact]
    public async Task HandoverFormsTeamAlert_TakesItsGroupByName()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // the page's GET refuses without the module (ActivationHelper); its action answers a post it refuses with the form
        var html = await site.RenderAsync<SettingsAMController>(c => c.ElectronicHandoverForms(new ElectronicHandoverFormsModel { AlertTeam = true }));
        Assert.Matches("<input(?=[^>]*name=\"AlertTeamRoleId\")(?=[^>]*data-suggest-url=\"/Group/SuggestGroup\\?person=false\")", html);

        // The false argument matches person=false in the picker's URL.
        string it = Picked(site.Controller<GroupController>().SuggestGroup(Typed("IT"), false), "IT Department (Sample)");
        // The typed fields set the alert's days, time and group over what the rendered form
        // carries.
        var form = Fields(html, "/SettingsAM/ElectronicHandoverForms", ("AlertTeamAfterDays", "5"), ("AlertSendingTime", "8:00"), ("AlertTeamRoleId", it));
        Assert.IsType<RedirectToActionResult>(await PostAsync<SettingsAMController, ElectronicHandoverFormsModel>(site, form, (c, m) => c.ElectronicHandoverForms(m)));

        // The group is read back from the alert rule row with id 4, which must also be active.
        Assert.Equal(it, site.Scalar("SELECT AlertRoleId FROM dbo.TransferConfirmAlertRule WHERE id = 4 AND Active = 1").ToString());
    }

    [Fact]
    public void HandoverFormsWithNoTeamRepeatStored_ShowTheRepeatOff_AndSavedUnchangedStoreNone()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // in the site's request (the person signed in); the new database stores no repeat of the team alert
        _ = site.Services;
        // Get takes no site; it loads the stored settings after the access above.
        var settings = ElectronicHandoverFormsModel.Get();
        Assert.False(settings.AlertTeamAutomaticallyRepeat);

        // the settings posted back as loaded
        Assert.IsType<RedirectToActionResult>(site.Controller<SettingsAMController>().ElectronicHandoverForms(settings));

        // The column must be NULL, not a number, after the unchanged settings are saved.
        Assert.Equal(DBNull.Value, site.Scalar("SELECT RepeatTeamAlertAfterDays FROM dbo.TransferConfirmAlertConfig"));
    }

    [Fact]
    public async Task LinkTypeAndSccmConnection_CarryTheKindTheCodeGivesThem()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // The cast picks the overload that takes a nullable id; null asks for a new record.
        var linkType = await site.RenderAsync<LinkTypeController>(c => c.Edit((int?)null));
        var sccm = await site.RenderAsync<SccmConnectionController>(c => c.Edit((int?)null));
        // a new link type is a standard relationship, the SCCM form's connection goes through the SCCM database
        Assert.Matches("<input(?=[^>]*name=\"NodeRelationTypeBehaviorId\")(?=[^>]*type=\"hidden\")(?=[^>]*value=\"1\")", linkType);
        Assert.Matches("<input(?=[^>]*name=\"SccmConnectionKindId\")(?=[^>]*type=\"hidden\")(?=[^>]*value=\"2\")", sccm);

        // The action results are not checked; the rows read back below show whether each save
        // happened.
        await PostAsync<LinkTypeController, EditLinkTypeViewModel>(site, Fields(linkType, "/LinkType/Edit", ("BeginName", "Hosts"), ("EndName", "Hosted on")), (c, m) => c.Edit(m, true));
        await PostAsync<SccmConnectionController, EditSccmConnectionViewModel>(site, Fields(sccm, "/SccmConnection/Edit", ("ConnectionString", "Server=sccm;Database=CM_P01")), (c, m) => c.Edit(m, true));

        // Each row must carry the kind its form's hidden field gave, 1 and 2, values the test
        // never typed.
        Assert.Equal(1, site.Scalar("SELECT NodeRelationTypeBehaviorId FROM dbo.NodeRelationType WHERE BeginName = N'Hosts'"));
        Assert.Equal(2, site.Scalar("SELECT SccmConnectionKindId FROM dbo.SccmConnection WHERE ConnectionString = N'Server=sccm;Database=CM_P01'"));
    }
}
