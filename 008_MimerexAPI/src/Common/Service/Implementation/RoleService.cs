/*
 * Manages roles (groups): creating, reading, updating and deleting them, nesting one role inside
 * another, and checking role membership. Update, Delete, AddToRole and RemoveFromRole first use
 * IsMemberOfAnotherRole to see whether a role is, or belongs to, the Administrators behavior role,
 * and if so require the current person to pass CanManipulateWithAdmin. Delete clears the role's
 * dependent rows inside one database transaction, while AddToRole and RemoveFromRole take a static
 * lock before changing membership and refreshing derived caches. After the data change succeeds,
 * Create, Update, Delete, AddToRole and RemoveFromRole write a tenant audit record.
 */
namespace Mimerex.API.Common.Service.Implementation;

internal class RoleService : ServiceBase, IRoleService
{
	/// <summary>
	/// Static, so it is shared by every RoleService instance in the process. AddToRole and
	/// RemoveFromRole therefore run their membership transactions and cache refreshes one at a
	/// time.
	/// </summary>
	private static readonly object serviceLock = new();
	private readonly IDbContext dbContext;
	private readonly IRoleRepository roleRepository;
	private readonly AM.Repository.IObjectRightRepository userNodeRightRepository;
	private readonly IPersonRightsService personRightsService;
	private readonly ISectionRightRepository sectionRightsRepository;
	private readonly ISlaRightsRepository slaRightsRepository;
	private readonly IKindRightRepository kindRightRepository;
	private readonly ICurrentPersonService currentPersonService;
	private readonly IPersonRepository personRepository;
	private readonly IChangeSolverService changeSolverService;
	private readonly ISharedViewRepository sharedViewRepository;
	private readonly ITicketTemplateRepository ticketTemplateRepository;
	private readonly ITicketStateRepository ticketStateRepository;
	private readonly ITenantLogService tenantLogService;
	private readonly IEmailSubscriptionsRepository emailSubscriptionsRepository;

	public RoleService(IDbContext dbContext, IRoleRepository roleRepository, ISlaRightsRepository slaRightsRepository, ISectionRightRepository sectionRightsRepository, IPersonRightsService personRightsService, AM.Repository.IObjectRightRepository userNodeRightRepository, IKindRightRepository kindRightRepository, ICurrentPersonService currentPersonService, IPersonRepository personRepository, IChangeSolverService changeSolverService, ISharedViewRepository sharedViewRepository, ITicketTemplateRepository ticketTemplateRepository, ITicketStateRepository ticketStateRepository, ITenantLogService tenantLogService, IEmailSubscriptionsRepository emailSubscriptionsRepository)
	{
		this.dbContext = dbContext;
		this.roleRepository = roleRepository;
		this.slaRightsRepository = slaRightsRepository;
		this.sectionRightsRepository = sectionRightsRepository;
		this.personRightsService = personRightsService;
		this.userNodeRightRepository = userNodeRightRepository;
		this.kindRightRepository = kindRightRepository;
		this.currentPersonService = currentPersonService;
		this.personRepository = personRepository;
		this.changeSolverService = changeSolverService;
		this.sharedViewRepository = sharedViewRepository;
		this.ticketTemplateRepository = ticketTemplateRepository;
		this.ticketStateRepository = ticketStateRepository;
		this.tenantLogService = tenantLogService;
		this.emailSubscriptionsRepository = emailSubscriptionsRepository;
	}

	/// <summary>
	/// Builds a plain member group, never the everyone role, stamps it with the UTC creation time
	/// and leaves the Azure AD fields null unless given. Validation and saving are left to
	/// Create(tRole).
	/// </summary>
	public int Create(string name, string description, string azureAdObjectId = null, int? azureAdTenantId = null)
	{
		Log.Trace("{Name} {Description}", name, description);

		var role = new tRole
		{
			sRole = name,
			bRoleEveryone = false,
			dRoleCreated = DateTime.UtcNow,
			sDesc = description,
			AzureAdObjectId = azureAdObjectId,
			AzureAdTenantId = azureAdTenantId,
			RoleBehaviorId = (int)RoleBehavior.BehaviorId.MemberGroup
		};

		return this.Create(role);
	}

