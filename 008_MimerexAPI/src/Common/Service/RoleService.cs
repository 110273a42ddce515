/*
 * Creates, reads, updates and deletes roles (groups), nests one role inside another, and answers
 * membership questions. Every change that touches the Administrators role, directly or through
 * membership, first needs the current person to pass CanManipulateWithAdmin. Delete, AddToRole and
 * RemoveFromRole hold a static lock and run their database work inside one connection-scope
 * transaction. Each then writes its audit record only after CommitTransaction returns.
 * IsMemberOfAnotherRole is the shared check behind the admin guards, and GetById is the shared
 * existence check that throws on unknown IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using static Mimerex.API.SD.Ticket;
using Mimerex.Context.DB;
using Mimerex.API.Resources;

namespace Mimerex.API.Common.Service
{
	internal class RoleService : ServiceBase, IRoleService
	{
		#region Injections

		private readonly IDbContext dbContext;
		private readonly IRoleRepository roleRepository;
		private readonly ISlaRightsRepository slaRightsRepository;
		private readonly ISectionRightRepository sectionRightsRepository;
		private readonly IPersonRightsService personRightsService;
		private readonly IObjectRightRepository userNodeRightRepository;
		private readonly IKindRightRepository kindRightRepository;
		private readonly ICurrentPersonService currentPersonService;
		private readonly IPersonRepository personRepository;
		private readonly IChangeSolverService changeSolverService;
		private readonly ISharedViewRepository sharedViewRepository;
		private readonly ITicketTemplateRepository ticketTemplateRepository;
		private readonly ITicketStateRepository ticketStateRepository;
		private readonly ITenantLogService tenantLogService;
		private readonly IEmailSubscriptionsRepository emailSubscriptionsRepository;
		#endregion

		/// <summary>
		/// The field is static, so the lock serialises structural role changes across every
		/// RoleService instance in the process, not just within one instance.
		/// </summary>
		private static readonly object serviceLock = new object();

		public RoleService(
			IDbContext dbContext,
			IRoleRepository roleRepository,
			ISlaRightsRepository slaRightsRepository,
			ISectionRightRepository sectionRightsRepository,
			IPersonRightsService personRightsService,
			IObjectRightRepository userNodeRightRepository,
			IKindRightRepository kindRightRepository,
			ICurrentPersonService currentPersonService,
			IPersonRepository personRepository,
			IChangeSolverService changeSolverService,
			ISharedViewRepository sharedViewRepository,
			ITicketTemplateRepository ticketTemplateRepository,
			ITicketStateRepository ticketStateRepository,
			ITenantLogService tenantLogService,
			IEmailSubscriptionsRepository emailSubscriptionsRepository)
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
		/// Fills in the defaults for a new role: not the everyone role, created now in UTC,
		/// Standard behavior. It then sends the role through Create(tRole), so name validation
		/// still applies.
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
				RoleBehaviorId = (int)Model.Database.RoleBehavior.BehaviorId.Standard
			};
			return Create(role);
		}

		/// <summary>
		/// Rejects names that are blank or whitespace and names longer than 255 characters before
		/// anything is stored. The audit entry and the return value both read iRoleId from the
		/// entity after roleRepository.Create, so they carry whatever ID the repository left on it.
		/// </summary>
		public int Create(tRole role)
		{
			if (string.IsNullOrWhiteSpace(role.sRole))
			{
				throw new ArgumentException("Role name cannot be null or empty.", nameof(role.sRole));
			}
			if (role.sRole.Length > 255)
			{
				throw new ArgumentException($"Role name cannot be longer than {255} characters.", nameof(role.sRole));
			}
			
			roleRepository.Create(role);
			tenantLogService.LogAuditRecord(AuditLog.MessageType.GroupCreated, new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Name", role.sRole),
				new KeyValuePair<string, string>("ID", role.iRoleId.ToString())
			});

			return role.iRoleId;
		}

		/// <summary>
		/// Unlike GetByName and GetByAzureObjectId, this throws ArgumentException for an unknown ID
		/// instead of handing back the repository result.
		/// </summary>
		public tRole GetById(int id)
		{
            Log.Trace("{Id}", id);
            if (!roleRepository.Exists(id))
			{
				throw new ArgumentException(Localization.RoleDoesNotExist);
			}

			return roleRepository.GetById(id);
		}

		public void Update(tRole role)
		{
			Log.Trace("");
			if (!roleRepository.Exists(role.iRoleId))
			{
				throw new ArgumentException(Localization.RoleDoesNotExist);
			}

			// IsMemberOfAnotherRole also returns true when the role is the Administrators role
			// itself, so editing that role or any role nested in it requires
			// CanManipulateWithAdmin.
			if (IsMemberOfAnotherRole(role.iRoleId, roleBehaviorId: (int)Model.Database.RoleBehavior.BehaviorId.Administrators)
				&& !personRightsService.CanManipulateWithAdmin(currentPersonService.Get().iPersonId))
			{
				throw new Exception(Localization.AccesDeniedUpdateGroup);
			}

			roleRepository.Update(role);
			tenantLogService.LogAuditRecord(AuditLog.MessageType.GroupChanged, new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Name", role.sRole),
				new KeyValuePair<string, string>("ID", role.iRoleId.ToString())
			});
		}

		public void Delete(int id)
		{
			Log.Trace("{Id}", id);
			if (!roleRepository.Exists(id))
			{
				throw new ArgumentException($"Role with ID {id} does not exist.");
			}

			// The repository decides deletability, and it is checked before the admin guard, so a
			// role that cannot be deleted fails with this message whatever the caller's rights.
			if (!roleRepository.CanBeDeleted(id))
			{
				throw new ArgumentException($"Role with ID {id} can not be deleted.");
			}

			int currentPersonId = currentPersonService.Get().iPersonId;//Logged in person
			if (IsMemberOfAnotherRole(id, roleBehaviorId: (int)Model.Database.RoleBehavior.BehaviorId.Administrators)
				&& !personRightsService.CanManipulateWithAdmin(currentPersonId))
			{
				throw new Exception(Localization.AccesDeniedDeleteGroup);
			}

			// The role is read before deletion because its row is gone once roleRepository.Delete
			// commits, and the audit record at the end still needs its name.
			var roleForLog = GetById(id);
			lock (serviceLock)
			{
				using (var connectionScope = dbContext.GetScope())
				{
					connectionScope.BeginTransaction();

					// Requests solved by this group are reassigned to solver -1, and the system
					// person is recorded as the author rather than the logged-in person.
					int systemPersonId = personRepository.GetSystem().iPersonId;
					//Find requests solved by the group, reassign
					foreach (var item in roleRepository.GetRequestIdsSolvingByGroups(new List<int> { id }, false))
					{
						changeSolverService.Change(item, -1, authorId: systemPersonId);
					}

					sharedViewRepository.DeleteRecipientsByRoleId(id);
					ticketTemplateRepository.RemoveSolverGroupFromAll(id);
					ticketStateRepository.RemoveSolverGroupFromAll(id);

					slaRightsRepository.DeleteByRoleId(id);
					sectionRightsRepository.DeleteByRoleId(id);
					sectionRightsRepository.DeleteByRequesterRoleId(id);
					emailSubscriptionsRepository.DeleteByRoleId(id);
					// The section rights cache is rebuilt after both section-rights deletes, so it
					// no longer reflects rights granted through this role.
					sectionRightsRepository.UpdateSectionRightsCache();
					userNodeRightRepository.DeleteByRoleId(id, currentPersonId);
					kindRightRepository.DeleteByRoleId(id);
					roleRepository.RemoveAllRoleMembership(id, currentPersonId);
					// This must run before roleRepository.Delete, because it calls GetById, which
					// throws once the role no longer exists.
					RemoveAllDataQueryPermissionsForRole(id);
					roleRepository.Delete(id);
					connectionScope.CommitTransaction();
				}
			}
			// The audit record sits outside the using block, so it is written only if every step
			// reached CommitTransaction without throwing.
			tenantLogService.LogAuditRecord(AuditLog.MessageType.GroupDeleted, new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Name", roleForLog.sRole),
				new KeyValuePair<string, string>("ID", roleForLog.iRoleId.ToString())
			});
		}

		/// <summary>
		/// Gathers every data query linked to the role into a single audit record before the links
		/// are removed. For example, with two queries the record holds 6 entries: the 2 group
		/// entries plus a name and an ID for each query. The record is written even when the role
		/// has no queries.
		/// </summary>
		private void RemoveAllDataQueryPermissionsForRole(int roleId)
		{
			Log.Trace("{RoleId}", roleId);
			var role = GetById(roleId);
			var properties = new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Group", role.sRole),
				new KeyValuePair<string, string>("Group Id", roleId.ToString())
			};
			foreach (var query in roleRepository.GetAllDataQueriesForRole(roleId))
			{
				properties.Add(new KeyValuePair<string, string>("Query name", query.Name));
				properties.Add(new KeyValuePair<string, string>("Query Id", query.id.ToString()));
			}
			tenantLogService.LogAuditRecord(AuditLog.MessageType.QueryPermissionDeleted, properties);
			roleRepository.RemoveAllDataQueryPermissionsForRole(roleId);
		}

		public void AddToRole(int addedRoleId, int intoRoleId)
		{
			Log.Trace("{AddedRoleId} {IntoRoleId}", addedRoleId, intoRoleId);
			// The admin guard checks both the child group being added and the target group.
			if ((IsMemberOfAnotherRole(addedRoleId, roleBehaviorId: (int)Model.Database.RoleBehavior.BehaviorId.Administrators)
				|| IsMemberOfAnotherRole(intoRoleId, roleBehaviorId: (int)Model.Database.RoleBehavior.BehaviorId.Administrators))
				&& !personRightsService.CanManipulateWithAdmin(currentPersonService.Get().iPersonId))
			{
				throw new Exception(Localization.AccesDeniedAddGroupToGroup);
			}

			lock (serviceLock)
			{
				using (var connectionScope = dbContext.GetScope())
				{
					connectionScope.BeginTransaction();
					// When no person is logged in, the system person is recorded as the author of
					// the membership change.
					var currentPerson = currentPersonService.Get() ?? personRepository.GetSystem();
					roleRepository.AddToRole(addedRoleId, intoRoleId, currentPerson.iPersonId);
					// The included-person data is grown and the section rights cache refreshed
					// inside the same transaction, so they commit together with the new
					// membership.
					personRepository.GrowIncludedRolePerson();
					sectionRightsRepository.UpdateSectionRightsCache();
					connectionScope.CommitTransaction();
				}
			}
			tenantLogService.LogAuditRecord(AuditLog.MessageType.MemberAddToGroup, new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Parent group ID", intoRoleId.ToString()),
				new KeyValuePair<string, string>("Child group ID", addedRoleId.ToString())
			});
		}

		public void RemoveFromRole(int removedRoleId, int fromRoleId)
		{
			Log.Trace("{RemovedRoleId} {FromRoleId}", removedRoleId, fromRoleId);
			// Unlike AddToRole, only the role being removed is checked against the Administrators
			// role, not the role it is removed from.
			if (IsMemberOfAnotherRole(removedRoleId, roleBehaviorId: (int)Model.Database.RoleBehavior.BehaviorId.Administrators)
				&& !personRightsService.CanManipulateWithAdmin(currentPersonService.Get().iPersonId))
			{
				throw new Exception(Localization.AccesDeniedRemoveGroupFromGroup);
			}
			lock (serviceLock)
			{
				using (var connectionScope = dbContext.GetScope())
				{
					connectionScope.BeginTransaction();
					var currentPerson = currentPersonService.Get() ?? personRepository.GetSystem();
					roleRepository.RemoveFromRole(removedRoleId, fromRoleId, currentPerson.iPersonId);
					// This is the counterpart of GrowIncludedRolePerson in AddToRole, kept inside
					// the same transaction as the removal.
					personRepository.ReduceIncludedRolePerson();
					sectionRightsRepository.UpdateSectionRightsCache();
					connectionScope.CommitTransaction();
				}
			}
			tenantLogService.LogAuditRecord(AuditLog.MessageType.MemberRemoveFromGroup, new List<KeyValuePair<string, string>>()
			{
				new KeyValuePair<string, string>("Parent group ID", fromRoleId.ToString()),
				new KeyValuePair<string, string>("Child group ID", removedRoleId.ToString())
			});
		}

		/// <summary>
		/// Answers whether roleId is, or is contained in, the target role. The target is
		/// memberRoleId or, when that is null, the role resolved from roleBehaviorId; memberRoleId
		/// wins if both are given. For example, roleId 5 with Administrators resolving to role 1
		/// returns true only if GetMembershipById(5) contains 1.
		/// </summary>
		public bool IsMemberOfAnotherRole(int roleId, int? memberRoleId = null, int? roleBehaviorId = null)
		{
			Log.Trace("{RoleId} {MemberRoleId} {RoleBehaviorId}", roleId, memberRoleId, roleBehaviorId);

			// Role 0 is rejected explicitly before the existence check, and an unknown role throws
			// rather than returning false.
			if (roleId == 0 || !roleRepository.Exists(roleId))
			{
				throw new ArgumentException(string.Format(Localization.InvalidRoleId, roleId));
			}

			if (memberRoleId == null && roleBehaviorId == null)
			{
				throw new ArgumentException(string.Format(Localization.ArgumentException, "memberRoleId, roleBehaviorId"));
			}

			if (roleBehaviorId != null && memberRoleId == null)
			{
				memberRoleId = roleRepository.GetByBehaviorId((int)roleBehaviorId).iRoleId;
			}

			// A role counts as a member of itself, which is what lets the admin guards also cover
			// the Administrators role.
			if (roleId == (int)memberRoleId)
			{
				return true;
			}

			return roleRepository.GetMembershipById(roleId).Contains((int)memberRoleId);
		}

		public IEnumerable<tPerson> GetMembers(int roleId, bool includeRemoved=false, bool includeDisabled=false, bool includeHidden=false, bool onlyWithEmail=false)
		{
			Log.Trace("{RoleId} {IncludeRemoved} {IncludeDisabled} {IncludeHidden} {OnlyWithEmail}",
				roleId, includeRemoved, includeDisabled, includeHidden, onlyWithEmail);
			// Role 0 returns an empty sequence without a repository call, instead of throwing as
			// IsMemberOfAnotherRole does.
			if (roleId == 0)
			{
				return Enumerable.Empty<tPerson>();
			}
			return roleRepository.GetMembers(roleId,includeRemoved, includeDisabled, includeHidden, onlyWithEmail);
		}

		public IEnumerable<tRole> GetAll()
		{
			Log.Trace("");
			return roleRepository.GetAll();
		}

		public tRole GetByName(string name)
		{
			Log.Trace("{Name}", name);
			return roleRepository.GetByName(name);
		}

		public tRole GetByAzureObjectId(string azureAdObjectId)
		{
			Log.Trace("{AzureAdObjectId}", azureAdObjectId);
			return roleRepository.GetByAzureObjectId(azureAdObjectId);
		}

		/// <summary>
		/// The behavior enum is passed to the repository as its int value. This is the same lookup
		/// IsMemberOfAnotherRole uses to resolve roleBehaviorId.
		/// </summary>
		public tRole GetSystemRole(Model.Database.RoleBehavior.BehaviorId roleBehavior)
		{
			Log.Trace("{RoleBehavior}", roleBehavior);
			return roleRepository.GetByBehaviorId((int)roleBehavior);
		}

		public IEnumerable<tPerson> GetDirectMemberUsers(int roleId)
		{
			Log.Trace("{RoleId}", roleId);
			return roleRepository.GetDirectMemberUsers(roleId);
		}

		public IEnumerable<int> GetDirectMemberUserIds(int roleId)
		{
			Log.Trace("{RoleId}", roleId);
			return roleRepository.GetDirectMemberUserIds(roleId);
		}

		public IEnumerable<tRole> GetDirectMemberRoles(int roleId)
		{
			Log.Trace("{RoleId}", roleId);
			return roleRepository.GetDirectMemberRoles(roleId);
		}

		/// <summary>
		/// This is a straight pass-through; Delete calls the repository version directly with
		/// onlyWithoutSolver false, inside its transaction.
		/// </summary>
		public IEnumerable<int> GetRequestIdsSolvingByGroups(IEnumerable<int> roleIds, bool onlyWithoutSolver = false)
		{
			Log.Trace("{OnlyWithoutSolver}", onlyWithoutSolver);
			return roleRepository.GetRequestIdsSolvingByGroups(roleIds, onlyWithoutSolver);
		}
	}
}
