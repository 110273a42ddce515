/*
 * Tests asset management commands on a freshly registered site by calling controller actions
 * directly or rendering them, then checking the HTML or JSON and querying the database rows they
 * leave. Each test opens its own site in a using block, so no state is shared between tests.
 * Sample objects are found by hostname through Host, which relies on Id for the scalar query.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The asset management commands' actions on a fresh site (FreshSiteRecordsTests.Registered), as the
/// handlers reach them: the relations map's relation form (LinkDiagram Edit) and the forms that post to
/// actions checking the antiforgery token.
/// </summary>
public class AmCommandsTests
{
    /// <summary>
    /// Runs one scalar query with named parameters and converts the answer with Convert.ToInt32. It
    /// serves both id lookups and COUNT(*) checks.
    /// </summary>
    static int Id(ViewRendering site, string sql, params (string Name, object Value)[] parameters) => Convert.ToInt32(site.Scalar(sql, parameters));

    /// <summary>
    /// Finds an object's NodeId from its NodeCust hostname. The sample rows carry the " (Sample)"
    /// suffix, so the full name must be given.
    /// </summary>
    static int Host(ViewRendering site, string name) => Id(site, "SELECT NodeId FROM dbo.NodeCust WHERE Hostname = @name", ("name", name));

    [Fact]
    public async Task RelationForm_PostsItsSourceObject_AndMakesTheRelation()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int server1 = Host(site, "Server1 (Sample)"), server2 = Host(site, "Server2 (Sample)");

        var html = await site.RenderAsync<LinkDiagramController>(c => c.Edit(server1, null, true));
        // Either attribute order is accepted, because the SourceObject.Id input may render name
        // before value or after it.
        Assert.Matches($"name=\"SourceObject.Id\"[^>]*value=\"{server1}\"|value=\"{server1}\"[^>]*name=\"SourceObject.Id\"", html);
        Assert.Contains("<select", html);

        // what the form posts: its source, the relation type chosen and the object typed in
        var form = new EditRelationViewModel { SourceObject = new ObjectSuggestViewModel { Id = server1 }, RelationTypeId = 2, TargetObjects = server2.ToString(), ShowAllTypes = true };
        // Calls the posting overload of Edit directly, with no rendering, so the form model above
        // stands in for the browser's post.
        var result = site.Controller<LinkDiagramController>().Edit(form);

        Assert.Contains("\"create\"", Newtonsoft.Json.JsonConvert.SerializeObject(Assert.IsType<JsonResult>(result).Value));
        // Exactly one live relation (RemovedDate NULL) of type 2 must now run from Server1 to
        // Server2.
        Assert.Equal(1, Id(site, "SELECT COUNT(*) FROM dbo.NodeRelation WHERE BeginNodeId = @b AND EndNodeId = @e AND NodeRelationTypeId = 2 AND RemovedDate IS NULL", ("b", server1), ("e", server2)));
    }

    [Fact]
    public void RelationEdited_AnswersTheChangedLink()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int server1 = Host(site, "Server1 (Sample)"), n1 = Host(site, "N1 (Sample)");
        // the sample link Server1 - N1 ("Connected to"), which has no custom field values
        int relation = Id(site, "SELECT id FROM dbo.NodeRelation WHERE BeginNodeId = @b AND EndNodeId = @e AND RemovedDate IS NULL", ("b", server1), ("e", n1));

        // With a RelationId and no SourceObject, Edit changes the existing sample link instead of
        // making a new one.
        var result = site.Controller<LinkDiagramController>().Edit(new EditRelationViewModel { RelationId = relation, RelationTypeId = 2 });

        string answer = Newtonsoft.Json.JsonConvert.SerializeObject(Assert.IsType<JsonResult>(result).Value);
        Assert.Contains("\"changedRel\":{", answer);
        // A count of 1 shows the link was changed in place and no second live link of type 2 was
        // added.
        Assert.Equal(1, Id(site, "SELECT COUNT(*) FROM dbo.NodeRelation WHERE BeginNodeId = @b AND EndNodeId = @e AND NodeRelationTypeId = 2 AND RemovedDate IS NULL", ("b", server1), ("e", n1)));
    }

    [Fact]
    public async Task FormsOfActionsCheckingTheAntiforgeryToken_SendIt()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Host(site, "PC1 (Sample)");

        var addDocument = await site.RenderAsync<AMDocumentController>(c => c.LinkDocumentPost(new[] { pc1 }, null));
        var ticketRelation = await site.RenderAsync<ObjectController>(c => c.AddTicketRelation(pc1.ToString()));

        foreach (var html in new[] { addDocument, ticketRelation })
            Assert.Contains("name=\"__RequestVerificationToken\"", html);
        Assert.Contains("name=\"DocumentId\"", addDocument);
        Assert.Contains("name=\"ObjectIdsJson\"", addDocument);
        Assert.Contains("name=\"TicketId\"", ticketRelation);
    }
}