	public int Create(tRole role)
	{
		// The name must contain a non-whitespace character and be at most 255 characters long. A
		// 255-character name passes; a 256-character name throws ArgumentException.
		if (string.IsNullOrWhiteSpace(role.sRole))
		{
			throw new ArgumentException("Role name cannot be null or empty.", nameof(role.sRole));
		}

		if (role.sRole.Length > 255)
		{
			throw new ArgumentException("Role name cannot be longer than 255 characters.", nameof(role.sRole));
		}

		this.roleRepository.Create(role);
		// This runs after the repository call, so the logged ID and the returned ID are whatever
		// value the repository left in role.iRoleId.
		this.tenantLogService.LogAuditRecord(AuditLog.MessageType.GroupCreated, new List<KeyValuePair<string, string>>
		{
			new("Name", role.sRole),
			new("ID", role.iRoleId.ToString())
		}, true);

		return role.iRoleId;
	}

	public tRole GetById(int id)
	{
		Log.Trace("{Id}", id);

		// Existence is checked first, so an unknown id throws ArgumentException with the localized
		// RoleDoesNotExist message.
		return !this.roleRepository.Exists(id)
			? throw new ArgumentException(Resources.Localization.RoleDoesNotExist)
			: this.roleRepository.GetById(id);
	}

	public void Update(tRole role)
	{
		Log.Trace("");

		if (!this.roleRepository.Exists(role.iRoleId))
		{
			throw new ArgumentException(Resources.Localization.RoleDoesNotExist);
		}

		// Because of short-circuit evaluation, person.iPersonId is read only when the role is
		// Administrators or a member of it. The existence check above keeps IsMemberOfAnotherRole
		// from throwing for an unknown id.
		var person = this.currentPersonService.Get();
		if (this.IsMemberOfAnotherRole(role.iRoleId, roleBehaviorId: (int)RoleBehavior.BehaviorId.Administrators) && !this.personRightsService.CanManipulateWithAdmin(person.iPersonId))
		{
			throw new Exception(Resources.Localization.AccesDeniedUpdateGroup);
		}

		this.roleRepository.Update(role);

		this.tenantLogService.LogAuditRecord(AuditLog.MessageType.GroupChanged, new List<KeyValuePair<string, string>>
		{
			new("Name", role.sRole),
			new("ID", role.iRoleId.ToString())
		}, true);
	}

