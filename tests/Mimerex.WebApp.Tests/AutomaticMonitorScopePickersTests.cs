/*
 * Checks that two object pickers come up already filled when their page is opened again after a
 * save. Their suggestion actions cannot turn stored ids back into names, so each test first saves
 * through a controller action on a freshly registered site. It then renders the page again and
 * looks in the HTML for the picker's initial list, which must pair a sample node's id with its
 * hostname. For class ids, the test looks instead for the text input's stored value.
 */
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.ViewModels.Admin.SettingsAM.AutomaticMonitorCreation;
using Mimerex.WebApp.ViewModels.AM;
using Mimerex.WebApp.ViewModels.AM.Object.Suggest;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// Object pickers whose suggestion action reads no names for ids (Type=value answers an empty list): the page
/// starts them with the controller's Initial list, on a fresh site with the registration's sample data.
/// </summary>
public class AutomaticMonitorScopePickersTests
{
    /// <summary>
    /// The id is read back by hostname rather than hard-coded, because the database assigns it when
    /// the registration's sample data is written.
    /// </summary>
    static int Node(ViewRendering site, string name) => Convert.ToInt32(site.Scalar("SELECT NodeId FROM dbo.NodeCust WHERE Hostname = @name", ("@name", name)));

    [Fact]
    public async Task AutomaticMonitorCreation_OpenedAgain_StartsWithTheStoredObjectsAndClasses()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Node(site, "PC1 (Sample)");
        // This is the saving overload that takes the view model. It stores the scope so that the
        // parameterless overload below has something to read back, here one node id as
        // comma-separated text.
        await site.Controller<SettingsAMController>().AutomaticMonitorCreationAsync(new AutomaticMonitorCreationViewModel
        { ScopeType = AutomaticMonitorCreationScope.Selected, ScopeObjects = pc1.ToString(), ExceptionClasses = "14,21" }, CancellationToken.None);

        var html = await site.RenderAsync<SettingsAMController>(c => c.AutomaticMonitorCreationAsync(CancellationToken.None));

        // The doubled braces are interpolated-string escapes for literal JSON braces. The stored
        // id must come back paired with its hostname.
        Assert.Contains($"stored = [{{\"Id\":{pc1},\"Name\":\"PC1 (Sample)\"}}]", html);
        // Class ids are not resolved to names: the input keeps the stored text as is and carries
        // the suggestion URL.
        Assert.Contains("data-suggest-url=\"/Node/SuggestClasses\" id=\"ExceptionClasses\" name=\"ExceptionClasses\" type=\"text\" value=\"14,21\"", html);
    }

    [Fact]
    public async Task LinkDiagram_NewLinkThatExists_ShownAgainWithItsTarget()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int pc1 = Node(site, "PC1 (Sample)"), server1 = Node(site, "Server1 (Sample)");
        // A local function builds an identical model for each call, so the second Edit sees the
        // same source, target and relation type as the first.
        EditRelationViewModel Link() => new() { SourceObject = new ObjectSuggestViewModel { Id = pc1 }, TargetObjects = server1.ToString(), RelationTypeId = 4 };
        // Saving the link first makes the rendered Edit a new link that already exists, which is
        // the case under test.
        site.Controller<LinkDiagramController>().Edit(Link());

        var html = await site.RenderAsync<LinkDiagramController>(c => c.Edit(Link()));

        Assert.Contains($"chosen = [{{\"Id\":{server1},\"Name\":\"Server1 (Sample)\"}}]", html);
    }
}
