/*
 * Drives GroupsController and UsersController built by the shared ProgramProvider for a person id,
 * a path and an optional query string. Each test opens its own scope. The administrators are made
 * with an extra argument to NewPerson, and only they pass the write check here. Options builds
 * query options for a given controller, so a $filter supplied when the controller was created
 * reaches Get.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OData.Deltas;
using Microsoft.AspNetCore.OData.Results;
using Microsoft.Extensions.DependencyInjection;
using Mimerex.RestApi.Controllers;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Models.Common;
using Xunit;

namespace Mimerex.RestApi.Tests;

/// <summary>
/// The Groups set's actions (and a person's GroupMembership), taken from the program's provider,
/// on persons of a fresh database.
/// </summary>
[Collection(ProgramProviderCollection.Name)]
public class GroupsTests(ProgramProvider program)
{
    [Fact]
    public async Task AGroupCreatedWithAMemberIsFoundByFilterWithItsMember()
    {
        int adminId = program.NewPerson("group admin", 3);
        int memberId = program.NewPerson("field worker");
        int otherId = program.NewPerson("office worker");
        using var scope = program.Services.CreateScope();

        var created = await program.Controller<GroupsController>(scope, adminId, "Groups")
            .Post(new Group { Name = "Field team", Description = "On the road", Users = [new User { Id = memberId }] }, CancellationToken.None);
        var group = Assert.IsType<CreatedODataResult<Group>>(created).Entity;

        // A fresh controller carries the query string, because the filter comes from its request.
        var list = program.Controller<GroupsController>(scope, adminId, "Groups", "?$filter=name eq 'Field team'");
        var page = await list.Get(program.Options<Group>(list), CancellationToken.None);
        // Single also proves that no other group in the collection's shared database matches the
        // name.
        Assert.Equal(group.Id, Assert.Single(page).Id);

        var member = await program.Controller<GroupsController>(scope, adminId, "Groups").GetMember(group.Id!.Value, memberId, CancellationToken.None);
        Assert.Equal("field worker", Assert.IsType<User>(Assert.IsType<OkObjectResult>(member).Value).Name);
        // A person outside the group gives NotFoundException from GetMember rather than an empty
        // result.
        await Assert.ThrowsAsync<NotFoundException>(() => program.Controller<GroupsController>(scope, adminId, "Groups").GetMember(group.Id.Value, otherId, CancellationToken.None));

        var users = program.Controller<UsersController>(scope, adminId, "Users");
        var membership = await users.GroupMembership(memberId, program.Options<Group>(users), CancellationToken.None);
        // Everyone's group holds every person; the new group holds the member directly.
        var fieldTeam = Assert.Single(membership, g => g.Id == group.Id);
        // The flag is read from the group's dynamic properties, set for the membership created by
        // the Post.
        Assert.Equal(true, fieldTeam.DynamicProperties["isDirectMembership"]);
    }

    [Fact]
    public async Task AGroupIsChangedByPatchLosesItsMemberAndIsDeleted()
    {
        int adminId = program.NewPerson("group admin 3", 3);
        int memberId = program.NewPerson("temporary member");
        using var scope = program.Services.CreateScope();

        var groups = program.Controller<GroupsController>(scope, adminId, "Groups");
        var group = Assert.IsType<CreatedODataResult<Group>>(await groups.Post(new Group { Name = "Project team", Users = [new User { Id = memberId }] }, CancellationToken.None)).Entity;
        int groupId = group.Id!.Value;

        // Only Name is set in the delta, so the other properties keep their values.
        var change = new Delta<Group>();
        change.TrySetPropertyValue(nameof(Group.Name), "Project team B");
        groups.Patch(groupId, change);
        var read = Assert.IsType<Group>(Assert.IsType<OkObjectResult>(await groups.Get(groupId, program.Options<Group>(groups), CancellationToken.None)).Value);
        Assert.Equal("Project team B", read.Name);

        // Once removed, the member gives NotFoundException, the same as a person who was never in
        // the group.
        groups.DeleteMember(groupId, memberId);
        await Assert.ThrowsAsync<NotFoundException>(() => groups.GetMember(groupId, memberId, CancellationToken.None));

        groups.Delete(groupId);
        // After Delete, reading the group by its id gives NotFoundException.
        await Assert.ThrowsAsync<NotFoundException>(() => groups.Get(groupId, program.Options<Group>(groups), CancellationToken.None));
    }

    [Fact]
    public async Task AnUnknownGroupIsNotFoundAndWritingForbiddenWithoutAnAdministratorRole()
    {
        int adminId = program.NewPerson("group admin 2", 3);
        int plainId = program.NewPerson("no admin role");
        using var scope = program.Services.CreateScope();

        var controller = program.Controller<GroupsController>(scope, adminId, "Groups");
        // 999999 is taken as an id no group has; PostMember to it also reports NotFoundException.
        await Assert.ThrowsAsync<NotFoundException>(() => controller.Get(999999, program.Options<Group>(controller), CancellationToken.None));
        Assert.Throws<NotFoundException>(() => controller.PostMember(999999, new User { Id = plainId }));

        // The same request made as a person without the administrator argument is refused with
        // this message.
        var refused = await Assert.ThrowsAsync<ForbiddenException>(() => program.Controller<GroupsController>(scope, plainId, "Groups")
            .Post(new Group { Name = "Own group" }, CancellationToken.None));
        Assert.Equal("Insufficient permissions to create group.", refused.Message);
    }
}