	/// <summary>
	/// The checks run in a fixed order: the role must exist, the repository must allow deletion,
	/// and the admin guard must pass. Only then does any data change.
	/// </summary>
	public void Delete(int id)
	{
		Log.Trace("{Id}", id);
		if (!this.roleRepository.Exists(id))
		{
			throw new ArgumentException($"Role with ID {id} does not exist.");
		}

		if (!this.roleRepository.CanBeDeleted(id))
		{
			throw new ArgumentException($"Role with ID {id} can not be deleted.");
		}

		var person = this.currentPersonService.Get();
		if (this.IsMemberOfAnotherRole(id, roleBehaviorId: (int)RoleBehavior.BehaviorId.Administrators) && !this.personRightsService.CanManipulateWithAdmin(person.iPersonId))
		{
			throw new Exception(Resources.Localization.AccesDeniedDeleteGroup);
		}

		// The role is loaded before its row is removed so its name is still available for the
		// audit record written after commit.
		var role = this.GetById(id);
		using (var connection = this.dbContext.GetScope())
		{
			connection.BeginTransaction();

			// Each request currently solved by this group has its solving group changed to -1. The
			// system person is recorded as the one making the change, and the flag skips logging
			// the assignment to the main solver.
			var systemPersonId = this.personRepository.GetSystem().iPersonId;
			var requestIds = this.roleRepository.GetRequestIdsSolvingByGroups(new List<int> { id });
			foreach (var requestId in requestIds)
			{
				this.changeSolverService.Change(requestId, solvingRoleId: -1, loggedPersonId: systemPersonId, flags: Ticket.ChangeSolverFlags.DontLogAssignToMainSolver);
			}

			// delete relations in other tables
			this.sharedViewRepository.DeleteRecipientsByRoleId(id);
			// Every dependent row is cleared before the role itself is deleted, and all of it runs
			// in the same transaction as the solver changes above.
			this.ticketTemplateRepository.RemoveSolverGroupFromAll(id);
			this.ticketStateRepository.RemoveSolverGroupFromAll(id);
			this.slaRightsRepository.DeleteByRoleId(id);
			this.sectionRightsRepository.DeleteByRoleId(id);
			this.sectionRightsRepository.DeleteByRequesterRoleId(id);
			this.emailSubscriptionsRepository.DeleteByRoleId(id);
			// The cache is refreshed only after both section-right deletions, so it is rebuilt
			// without this role's rows.
			this.sectionRightsRepository.UpdateSectionRightsCache();
			this.userNodeRightRepository.DeleteByRoleId(id, person.iPersonId);
			this.kindRightRepository.DeleteByRoleId(id);
			this.roleRepository.RemoveAllRoleMembership(id, person.iPersonId);
			// This runs before roleRepository.Delete because its GetById call needs the role row
			// to still exist.
			this.RemoveAllDataQueryPermissionsForRole(id);
			this.roleRepository.Delete(id);

			// If any earlier step throws, the commit is never reached and the audit record below
			// is not written.
			connection.CommitTransaction();
		}

		this.tenantLogService.LogAuditRecord(AuditLog.MessageType.GroupDeleted, new List<KeyValuePair<string, string>>
		{
			new("Name", role.sRole),
			new("ID", role.iRoleId.ToString())
		}, true);
	}

	/// <summary>
	/// Writes one audit record naming the group and then a "Query name"/"Query Id" pair for each
	/// data query the role has permission on. For two queries the record holds six entries. The
	/// permissions are removed afterwards.
	/// </summary>
	private void RemoveAllDataQueryPermissionsForRole(int roleId)
	{
		Log.Trace("{RoleId}", roleId);

		var role = this.GetById(roleId);
		var logEntries = new List<KeyValuePair<string, string>>
		{
			new("Group", role.sRole),
			new("Group Id", roleId.ToString())
		};

		foreach (var query in this.roleRepository.GetAllDataQueriesForRole(roleId))
		{
			logEntries.Add(new KeyValuePair<string, string>("Query name", query.Name));
			logEntries.Add(new KeyValuePair<string, string>("Query Id", query.id.ToString()));
		}

		// The record is written before the removal because the query list is read from the
		// permissions about to be deleted.
		this.tenantLogService.LogAuditRecord(AuditLog.MessageType.QueryPermissionDeleted, logEntries, true);

		this.roleRepository.RemoveAllDataQueryPermissionsForRole(roleId);
	}

