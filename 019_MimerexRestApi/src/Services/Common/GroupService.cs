using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using static Mimerex.API.Common.PersonRights;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.OData.Deltas;

namespace Mimerex.RestApi.Services.Common
{
	/// <summary>
	/// Groups (roles) read through the group repository and written through the core library's role
	/// and person services, which keep the memberships, rights caches and audit log. Writing needs
	/// one of the roles the site's group administration admits (administrator, settings manager);
	/// the core services' own refusals (the administrators' group) become 403.
	/// </summary>
	public class GroupService : BaseService, IGroupService
	{
		private readonly IGroupRepository groupRepository;
		private readonly IRoleService roleService;
		private readonly IRoleRepository roleRepository;
		private readonly IPersonService apiPersonService;
		private readonly IPersonRepository apiPersonRepository;
		private readonly IPersonRightsService apiPersonRightsService;
		private readonly IUserService userService;

		public GroupService(IGroupRepository groupRepository, IRoleService roleService, IRoleRepository roleRepository, IPersonService apiPersonService,
			IPersonRepository apiPersonRepository, IPersonRightsService apiPersonRightsService, IUserService userService)
		{
			this.groupRepository = groupRepository;
			this.roleService = roleService;
			this.roleRepository = roleRepository;
			this.apiPersonService = apiPersonService;
			this.apiPersonRepository = apiPersonRepository;
			this.apiPersonRightsService = apiPersonRightsService;
			this.userService = userService;
		}

		public async Task<IEnumerable<QueryResult<Group>>> GetByParamsAsync(IQueryParams queryParams, int? memberId, CancellationToken cancellationToken)
		{
			return await groupRepository.GetByParamsAsync(queryParams, memberId, cancellationToken);
		}

		public async Task<Group> GetById(IQueryParams queryParams, CancellationToken cancellationToken)
		{
			var results = await groupRepository.GetByParamsAsync(queryParams, null, cancellationToken);
			return results.Select(r => r.Result).FirstOrDefault();
		}

		/// <summary>
		/// A standard group; the users the body names become its members. Answers the group as a
		/// GET reads it.
		/// </summary>
		public async Task<Group> Create(Group group, CancellationToken cancellationToken)
		{
			CheckRightsToManageGroups("create");

			var role = new tRole
			{
				sRole = group.Name,
				sDesc = group.Description,
				bRoleEveryone = false,
				dRoleCreated = DateTime.UtcNow,
				AdDistributionGroup = group.IsADDistributionGroup ?? false,
				sRoleAdGuid = group.ADGuid,
				AdPath = group.ADPath,
				DistributionEmail = group.DistributionEmail,
				AzureAdObjectId = group.AadObjectId,
				RoleBehaviorId = (int)RoleBehavior.BehaviorId.Standard
			};

			int groupId;
			try
			{
				groupId = roleService.Create(role);
			}
			catch (ArgumentException e)
			{
				throw new BadRequestException(e.Message);
			}

			foreach (var user in group.Users ?? [])
			{
				AddMember(groupId, user.Id ?? 0);
			}

			return await GetById(new ODataQueryParams(groupId), cancellationToken);
		}

		public void Patch(int key, Delta<Group> item)
		{
			if (item == null)
			{
				throw new BadRequestException();
			}

			CheckRightsToManageGroups("update");
			var role = GetRole(key);

			var changedProps = item.GetChangedPropertyNames();
			ODataHelper.UpdateValueIfChanged(nameof(Group.Name), nameof(tRole.sRole), item, role, changedProps);
			ODataHelper.UpdateValueIfChanged(nameof(Group.Description), nameof(tRole.sDesc), item, role, changedProps);
			ODataHelper.UpdateValueIfChanged(nameof(Group.IsADDistributionGroup), nameof(tRole.AdDistributionGroup), item, role, changedProps);
			ODataHelper.UpdateValueIfChanged(nameof(Group.ADGuid), nameof(tRole.sRoleAdGuid), item, role, changedProps);
			ODataHelper.UpdateValueIfChanged(nameof(Group.ADPath), nameof(tRole.AdPath), item, role, changedProps);
			ODataHelper.UpdateValueIfChanged(nameof(Group.DistributionEmail), nameof(tRole.DistributionEmail), item, role, changedProps);
			ODataHelper.UpdateValueIfChanged(nameof(Group.AadObjectId), nameof(tRole.AzureAdObjectId), item, role, changedProps);

			OrForbidden(() => roleService.Update(role));
		}

		public void Delete(int key)
		{
			CheckRightsToManageGroups("delete");
			GetRole(key);

			try
			{
				OrForbidden(() => roleService.Delete(key));
			}
			catch (ArgumentException e)
			{
				// A system group (everyone, administrators, ...) can't be deleted.
				throw new BadRequestException(e.Message);
			}
		}

		/// <summary>
		/// The person as the user service lets the caller read it, when the person is a member of
		/// the group (directly or through a group in it); else null.
		/// </summary>
		public async Task<User?> GetMember(int groupId, int userId, CancellationToken cancellationToken)
		{
			GetRole(groupId);
			if (!roleService.GetMembers(groupId, includeRemoved: true, includeDisabled: true, includeHidden: true).Any(p => p.iPersonId == userId))
			{
				return null;
			}

			return await userService.GetById(new ODataQueryParams(userId), cancellationToken);
		}

		public void AddPersonToGroup(int groupId, int userId)
		{
			CheckRightsToManageGroups("update");
			GetRole(groupId);
			AddMember(groupId, userId);
		}

		public void RemoveUserFromGroup(int groupId, int userId)
		{
			CheckRightsToManageGroups("update");
			GetRole(groupId);
			GetPerson(userId);
			OrForbidden(() => apiPersonService.RemoveFromGroup(userId, groupId));
		}

		private void AddMember(int groupId, int userId)
		{
			GetPerson(userId);
			try
			{
				apiPersonService.AddToGroup(userId, [groupId]);
			}
			catch (InvalidOperationException e)
			{
				// The person service refuses a change of the administrators' group to one who may
				// not manipulate administrators.
				throw new ForbiddenException(e.Message);
			}
		}

		private tRole GetRole(int groupId)
		{
			return roleRepository.GetById(groupId) ?? throw new NotFoundException($"Group {groupId} not found");
		}

		private void GetPerson(int userId)
		{
			tPerson? person;
			try
			{
				person = apiPersonRepository.GetById(userId);
			}
			catch (InvalidOperationException)
			{
				person = null;
			}
			if (person == null)
			{
				throw new NotFoundException($"User {userId} not found");
			}
		}

		/// <summary>
		/// The core role and person services refuse a change of the administrators' group with a
		/// plain Exception carrying the localized "access denied" text.
		/// </summary>
		private static void OrForbidden(Action change)
		{
			try
			{
				change();
			}
			catch (Exception e) when (e.GetType() == typeof(Exception))
			{
				throw new ForbiddenException(e.Message);
			}
		}

		private void CheckRightsToManageGroups(string operation)
		{
			if (!apiPersonRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, GlobalRoles.Administration | GlobalRoles.SDAdministration, true))
			{
				throw new ForbiddenException($"Insufficient permissions to {operation} group.");
			}
		}
	}
}
