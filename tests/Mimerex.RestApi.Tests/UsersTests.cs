/*
 * Calls the Users and Me controllers' actions directly, each resolved in a DI scope and acting as
 * a chosen person. Each test makes fresh persons in the shared provider's database. The tests
 * check listing through an OData filter, that Me answers with the caller, the ForbiddenException
 * messages when a person reads another without rights, and the caller's locale taken from a
 * numeric language header.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The Users and Me sets' actions, taken from the program's provider, on persons of a fresh
/// database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class UsersTests(ProgramProvider program)
{
    [Fact]
    public async Task UsersListsPersonsByFilterAndMeIsTheCaller()
    {
        // The admin is made with an extra argument of 3, unlike the other persons here, and then
        // lists the colleague through a filter on the colleague's id.
        int adminId = program.NewPerson("people admin", 3);
        int colleagueId = program.NewPerson("colleague");
        using var scope = program.Services.CreateScope();

        var users = program.Controller<UsersController>(scope, adminId, "Users", "?$filter=id eq " + colleagueId);
        var page = await users.Get(program.Options<User>(users), CancellationToken.None);
        Assert.Equal("colleague", Assert.Single(page).Name);

        var me = program.Controller<MeController>(scope, colleagueId, "Me");
        // Me is given no id, and its answer must be the calling person.
        var answer = Assert.IsType<OkObjectResult>(await me.Get(program.Options<User>(me), CancellationToken.None));
        Assert.Equal(colleagueId, Assert.IsType<User>(answer.Value).Id);
    }

    [Fact]
    public async Task AnotherPersonIsForbiddenToAPersonWithoutRights()
    {
        int readerId = program.NewPerson("plain reader");
        int otherId = program.NewPerson("other person");
        using var scope = program.Services.CreateScope();

        var users = program.Controller<UsersController>(scope, readerId, "Users");
        // Reading another person is refused with a message that names that person's id, checked
        // word for word.
        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => users.Get(otherId, program.Options<User>(users), CancellationToken.None));
        Assert.Equal($"Insufficient permissions to read person {otherId}", refused.Message);
    }

    [Fact]
    public async Task AnotherPersonsSlasAreForbiddenToAPersonWithoutRights()
    {
        int readerId = program.NewPerson("plain sla reader");
        int otherId = program.NewPerson("other sla person");
        using var scope = program.Services.CreateScope();

        var users = program.Controller<UsersController>(scope, readerId, "Users");
        // Reading that person's SLAs is refused with a different, fixed message.
        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => users.Slas(otherId, program.Options<SlaForService>(users), CancellationToken.None));
        Assert.Equal("User does not have permission to read this user.", refused.Message);
    }

    [Fact]
    public void ALanguageHeaderGivenAsANumericLocaleIdIsTheCallersLocale()
    {
        int personId = program.NewPerson("numeric language");
        using var scope = program.Services.CreateScope();

        var me = program.Controller<MeController>(scope, personId, "Me");
        // The header is set on the request in the controller's context, then read back through the
        // static property as locale 1033.
        me.HttpContext.Request.Headers["X-Mimerex-Language"] = "1033";
        Assert.Equal(1033, Mimerex.RestApi.Infrastructure.PersonPrincipal.CurrentPersonPrefferedLocaleId);
    }
}