	/// <summary>
	///   Adds the member role to another role.
	/// </summary>
	/// <param name="addedRoleId">The  ID of the role which needs to be added to another.</param>
	/// <param name="intoRoleId">The ID of the role to which the member roles needs to be added to.</param>
	public void AddToRole(int addedRoleId, int intoRoleId)
	{
		Log.Trace("{AddedRoleId} {IntoRoleId}", addedRoleId, intoRoleId);

		// The guard blocks the call if either role is Administrators or a member of it and the
		// current person lacks CanManipulateWithAdmin.
		var person = this.currentPersonService.Get();
		// Both the added group and the target group are checked against Administrators.
		if ((this.IsMemberOfAnotherRole(addedRoleId, roleBehaviorId: (int)RoleBehavior.BehaviorId.Administrators) || this.IsMemberOfAnotherRole(intoRoleId, roleBehaviorId: (int)RoleBehavior.BehaviorId.Administrators)) && !this.personRightsService.CanManipulateWithAdmin(person.iPersonId))
		{
			throw new Exception(Resources.Localization.AccesDeniedAddGroupToGroup);
		}

		lock (serviceLock)
		{
			using var connection = this.dbContext.GetScope();
			connection.BeginTransaction();
			// The current person is recorded as the author of the change, falling back to the
			// system person when Get returns null.
			var systemPerson = this.currentPersonService.Get() ?? this.personRepository.GetSystem();
			this.roleRepository.AddToRole(addedRoleId, intoRoleId, systemPerson.iPersonId);
			// The included-role data and the section-rights cache are refreshed inside the same
			// transaction as the membership change.
			this.personRepository.GrowIncludedRolePerson();
			this.sectionRightsRepository.UpdateSectionRightsCache();
			connection.CommitTransaction();
		}

		this.tenantLogService.LogAuditRecord(AuditLog.MessageType.MemberAddToGroup, new List<KeyValuePair<string, string>>
		{
			new("Parent group ID", intoRoleId.ToString()),
			new("Child group ID", addedRoleId.ToString())
		}, true);
	}

	/// <summary>
	///   Removes the member role from another role.
	/// </summary>
	/// <param name="removedRoleId">The ID of the role which needs to be removed from another role.</param>
	/// <param name="fromRoleId">The ID of the role the member role needs to be removed from.</param>
	public void RemoveFromRole(int removedRoleId, int fromRoleId)
	{
		Log.Trace("{RemovedRoleId} {FromRoleId}", removedRoleId, fromRoleId);

		var person = this.currentPersonService.Get();
		// Only the removed role is checked against Administrators here; the role it is removed
		// from is not.
		if (this.IsMemberOfAnotherRole(removedRoleId, roleBehaviorId: (int)RoleBehavior.BehaviorId.Administrators) && !this.personRightsService.CanManipulateWithAdmin(person.iPersonId))
		{
			throw new Exception(Resources.Localization.AccesDeniedRemoveGroupFromGroup);
		}

		lock (serviceLock)
		{
			using var connection = this.dbContext.GetScope();
			connection.BeginTransaction();
			var systemPerson = this.currentPersonService.Get() ?? this.personRepository.GetSystem();
			this.roleRepository.RemoveFromRole(removedRoleId, fromRoleId, systemPerson.iPersonId);
			// This mirrors AddToRole, shrinking the included-role data instead of growing it
			// before the section-rights cache refresh.
			this.personRepository.ReduceIncludedRolePerson();
			this.sectionRightsRepository.UpdateSectionRightsCache();
			connection.CommitTransaction();
		}

		this.tenantLogService.LogAuditRecord(AuditLog.MessageType.MemberRemoveFromGroup, new List<KeyValuePair<string, string>>
		{
			new("Parent group ID", fromRoleId.ToString()),
			new("Child group ID", removedRoleId.ToString())
		}, true);
	}

	/// <summary>
	///   Determines whether the role is a member of another role.
	/// </summary>
	/// <param name="roleId">The ID of the role which needs to be checked to be the member of another role.</param>
	/// <param name="memberRoleId">The ID of the role to which the member role needs to belong to.</param>
	/// <param name="roleBehaviorId">The ID of the role behavior, typically a behavior expressed as value of enum <see cref="RoleBehavior.BehaviorId" />.</param>
	/// <returns>True if the role is a member of another role.</returns>
	public bool IsMemberOfAnotherRole(int roleId, int? memberRoleId = null, int? roleBehaviorId = null)
	{
		Log.Trace("{RoleId} {MemberRoleId} {RoleBehaviorId}", roleId, memberRoleId, roleBehaviorId);

		// An id of 0 or an unknown id throws ArgumentException before anything else is checked.
		if (roleId == 0 || !this.roleRepository.Exists(roleId))
		{
			throw new ArgumentException(string.Format(Resources.Localization.InvalidRoleId, roleId));
		}

		// At least one target is required. When both are given, memberRoleId is used and
		// roleBehaviorId is ignored.
		if (!memberRoleId.HasValue && !roleBehaviorId.HasValue)
		{
			throw new ArgumentException(string.Format(Resources.Localization.ArgumentException, $"{nameof(memberRoleId)}, {nameof(roleBehaviorId)}"));
		}

		if (roleBehaviorId.HasValue && !memberRoleId.HasValue)
		{
			// The behavior is resolved to that behavior's role id. Example: checking role 5
			// against Administrators when that role has id 2 sets memberRoleId to 2.
			memberRoleId = this.roleRepository.GetByBehaviorId(roleBehaviorId.Value).iRoleId;
		}

		// A role counts as a member of itself, so checking the Administrators role against
		// Administrators returns true without querying memberships.
		if (roleId == memberRoleId.Value)
		{
			return true;
		}

		var memberships = this.roleRepository.GetMembershipById(roleId);

		// The result is true only if the target id appears among the ids that GetMembershipById
		// returns for roleId.
		return memberships.Contains(memberRoleId.Value);
	}

