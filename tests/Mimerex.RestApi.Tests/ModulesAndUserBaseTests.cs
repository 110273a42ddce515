/*
 * Builds ModulesController and UserBaseController through ProgramProvider for a chosen person.
 * Modules lists nothing because no licence key is accepted. UserBase returns a person to an
 * administrator both by id and through a $filter, but throws ForbiddenException for a plain person
 * reading someone else.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The Modules and UserBase sets, their actions taken from the program's provider, on a fresh
/// database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class ModulesAndUserBaseTests(ProgramProvider program)
{
    [Fact]
    public void ModulesListsNoModuleAsNoKeyIsAccepted()
    {
        int personId = program.NewPerson("modules reader");
        using var scope = program.Services.CreateScope();

        // Get returns the activated modules, which are empty here.
        Assert.Empty(program.Controller<ModulesController>(scope, personId, "Modules").Get());
    }

    [Fact]
    public async Task UserBaseReadsAPersonAsTheUserServiceLetsTheCaller()
    {
        int adminId = program.NewPerson("base admin", 3);
        int colleagueId = program.NewPerson("base colleague");
        int strangerId = program.NewPerson("base stranger");
        using var scope = program.Services.CreateScope();

        var admin = program.Controller<UserBaseController>(scope, adminId, "UserBase");
        var read = Assert.IsType<OkObjectResult>(await admin.Get(colleagueId, program.Options<UserBase>(admin), CancellationToken.None));
        Assert.Equal("base colleague", Assert.IsAssignableFrom<UserBase>(read.Value).Name);
        // A second controller carries the $filter query, which Options reads from its request.
        var listed = program.Controller<UserBaseController>(scope, adminId, "UserBase", "?$filter=id eq " + colleagueId);
        Assert.Equal(colleagueId, Assert.Single(await listed.Get(program.Options<UserBase>(listed), CancellationToken.None)).Id);

        var stranger = program.Controller<UserBaseController>(scope, strangerId, "UserBase");
        // The stranger was made without the administrator argument, and the same read by id is
        // refused.
        await Assert.ThrowsAsync<ForbiddenException>(() => stranger.Get(colleagueId, program.Options<UserBase>(stranger), CancellationToken.None));
    }
}
