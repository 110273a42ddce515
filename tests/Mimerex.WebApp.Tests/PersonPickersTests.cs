/*
 * Checks the site's person pickers against a fresh registered site. Each test builds its own site
 * through FreshSiteRecordsTests.Registered and reads the sample records it needs by SQL. It then
 * calls one controller's suggest action with the shared "Sam" query and looks for the sample
 * person in the result's Value. Each site is disposed by its using, so the static query model is
 * the only value the tests share.
 */
using Microsoft.AspNetCore.Mvc;
using Mimerex.WebApp.Controllers.AM;
using Mimerex.WebApp.Controllers.Admin;
using Mimerex.WebApp.Controllers.Common;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Rights;
using Xunit;

namespace Mimerex.WebApp.Tests;

/// <summary>
/// The person pickers (and the asset users picker) on a fresh site with the registration's sample data (FreshSiteRecordsTests.Registered),
/// asked as the site's autocomplete asks them: a typed text with Type "suggestion".
/// </summary>
public class PersonPickersTests
{
    /// <summary>
    /// "Sam" is the first letters of "Samantha Reed (Sample)", the name every test looks for.
    /// </summary>
    static readonly SuggestQueryModel Sam = new() { Query = "Sam", Type = "suggestion" };

    static int Id(ViewRendering site, string sql) => Convert.ToInt32(site.Scalar(sql));

    [Fact]
    public void SubscribersAndNewManagerPickers_SuggestASamplePersonByTheFirstLettersOfTheName()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int james = Id(site, "SELECT iPersonId FROM dbo.tPerson WHERE sPersonLogin = N'james_sample'");

        // The subscribers picker answers with users and groups together, so the assertion below
        // uses IsPerson to keep to persons.
        var subscribers = (List<SuggestUserOrGroupModel>)((JsonResult)site.Controller<GroupController>().SuggestSubscribers(Sam)).Value!;
        var managers = (List<SuggestPersonModel>)site.Controller<UserController>().SuggestNewManager(Sam, james).Value!;

        Assert.Contains(subscribers, s => s.IsPerson && s.Name == "Samantha Reed (Sample)");
        Assert.Contains(managers, m => m.Name == "Samantha Reed (Sample)");
    }

    [Fact]
    public async Task DeputyPicker_SuggestsAColleagueOfTheSameOrganization()
    {
        using var site = FreshSiteRecordsTests.Registered();
        int james = Id(site, "SELECT iPersonId FROM dbo.tPerson WHERE sPersonLogin = N'james_sample'");
        // James's own organization, passed to SuggestDelegate as the organization the deputy is
        // sought in.
        int contoso = Id(site, "SELECT liAccountId FROM dbo.tPerson WHERE sPersonLogin = N'james_sample'");

        var result = await site.Controller<PersonController>().SuggestDelegate(Sam, james, contoso, CancellationToken.None);

        // Assert.Single fails if the predicate matches no entry or more than one.
        var deputy = Assert.Single((List<SuggestPersonModel>)result.Value!, p => p.Name == "Samantha Reed (Sample)");
        Assert.Equal("Contoso (Sample)", deputy.Organization);
        Assert.Equal("samantha.reed@contoso.com", deputy.Email);
    }

    [Fact]
    public async Task AssetUserPicker_SuggestsASamplePersonsUserObject()
    {
        using var site = FreshSiteRecordsTests.Registered();

        var result = await site.Controller<ObjectsController>().SuggestAmUsers(Sam, CancellationToken.None);

        Assert.Contains((IEnumerable<Mimerex.WebApp.Models.tblNode.SuggestAmUserModel>)result.Value!, u => u.Name == "Samantha Reed (Sample)");
    }
}