	/// <summary>
	///   Returns all members of the current role without groups.
	/// </summary>
	public IEnumerable<tPerson> GetMembers(int roleId, bool includeRemoved = false, bool includeDisabled = false, bool includeHidden = false, bool onlyWithEmail = false)
	{
		Log.Trace("{RoleId} {IncludeRemoved} {IncludeDisabled} {IncludeHidden} {OnlyWithEmail}", roleId, includeRemoved, includeDisabled, includeHidden, onlyWithEmail);

		// An id of 0 returns an empty sequence without calling the repository. Other ids, even
		// unknown ones, go straight to the repository filters.
		return roleId == 0 ? Enumerable.Empty<tPerson>() : this.roleRepository.GetMembers(roleId, includeRemoved, includeDisabled, includeHidden, onlyWithEmail);
	}

	/// <summary>
	///   Gets all roles.
	/// </summary>
	public IEnumerable<tRole> GetAll()
	{
		Log.Trace("");
		return this.roleRepository.GetAll();
	}

	/// <summary>
	///   Gets role by name.
	/// </summary>
	public tRole GetByName(string name)
	{
		Log.Trace("{Name}", name);
		return this.roleRepository.GetByName(name);
	}

	public tRole GetByAzureObjectId(string azureAdObjectId)
	{
		Log.Trace("{AzureAdObjectId}", azureAdObjectId);
		return this.roleRepository.GetByAzureObjectId(azureAdObjectId);
	}

	public tRole GetSystemRole(RoleBehavior.BehaviorId roleBehavior)
	{
		Log.Trace("{RoleBehavior}", roleBehavior);
		// The behavior enum is cast to its integer id for the repository lookup, just as
		// IsMemberOfAnotherRole does when it resolves a behavior.
		return this.roleRepository.GetByBehaviorId((int)roleBehavior);
	}

	public IEnumerable<tPerson> GetDirectMemberUsers(int roleId)
	{
		Log.Trace("{RoleId}", roleId);
		return this.roleRepository.GetDirectMemberUsers(roleId);
	}

	public IEnumerable<int> GetDirectMemberUserIds(int roleId)
	{
		Log.Trace("{RoleId}", roleId);
		return this.roleRepository.GetDirectMemberUserIds(roleId);
	}

	public IEnumerable<tRole> GetDirectMemberRoles(int roleId)
	{
		Log.Trace("{RoleId}", roleId);
		return this.roleRepository.GetDirectMemberRoles(roleId);
	}

	public IEnumerable<int> GetRequestIdsSolvingByGroups(IEnumerable<int> roleIds, bool onlyWithoutSolver = false)
	{
		// Only the flag is traced, not the role ids. Delete calls the repository version of this
		// lookup directly, with onlyWithoutSolver left at false.
		Log.Trace("{OnlyWithoutSolver}", onlyWithoutSolver);
		return this.roleRepository.GetRequestIdsSolvingByGroups(roleIds, onlyWithoutSolver);
	}
}
