/*
 * Drives the Organizations controller for a person with a role of behaviour 7 and for a person
 * with no roles. Each call gets a fresh controller from the provider for its own query string.
 * Creation, a filtered list, a patch and a read by key are chained on one organization, so each
 * step sees the previous step's writes.
 */
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The Organizations set's actions, taken from the program's provider, on a fresh database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class OrganizationsTests(ProgramProvider program)
{
    [Fact]
    public async Task AnOrganizationCreatedIsFoundByFilterWithItsAddressAndChangedByPatch()
    {
        int contactManagerId = program.NewPerson("contact manager", 7);
        using var scope = program.Services.CreateScope();

        // The row of custom values the account's insert gets in the product's database (the code
        // reads accounts joined to it); the SQL Server stand-in runs no triggers, so it is laid
        // here for the account to come.
        program.Scalar("INSERT dbo.tAccountCust (liAccountId) SELECT ISNULL(MAX(iAccountId), 0) + 1 FROM dbo.tAccount; SELECT 1");
        // Created with a city and an e-mail, which the list and the later read must return
        // unchanged.
        var created = await program.Controller<OrganizationsController>(scope, contactManagerId, "Organizations")
            .Post(new Organization { Name = "Northwind", CityAddress1 = "Brno", Email = "info@northwind.test" }, CancellationToken.None);
        var organization = Assert.IsType<CreatedODataResult<Organization>>(created).Entity;
        Assert.Equal("Brno", organization.CityAddress1);

        // Filtered by the name just given, so exactly one row is expected.
        var list = program.Controller<OrganizationsController>(scope, contactManagerId, "Organizations", "?$filter=name eq 'Northwind'");
        var page = await list.Get(program.Options<Organization>(list), CancellationToken.None);
        var found = Assert.Single(page);
        Assert.Equal(organization.Id, found.Id);
        Assert.Equal("info@northwind.test", found.Email);

        // The delta carries only Name and ZipAddress2. CityAddress1 is left out, so the read below
        // shows whether Patch keeps fields it wasn't given.
        var change = new Delta<Organization>();
        change.TrySetPropertyValue(nameof(Organization.Name), "Northwind Ltd");
        change.TrySetPropertyValue(nameof(Organization.ZipAddress2), "602 00");
        // Each action gets its own controller, because a controller's request context is fixed
        // when it is built.
        await program.Controller<OrganizationsController>(scope, contactManagerId, "Organizations").Patch(organization.Id, change);
        var changed = program.Controller<OrganizationsController>(scope, contactManagerId, "Organizations");
        // Get by key answers an OkObjectResult whose value is the organization.
        var read = Assert.IsType<Organization>(Assert.IsType<Microsoft.AspNetCore.Mvc.OkObjectResult>(
            await changed.Get(organization.Id, program.Options<Organization>(changed), CancellationToken.None)).Value);
        Assert.Equal(("Northwind Ltd", "Brno", "602 00"), (read.Name, read.CityAddress1, read.ZipAddress2));
    }

    [Fact]
    public async Task AnUnknownOrganizationIsNotFoundAndCreatingForbiddenWithoutAContactRole()
    {
        int contactManagerId = program.NewPerson("contact manager 2", 7);
        int plainId = program.NewPerson("no contact role");
        using var scope = program.Services.CreateScope();

        var controller = program.Controller<OrganizationsController>(scope, contactManagerId, "Organizations");
        // An id taken to be absent from the fresh database.
        await Assert.ThrowsAsync<NotFoundException>(() => controller.Get(999999, program.Options<Organization>(controller), CancellationToken.None));

        // The person with no roles is refused, and the exact message is checked.
        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => program.Controller<OrganizationsController>(scope, plainId, "Organizations")
            .Post(new Organization { Name = "Contoso" }, CancellationToken.None));
        Assert.Equal("Insufficient permissions to create organization.", refused.Message);
    }
}
