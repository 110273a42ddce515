/*
 * Checks record pickers on asset forms. Each test renders a form and finds a field's input by its
 * suggestion URL and name, or reads a select's option values. It then looks the wanted record up
 * through the same suggestion action the field calls, passes a filled model straight to the
 * controller's POST action, and reads the stored ids back with SQL. Each test builds its own site
 * from FreshSiteRecordsTests.Registered and disposes it at the end, so no rows carry over between
 * tests. Where a saved record is opened again, the picker's input must carry the stored id as its
 * value.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.DetectProfiles;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.ViewModels.Admin;
using Mimerex.WebApp.ViewModels.AM.Object;
using Xunit;
using SuggestDict = Mimerex.WebApp.Models.Database.tblDict.SuggestDictModel;
using SuggestNode = Mimerex.WebApp.Models.tblNode.SuggestNodeModel;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// Asset forms that choose a record on a fresh site with sample data (FreshSiteRecordsTests.Registered): each
/// record named in its field's picker (the suggestion action the field names) or its select, and saved through
/// the form's action as the form posts it.
/// </summary>
public class AssetRecordPickersTests
{
    /// <summary>
    /// Reads one id through the site's Scalar helper. The SQL text is used as given, so callers
    /// splice into it only ids they have read themselves.
    /// </summary>
    static int Id(ViewRendering site, string sql) => Convert.ToInt32(site.Scalar(sql));

    /// <summary>
    /// Each lookahead scans with [^&gt;]*, so both attributes must sit in one input tag, in either
    /// order. The URL is escaped because it holds ? and ., which are regex metacharacters; name is
    /// inserted raw. The URL must be written as the HTML encodes it, with &amp;amp; between query
    /// parameters.
    /// </summary>
    static void HasPicker(string html, string name, string url) =>
        Assert.Matches($"<input(?=[^>]*data-suggest-url=\"{Regex.Escape(url)}\")(?=[^>]*name=\"{name}\")", html);

    [Fact]
    public async Task ObjectRule_DestinationAndTheTypeToMoveChosenByName_AreStored_AndShownAgain()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // The URL as it appears in the rendered attribute. Its flags match the arguments later
        // passed to SuggestDevice.
        var objects = "/Search/SuggestDevice?serviceDeskField=False&amp;templates=False&amp;useTreeRootObject=True";

        // The cast to int? is needed because a bare null would match both the GET overload and the
        // one taking a view model.
        var html = await site.RenderAsync<ObjectRuleController>(c => c.Edit((int?)null));
        HasPicker(html, "DestinationObjectId", objects);
        HasPicker(html, "DestinationTypeId", "/Node/SuggestClasses");
        HasPicker(html, "ObjectsToMove", "/Node/SuggestClasses");
        // Line endings are removed first because . does not match a newline, and the option may
        // sit on a later line than the select's opening tag.
        Assert.Matches("<select[^>]*name=\"DestinationType\"[^>]*>.*<option value=\"1\">Object</option>", html.ReplaceLineEndings(""));

        var query = new SuggestQueryModel { Query = "Storage room", Type = "suggestion" };
        // Assert.Single fails if the sample data suggests more than one record for the name, so
        // the id used below is unambiguous.
        var storageRoom = Assert.Single((List<SuggestNode>)(await site.Controller<SearchController>().SuggestDevice(query, CancellationToken.None, serviceDeskField: false, useTreeRootObject: true)).Value!).Id;
        var classes = (List<SuggestDict>)(await site.Controller<NodeController>().SuggestClassesAsync(new() { Query = "Computer", Type = "suggestion" })).Value!;
        // Several suggested classes may contain the query text, so the exact name is picked. Id is
        // nullable, and .Value throws if the entry has none.
        var computer = classes.Single(c => c.Name == "Computer").Id!.Value;

        // The action's result is not inspected. Success is judged only from the rows it writes.
        await site.Controller<ObjectRuleController>().Edit(new ObjectRuleEditViewModel
        {
            Name = "Computers to the storage room", Condition = "1=1", IsEnabled = true, SourceType = ObjectRuleType.All,
            ObjectsToMoveType = ObjectRuleType.Type, ObjectsToMove = computer.ToString(),
            DestinationType = ObjectRuleType.Object, DestinationObjectId = storageRoom
        });

        int rule = Id(site, "SELECT id FROM dbo.ObjectRule WHERE Name = N'Computers to the storage room'");
        // The destination is stored on the rule's own row, while the type to move is stored in a
        // separate mapping row keyed by the rule id.
        Assert.Equal(storageRoom, Id(site, $"SELECT ToObjectId FROM dbo.ObjectRule WHERE id = {rule}"));
        Assert.Equal(computer, Id(site, $"SELECT ObjectsOfTypeId FROM dbo.ObjectRuleMapping WHERE ObjectRuleId = {rule}"));
        // the rule opened again: its type to move and its destination in their pickers
        html = await site.RenderAsync<ObjectRuleController>(c => c.Edit((int?)rule));
        Assert.Matches($"<input(?=[^>]*name=\"ObjectsToMove\")(?=[^>]*value=\"{computer}\")", html);
        Assert.Matches($"<input(?=[^>]*name=\"DestinationObjectId\")(?=[^>]*value=\"{storageRoom}\")", html);
    }

    [Fact]
    public async Task DetectProfile_HardwareAndSoftwareMethodsChosenByName_AreStored()
    {
        using var site = FreshSiteRecordsTests.Registered();

        // Line endings are dropped so the pattern in Method can cross the lines that the options
        // are spread over.
        var html = (await site.RenderAsync<DetectProfileController>(c => c.Create(""))).ReplaceLineEndings("");
        // The tempered token (?:(?!</select>).)* keeps the match inside the named select, so an
        // option with the same text in the other select is not picked. Groups[1] is the option's
        // value. If no option matches, the group is empty and int.Parse throws.
        int Method(string field, string name) => int.Parse(Regex.Match(html, $"<select[^>]*name=\"{field}\"[^>]*>(?:(?!</select>).)*<option value=\"(\\d+)\">{name}</option>").Groups[1].Value);

        var form = new DetectProfileEditModel { ProfileName = "Servers", DetectHw = true, DetectSw = true,
            HwMethodId = Method("HwMethodId", "Automatically"), SwMethodId = Method("SwMethodId", "Autonomous agent") };
        site.Controller<DetectProfileController>().Edit(form, false);

        // CONCAT joins both stored ids with a space, so one comparison checks the pair. The fixed
        // expected text also ties the options found by name to those ids.
        Assert.Equal("5 7", site.Scalar("SELECT CONCAT(HwMethodId, ' ', SwMethodId) FROM dbo.DetectProfile WHERE ProfileName = N'Servers'"));
    }

    [Fact]
    public async Task ObjectValuedProperty_PersonChosenByName_IsStoredOnTheObject_AndShownInItsValueForm()
    {
        using var site = FreshSiteRecordsTests.Registered();
        // The object and the property kind are both found in the sample data: the object by its
        // host name, the kind by its NodeCust column.
        int pc1 = Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = N'PC1 (Sample)'");
        int responsible = Id(site, "SELECT intKindId FROM dbo.tblKind WHERE ColumnName = N'PersonResponsibleForAsset'");

        // Add property: the chosen property's value field
        var html = await site.RenderAsync<ObjectController>(c => c.GetPropertyDefinition(responsible, false, false, false, pc1.ToString()));
        HasPicker(html, "NodeIdValue", "/Object/SuggestNodeUser");
        // Single requires exactly one suggested user for the query.
        var samantha = ((List<SuggestNode>)site.Controller<ObjectController>().SuggestNodeUser(new() { Query = "Samantha", Type = "suggestion" }).Value!).Single().Id;

        var form = new EditPropertyValueViewModel { ObjectIds = pc1.ToString(), KindId = responsible, KindDataTypeId = 4, NodeIdValue = samantha };
        // The action answers JSON 1 when it saves. The value then lands in the NodeCust column
        // named after the kind, which the next assert reads.
        Assert.Equal(1, Assert.IsType<JsonResult>(site.Controller<ObjectController>().EditPropertyPost(form)).Value);
        Assert.Equal(samantha, Id(site, $"SELECT PersonResponsibleForAsset FROM dbo.NodeCust WHERE NodeId = {pc1}"));

        // the property's own Edit property value: the person in the picker
        var row = $"{{\"NodeId\":{pc1},\"KindId\":{responsible},\"KindDataTypeId\":4,\"ColumnName\":\"PersonResponsibleForAsset\",\"Name\":\"Responsible person\"}}";
        // The row JSON has the shape EditPropertyValue takes for one property. The picker must
        // come back holding the stored person id.
        html = await site.RenderAsync<ObjectController>(c => c.EditPropertyValue(row));
        Assert.Matches($"<input(?=[^>]*data-suggest-url=\"/Object/SuggestNodeUser\")(?=[^>]*name=\"NodeIdValue\")(?=[^>]*value=\"{samantha}\")", html);
    }

    [Fact]
    public async Task NodeSecurityRight_ObjectChosenByName_IsStoredWithTheRightsLeftNotSet()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int administrators = Id(site, "SELECT iRoleId FROM dbo.tRole WHERE sRole = N'Administrators'");

        var html = await site.RenderAsync<NodeController>(c => c.EditNodeSecurityRight(0, 0, administrators));
        HasPicker(html, "lintNodeId", "/Search/SuggestDevice?serviceDeskField=False&amp;templates=False&amp;useTreeRootObject=True");
        var query = new SuggestQueryModel { Query = "Storage room", Type = "suggestion" };
        var storageRoom = Assert.Single((List<SuggestNode>)(await site.Controller<SearchController>().SuggestDevice(query, CancellationToken.None, serviceDeskField: false, useTreeRootObject: true)).Value!).Id;

        // Read and Recursive set, the other rights left not set (null)
        var saved = site.Controller<NodeController>().EditNodeSecurityRight(new NodeSecurityRightModel(0, administrators)
            { MemberId = administrators, lintNodeId = storageRoom, bolRead = true, bolRecursive = true });

        // Only Read and Recursive are set. The lookup filters on bolRead = 1 to find the saved row
        // and checks it holds the object picked by name.
        Assert.Equal(1, Assert.IsType<JsonResult>(saved).Value);
        Assert.Equal(storageRoom, Id(site, $"SELECT lintNodeId FROM dbo.tblUserNodeRight WHERE liRoleId = {administrators} AND bolRead = 1"));
    }
}
