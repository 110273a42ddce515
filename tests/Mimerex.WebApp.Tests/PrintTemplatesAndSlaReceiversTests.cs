/*
 * Each test renders a form through its controller action and reads the form's fields out of the
 * HTML with regular expressions. It then lays typed values over those fields, binds them into the
 * action's model as MVC would, calls the action and checks the database. Fields and Bind are
 * shared by both tests, and Bind needs a controller from the same site that rendered the form. The
 * upload test goes on to the print page. The receivers test renders the rule again to see its
 * receivers.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.Extensions.Primitives;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Rights;
using Mimerex.WebApp.Models.Slas;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// A new print template uploaded from its list and an SLA alert rule's other receivers, on a registered site with
/// sample data: each form as its action renders it, posted as a browser posts it to its action, then the database read.
/// </summary>
public class PrintTemplatesAndSlaReceiversTests
{
    /// <summary>The fields of the form posting to action (inputs, a check box only when checked, each select's
    /// chosen option), with typed over them.</summary>
    static Dictionary<string, StringValues> Fields(string html, string action, params (string Name, string Value)[] typed)
    {
        // The form is found by the end of its action attribute, so a relative or absolute action
        // ending in the given path both match. The lazy group stops at the first closing form tag.
        // With no match the group is empty, and only the typed fields come back.
        var form = Regex.Match(html, $"<form[^>]*action=\"[^\"]*{action}\"[^>]*>(.*?)</form>", RegexOptions.Singleline).Groups[1].Value;
        // The leading whitespace keeps "name" from matching inside a longer attribute such as
        // "data-name". A missing attribute gives an empty string. Decoding turns "&amp;" back into
        // "&".
        string Attr(string tag, string name) => WebUtility.HtmlDecode(Regex.Match(tag, $"\\s{name}=\"([^\"]*)\"").Groups[1].Value);
        var fields = new Dictionary<string, StringValues>();
        // Nameless inputs are dropped, and so are check boxes without " checked", as a browser
        // drops them. Two inputs with one name keep both values in document order, e.g. a checked
        // box and a hidden input give two values.
        foreach (Match input in Regex.Matches(form, "<input[^>]*>"))
            if (Attr(input.Value, "name") is var name && name != "" && !(Attr(input.Value, "type") == "checkbox" && !input.Value.Contains(" checked")))
                fields[name] = StringValues.Concat(fields.GetValueOrDefault(name), Attr(input.Value, "value"));
        // A select's single value replaces any input value under the same name. A select with no
        // options gives an empty string.
        foreach (Match select in Regex.Matches(form, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
            fields[select.Groups[1].Value] = Attr(Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*>|<option[^>]*>").Value, "value");
        // Typed values replace everything the form gave under that name, including several values.
        foreach (var (name, value) in typed)
            fields[name] = value;
        return fields;
    }

    /// <summary>The model bound from the fields, as MVC binds the action's post.</summary>
    static async Task<TModel> Bind<TModel>(Controller controller, Dictionary<string, StringValues> fields) where TModel : class, new()
    {
        // The empty prefix binds each field name straight to a property, e.g. "Name" to Name. The
        // assert fails the test at binding, before the action runs, if any value cannot be bound.
        // Numbers and dates are parsed in the current culture.
        var model = new TModel();
        Assert.True(await controller.TryUpdateModelAsync(model, "", new FormValueProvider(BindingSource.Form, new FormCollection(fields), System.Globalization.CultureInfo.CurrentCulture)));
        return model;
    }

    [Fact]
    public async Task UploadTemplate_FromItsList_OpensItsEdit_SavesItsName_AndAnObjectsPrintOffersIt()
    {
        // A registered site with the sample data, disposed when the test ends.
        using var site = FreshSiteRecordsTests.Registered();

        // the list's Upload template clicks this input, whose files go to Document/UploadPrintReportTemplates
        var list = await site.RenderAsync<PrintReportTemplatesController>(c => c.Index());
        // The lookaheads accept the id and type attributes in either order.
        Assert.Matches("<input(?=[^>]*id=\"uploadPrintReportTemplates\")(?=[^>]*type=\"file\")", list);
        Assert.Contains("url: '/Document/UploadPrintReportTemplates'", list);

        var bytes = Encoding.UTF8.GetBytes("<html><head></head><body><h1>Handover</h1></body></html>");
        // A FormFile needs a Headers dictionary before its ContentType can be set. Setting
        // Request.Form directly lets the action read the file without parsing a body.
        site.HttpContext.Request.ContentType = "multipart/form-data; boundary=x";
        var file = new FormFile(new MemoryStream(bytes), 0, bytes.Length, "files", "handover.htm") { Headers = new HeaderDictionary(), ContentType = "text/html" };
        site.HttpContext.Request.Form = new FormCollection(null, new FormFileCollection { file });
        // JObject.FromObject lets the test read the result's properties by name, whatever type the
        // action put in Value.
        var answer = JObject.FromObject(Assert.IsType<JsonResult>(await site.Controller<DocumentController>().UploadPrintReportTemplates()).Value!);
        int id = (int)answer["createdPrintReportTemplateId"]!;
        // Both route shapes are accepted, e.g. "/PrintReportTemplate/Edit/5" or "?id=5". The "$"
        // keeps id 5 from matching 51.
        Assert.Matches($"^/PrintReportTemplate/Edit(/|\\?id=){id}$", (string)answer["goToURL"]!);

        var edit = await site.RenderAsync<PrintReportTemplateController>(c => c.Edit(id));
        var controller = site.Controller<PrintReportTemplateController>();
        var model = await Bind<PrintReportTemplateEditModel>(controller, Fields(edit, "/PrintReportTemplate/Edit", ("Name", "Handover list")));
        // A redirect means the edit was accepted; the database read then confirms the name was
        // stored.
        Assert.IsType<RedirectToActionResult>(controller.Edit(model, false));
        Assert.Equal("Handover list", site.Scalar($"SELECT Name FROM dbo.PrintReportTemplate WHERE id = {id}"));

        int pc1 = Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'"));
        var print = await site.RenderAsync<PrintController>(c => c.Index(pc1.ToString(), false));
        // The option's value must be the new id and its text the saved name, so the print page
        // reads the stored record.
        Assert.Matches($"<option[^>]*value=\"{id}\">Handover list</option>", print);
    }

    [Fact]
    public async Task SlaAlertRule_OtherReceivers_APersonAndAGroupChosenByName_AreStoredAndShownAgain()
    {
        using var site = FreshSiteRecordsTests.Registered();
        var form = await site.RenderAsync<SlaAlertRulesController>(c => c.CreateRule(1));
        // The lookaheads check the receiver input's name and picker attributes in any order.
        Assert.Matches("<input(?=[^>]*name=\"OtherReceivers\")(?=[^>]*data-suggest-url=\"/Group/SuggestSubscribers\")(?=[^>]*data-max-selection=\"-1\")", form);

        // the picker's records, as the form writes the chosen ones into ReceiverData
        SuggestUserOrGroupModel Pick(string query, bool person) => ((List<SuggestUserOrGroupModel>)((JsonResult)site.Controller<GroupController>()
            .SuggestSubscribers(new SuggestQueryModel { Query = query, Type = "suggestion" })).Value!).First(r => r.IsPerson == person);
        // First throws if no suggested record of the wanted kind matches the query.
        var chosen = new[] { Pick("Samantha", true), Pick("Operators", false) };
        // Writes objects joined by commas without brackets, e.g.
        // {"Id":7,"IsPerson":true},{"Id":3,"IsPerson":false}. bool.ToString gives "True", which is
        // lowered to JSON's "true".
        string receivers = string.Join(",", chosen.Select(r => $"{{\"Id\":{r.Id},\"IsPerson\":{r.IsPerson.ToString().ToLower()}}}"));

        var controller = site.Controller<SlaAlertRulesController>();
        var fields = Fields(form, "/SlaAlertRules/EditRule", ("InactiveHours", "02:00"), ("SendByEmail", "true"), ("liToRoleStringId", "29"), ("ReceiverData", receivers));
        // ReceiverData goes to the action twice: bound into the model and as its own argument.
        Assert.Equal(1, Assert.IsType<JsonResult>(controller.EditRule(await Bind<EditSlaAlertRulesModel>(controller, fields), fields["ReceiverData"])).Value);

        // The new rule is taken as the SLA's highest rule id.
        int rule = Convert.ToInt32(site.Scalar("SELECT MAX(id) FROM dbo.tSlaAlertRule WHERE liSlaId = 1"));
        // Both receivers are counted, one by person id and one by role id.
        Assert.Equal(2, Convert.ToInt32(site.Scalar($"SELECT COUNT(*) FROM dbo.SlaAlertRuleReceiver WHERE SlaAlertRuleId = {rule} AND (PersonId = {chosen[0].Id} OR RoleId = {chosen[1].Id})")));

        var again = await site.RenderAsync<SlaAlertRulesController>(c => c.EditRule(rule));
        // The edit page writes the receivers back with their names, in the order they were chosen.
        Assert.Contains($"{{\"Id\":{chosen[0].Id},\"Name\":\"Samantha Reed (Sample)\",\"IsPerson\":true}},{{\"Id\":{chosen[1].Id},\"Name\":\"Operators\",\"IsPerson\":false}}", again);
    }
}
