/*
 * Manages person records over a person repository: creating and updating people, changing group
 * membership, resolving time zone and language with fallbacks, looking people up by several
 * identities, and writing audit records. Writes that create a person or change group membership
 * run under one static lock, each inside a database scope transaction. Before commit they refresh
 * derived data: included role-person rows, the section-rights cache and, when needed, manager
 * paths. Create and Update write their audit record after the repository work is done. Most of the
 * remaining public methods trace their arguments and pass straight through to a repository.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;

namespace Mimerex.API.Common.Service
{
    internal class PersonService : ServiceBase, IPersonService
    {
        private readonly IDbContext dbContext;
        private readonly IPersonRepository personRepository;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IPropertyRepository propertyRepository;
        private readonly IDbRepository tdbRepository;
        private readonly SD.Repository.Interfaces.ISectionRightRepository sectionRightRepository;
        private readonly IRoleService roleService;
        private readonly ITenantLogService tenantLogService;
        private readonly ICustomQueryService customQueryService;
        private readonly IPersonRightsService personRightsService;
        private readonly AM.Repository.Interfaces.IObjectRepository objectRepository;
        /// <summary>
        /// Static, so it is shared by every PersonService instance in the process. Create,
        /// AddToGroup and RemoveFromGroup serialize on it, so their membership changes and cache
        /// rebuilds cannot interleave.
        /// </summary>
        private static readonly object serviceLock = new object();

        public PersonService(IDbContext dbContext, IPersonRepository personRepository, ICurrentPersonService currentPersonService
            , IPropertyRepository propertyRepository, IDbRepository tdbRepository, SD.Repository.Interfaces.ISectionRightRepository sectionRightRepository,
            IRoleService roleService, ITenantLogService tenantLogService, ICustomQueryService customQueryService,
            IPersonRightsService personRightsService, AM.Repository.Interfaces.IObjectRepository objectRepository)
        {
            Log.Trace("PersonService created.");
            this.dbContext = dbContext;
            this.personRepository = personRepository;
            this.currentPersonService = currentPersonService;
            this.propertyRepository = propertyRepository;
            this.tdbRepository = tdbRepository;
            this.sectionRightRepository = sectionRightRepository;
            this.roleService = roleService;
            this.tenantLogService = tenantLogService;
            this.personRightsService = personRightsService;
            this.customQueryService = customQueryService;
            this.objectRepository = objectRepository;
        }

        /// <summary>
        /// Rejects a null fullName with ArgumentNullException and creates the person as not hidden
        /// and not shared. The tPerson overload then sets the remaining fixed defaults.
        /// </summary>
        public int Create(string fullName, string login, string email, string phone, string personalNumber, string azureAdObjectId = null, int? azureAdTenantId = null)
        {
            Log.Trace("{FullName} {Login} {Email} {Phone} {PersonalNumber}", fullName, login, email, phone, personalNumber);
            var p = new tPerson()
            {
                sPerson = fullName ?? throw new ArgumentNullException(nameof(fullName)),
                sPersonLogin = login,
                sPersonEmail = email,
                sPersonPhone = phone,
                sPersonPersonalNumber = personalNumber,
                AzureAdObjectId = azureAdObjectId,
                AzureAdTenantId = azureAdTenantId,
                bHidden = false,
                bPersonShared = false,
            };

            return Create(p);
        }

        /// <summary>
        /// Mutates the passed object before inserting it. A null or empty sPerson throws
        /// ArgumentException before anything is written.
        /// </summary>
        public int Create(tPerson p)
        {
            if (string.IsNullOrEmpty(p.sPerson))
            {
                throw new ArgumentException(nameof(p.sPerson));
            }

            // These values overwrite whatever the caller set, so a created person is never a
            // system person, never disabled, has behavior id 1 and gets a UTC creation time.
            p.bPersonSystem = false; // Set non system person
            p.bPersonAccountDisabled = false;
            p.PersonBehaviorId = 1;
            p.dPersonCreated = DateTime.UtcNow;

            int id;
            lock (serviceLock)
            {
                using (var scope = dbContext.GetScope())
                {
                    scope.BeginTransaction();
                    // Order inside the transaction: insert the row, add the new id to the
                    // registered-users group, then grow included role-person data. Only after that
                    // is the section-rights cache rebuilt, so the cache sees the new membership.
                    id = personRepository.Create(p);
                    personRepository.AddToRegisteredUsersGroup(id);
                    personRepository.GrowIncludedRolePerson();
                    sectionRightRepository.UpdateSectionRightsCache();
                    // Manager paths are recomputed only when a manager is set, since a person
                    // without one cannot change any path.
                    if (p.liPersonManagerPersonId != null)
                    {
                        // Recompute manager path.
                        this.personRepository.RecomputePersonManager();
                    }
                    scope.CommitTransaction();
                }
            }

            // Logged after the transaction and outside the lock, with the person's name and id.
            LogIntoAuditLog(p, AuditLog.MessageType.PersonCreate);
            return id;
        }

        /// <summary>
        /// Updating a person who is an admin requires that the current person may manipulate
        /// admins; otherwise it throws before any read or write. The incoming object holds the full
        /// new state and is written as is.
        /// </summary>
        public void Update(tPerson person)
        {
            Log.Trace("");
            if (person == null)
            {
                throw new ArgumentNullException(nameof(person));
            }

            // Replaced below with the stored value read before the repository update, so the
            // delete-versus-change audit decision compares the stored state with the incoming one.
            DateTime? removed = person.dPersonRemoved;
            if (this.personRightsService.IsAdmin(person.iPersonId) && !this.personRightsService.CanManipulateWithAdmin(this.currentPersonService.Get().iPersonId))
            {
                throw new Exception(Localization.AccesDeniedUserUpdate);
            }

            try
            {
                var oldPerson = this.personRepository.GetById(person.iPersonId);
                // The stored manager and removal date are read before the write so they can be
                // compared with the incoming values afterwards. If no stored person is found, both
                // become null.
                var oldManagerId = oldPerson?.liPersonManagerPersonId;
                removed = oldPerson?.dPersonRemoved;

                this.personRepository.Update(person);

                var newManagerId = person.liPersonManagerPersonId;
                // The manager path is recomputed only when the manager id changed. For example, a
                // stored manager of 7 and an incoming 7 skip the recompute, while 7 and null
                // trigger it.
                if (oldManagerId != newManagerId)
                {
                    // Update manager path.
                    this.personRepository.RecomputePersonManager();
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new InvalidOperationException("Person doesn't exist.", ex);
            }

            // The update is audited as a delete only when the stored row had no removal date and
            // the incoming one has one. Both null, both set, or clearing a set date are all logged
            // as a change.
            if (!removed.HasValue && person.dPersonRemoved.HasValue)
            {
                LogIntoAuditLog(person, AuditLog.MessageType.PersonDelete);
                return;
            }

            LogIntoAuditLog(person, AuditLog.MessageType.PersonChange);
        }

        /// <summary>
        /// A null or empty roleIds throws ArgumentNullException. A positive currentUserId is used
        /// for the admin-rights check; otherwise the current person's id is used.
        /// </summary>
        public void AddToGroup(int personId, IEnumerable<int> roleIds, int currentUserId = 0)
        {
            Log.Trace("{PersonId} {CurrentUserId}", personId, currentUserId);
            if (roleIds != null && roleIds.Any())
            {
                var canManipulateWithAdmin = this.personRightsService.CanManipulateWithAdmin(currentUserId > 0 ? currentUserId : this.currentPersonService.Get()?.iPersonId);

                lock (serviceLock)
                {
                    foreach (var roleId in roleIds)
                    {
                        // When a role passes the IsMemberOfAnotherRole check and the caller may
                        // not manipulate admins, the method throws. Roles handled earlier in the
                        // loop were already committed in their own transactions. The included
                        // role-person data and the rights cache are refreshed first so they match
                        // those committed rows.
                        if (this.roleService.IsMemberOfAnotherRole(roleId, null, 3) && !canManipulateWithAdmin)
                        {
                            this.personRepository.GrowIncludedRolePerson();
                            this.sectionRightRepository.UpdateSectionRightsCache();
                            throw new InvalidOperationException(Localization.AccesDeniedUserGroupChange);
                        }

                        // Each role gets its own transaction. The change is attributed to the
                        // current person, or to the system person when there is none.
                        using (var scope = dbContext.GetScope())
                        {
                            scope.BeginTransaction();
                            tPerson processingPerson = this.currentPersonService.Get() ?? this.personRepository.GetSystem();

                            // A group-add audit record is written only when the repository reports
                            // a non-zero result.
                            if (this.personRepository.AddToGroup(personId, roleId, processingPerson.iPersonId) != 0)
                            {
                                this.LogAddPersonToGroup(personId, roleId);
                            }

                            scope.CommitTransaction();
                        }
                    }

                    // The refresh runs once after all roles rather than after each one, still
                    // inside the lock.
                    this.personRepository.GrowIncludedRolePerson();
                    this.sectionRightRepository.UpdateSectionRightsCache();
                }
            }
            else
            {
                throw new ArgumentNullException(nameof(roleIds));
            }
        }

        /// <summary>
        /// Uses the same admin guard as AddToGroup, but always checks the current person. The
        /// removal, its audit record, the reduction of included role-person data and the cache
        /// rebuild all share one transaction. The reduction and rebuild run even when the
        /// repository reports nothing removed.
        /// </summary>
        public void RemoveFromGroup(int personId, int roleId)
        {
            Log.Trace("{PersonId} {RoleId}", personId, roleId);
            if (this.roleService.IsMemberOfAnotherRole(roleId, null, 3) && !this.personRightsService.CanManipulateWithAdmin(this.currentPersonService.Get().iPersonId))
            {
                throw new Exception(Localization.AccesDeniedUserGroupDelete);
            }

            lock (serviceLock)
            {
                using (var scope = this.dbContext.GetScope())
                {
                    scope.BeginTransaction();

                    if (this.personRepository.RemoveFromGroup(personId, roleId, this.currentPersonService.Get().iPersonId) != 0)
                    {
                        this.LogRemovePersonFromGroup(personId, roleId);
                    }

                    this.personRepository.ReduceIncludedRolePerson();
                    this.sectionRightRepository.UpdateSectionRightsCache();

                    scope.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Returns the name of the person matching the email. If there is none, it tries the
        /// display name; if that also fails, it returns null. Both lookups run in one scope
        /// transaction.
        /// </summary>
        public string GetNameFromMail(string email, string displayName)
        {
            Log.Trace("{Email} {DisplayName}", email, displayName);
            string retVal;
            using (var scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                retVal = this.personRepository.GetByEmail(email)?.sPerson;
                if (retVal == null)
                {
                    retVal = this.personRepository.GetByDisplayName(displayName)?.sPerson;
                }

                scope.CommitTransaction();
            }

            return retVal;
        }

        /// <summary>
        /// The person's own zone is used only when it is non-empty and
        /// TimeZoneInfo.TryFindSystemTimeZoneById finds it on this machine. A null person, an empty
        /// value or an unknown id all fall back to the default time zone property.
        /// </summary>
        public string GetTimeZoneWithFallback(tPerson person)
        {
            Log.Trace("{IPersonId}", person?.iPersonId);

            if (!string.IsNullOrEmpty(person?.TimeZone))
            {
                if (TimeZoneInfo.TryFindSystemTimeZoneById(person.TimeZone, out _))
                {
                    return person.TimeZone;
                }
            }

            return this.propertyRepository.DefaultTimeZone.Value;
        }

        public string GetTimeZoneWithFallback(int personId)
        {
            Log.Trace("{PersonId}", personId);
            // A missing person yields null, which the other overload turns into the default zone.
            tPerson person = this.personRepository.GetById(personId);
            return GetTimeZoneWithFallback(person);
        }

        /// <summary>
        /// A null id or a missing person falls through to the tenant database culture.
        /// </summary>
        public CultureInfo GetLanguage(int? personId)
        {
            Log.Trace("{PersonId}", personId);
            if (personId.HasValue)
            {
                return GetLanguage(this.personRepository.GetById(personId.Value));
            }
            return GetLanguage((tPerson)null);
        }        

        /// <summary>
        /// iPersonLocaleId is treated as a culture LCID. CultureInfo.GetCultureInfo throws for an
        /// LCID it does not support, and there is no fallback for that case. Only a null person or
        /// a null locale id uses the database culture.
        /// </summary>
        public CultureInfo GetLanguage(tPerson person)
        {
            Log.Trace("");
            if (person != null)
            {
                if (person.iPersonLocaleId.HasValue)
                {
                    return CultureInfo.GetCultureInfo(person.iPersonLocaleId.Value);
                }
            }

            return this.tdbRepository.GetCultureInfo();
        }

        public IEnumerable<int> GetGroupMembership(int personId, bool onlyDirectMembership)
        {
            Log.Trace("{PersonId} {OnlyDirectMembership}", personId, onlyDirectMembership);
            return this.personRepository.GetGroupMembership(personId, onlyDirectMembership);
        }

        /// <summary>
        /// The service turns the column, filter and sort strings into a person-list query and runs
        /// it. Rows come back as dynamic objects.
        /// </summary>
        public IEnumerable<dynamic> GetCustomList(string columns, string filterCondition, string sorting)
        {
            Log.Trace("{Columns} {FilterCondition} {Sorting}", columns, filterCondition, sorting);
            string query = this.customQueryService.BuildCustomPersonListQuery(columns, filterCondition, sorting);
            return this.customQueryService.Run(query);
        }

        /// <summary>
        /// Tries identities in order, and each step accepts only an unambiguous result. First comes
        /// the Azure AD object id, which must match exactly one person. Next the SID, if given,
        /// which must also match exactly one. Last the email, through the unique-email lookup. Zero
        /// or several matches at a step fall through to the next; null means nothing matched.
        /// </summary>
        public tPerson GetByAzureIdSidOrEmail(string azureAdObjectId, string userSid = null, string email = null)
        {
            if (azureAdObjectId is null)
            {
                throw new ArgumentNullException(nameof(azureAdObjectId));
            }

            var users = this.personRepository.GetByAzureObjectId(azureAdObjectId);
            if (users.Count() == 1)
            {
                return users.Single();
            }

            if (!string.IsNullOrWhiteSpace(userSid))
            {
                users = this.personRepository.GetBySid(userSid);

                if (users.Count() == 1)
                {
                    return users.Single();
                }
            }

            if (!string.IsNullOrWhiteSpace(email))
            {
                var person = this.personRepository.GetByEmailUnique(email);
                if (person != null)
                {
                    return person;
                }
            }

            return null;
        }

        /// <summary>
        /// Builds the two audit properties shared by the group-membership records: "name (login)"
        /// of the person and the role's name.
        /// </summary>
        private Dictionary<string, string> GetProperties(int personId, int roleId)
        {
            var person = this.personRepository.GetById(personId);
            var parentRole = roleService.GetById(roleId);

            return new Dictionary<string, string>
            {
                { "Group/person", $"{person.sPerson} ({person.sPersonLogin})" },
                { "Group name", parentRole.sRole }
            };
        }

        private void LogAddPersonToGroup(int personId, int roleId)
        {
            var properties = this.GetProperties(personId, roleId);

            this.tenantLogService.LogAuditRecord(AuditLog.MessageType.MemberAddToGroup, properties, true);
        }

        private void LogRemovePersonFromGroup(int personId, int roleId)
        {
            var properties = this.GetProperties(personId, roleId);

            this.tenantLogService.LogAuditRecord(AuditLog.MessageType.MemberRemoveFromGroup, properties, true);
        }

        /// <summary>
        /// Uses the same fallback as GetTimeZoneWithFallback, so an unknown or empty person zone
        /// converts with the default zone.
        /// </summary>
        public DateTime ConvertUtcToPersonLocal(tPerson person, DateTime utcDate)
        {
            var personTimeZone = GetTimeZoneWithFallback(person);
            return utcDate.ConvertUtcDateToLocal(personTimeZone);
        }

        public IEnumerable<tPerson> GetAll(bool includeRemoved = false)
        {
            Log.Trace("{IncludeRemoved}", includeRemoved);
            return this.personRepository.GetAll(includeRemoved);
        }

        public tPerson GetByLogin(string login)
        {
            Log.Trace("{Login}", login);
            return this.personRepository.GetByLogin(login);
        }

        /// <summary>
        /// Uses the signature stored for the person and ticket. When it is null or empty, it builds
        /// one from the person's name, so a person named X gets "\nX".
        /// </summary>
        public string GetSignatureForTicket(int personId, int ticketId)
        {
            Log.Trace("{PersonId} {TicketId}", personId, ticketId);
            string retVal = this.personRepository.GetSignatureForTicket(personId, ticketId);
            if (string.IsNullOrEmpty(retVal))
            {
                retVal = GetGeneratedSignature(personId);
            }

            return retVal;
        }

        /// <summary>
        /// The name is prefixed with "&lt;br&gt;" for HTML output or a newline otherwise; the
        /// ticket-signature path always uses the newline form.
        /// </summary>
        private string GetGeneratedSignature(int personId, bool htmlVersion = false)
        {
            var personName = this.personRepository.GetById(personId).sPerson;
            return (htmlVersion ? "<br>" : "\n") + personName;
        }

        /// <summary>
        /// Person audit records carry only the name and the numeric id.
        /// </summary>
        private void LogIntoAuditLog(tPerson person, AuditLog.MessageType messageType)
        {
            var properties = new List<KeyValuePair<string, string>>(new[]
            {
                    new KeyValuePair<string, string>("Name", person.sPerson),
                    new KeyValuePair<string, string>("ID", person.iPersonId.ToString()),
                });

            this.tenantLogService.LogAuditRecord(messageType, properties, true);
        }

        public int GetUserNodeIdByPersonId(int personId)
        {
            Log.Trace("{PersonId}", personId);
            return this.objectRepository.GetUserNodeIdByPersonId(personId);
        }

        /// <summary>
        /// Non-positive object ids return null without querying the repository.
        /// </summary>
        public int? GetIdByObjectId(int objectId)
        {
            Log.Trace("{ObjectId}", objectId);
            return objectId > 0 ? this.personRepository.GetIdByObjectId(objectId) : null;
        }

        public byte[] GetPortrait(int personId)
        {
            Log.Trace("{PersonId}", personId);
            return this.personRepository.GetPortrait(personId);
        }

        public bool IsMemberOfGroup(int personId, int roleId)
        {
            Log.Trace("{PersonId} {RoleId}", personId, roleId);
            return this.personRepository.IsMemberOfGroup(personId, roleId);
        }

        public tPerson GetById(int personId)
        {
            Log.Trace("{PersonId}", personId);
            return this.personRepository.GetById(personId);
        }

        public tPerson GetByEmail(string email)
        {
            Log.Trace("{Email}", email);
            return this.personRepository.GetByEmail(email);
        }

        public IEnumerable<tPerson> GetByAzureTenant(int azureAdTenantId)
        {
            Log.Trace("{AzureAdTenantId}", azureAdTenantId);
            return this.personRepository.GetByAzureTenant(azureAdTenantId);
        }

        public void RecomputePersonManager()
        {
            Log.Trace("");
            this.personRepository.RecomputePersonManager();
        }

        public void InsertToEmailUsage(int personId, string email)
        {
            Log.Trace("{PersonId} {Email}", personId, email);
            personRepository.InsertToEmailUsage(personId, email);
        }

        /// <summary>
        /// Awaits the repository directly and forwards the cancellation token unchanged.
        /// </summary>
        public async Task<bool> IsResponsibleForAssetAsync(int personId, System.Threading.CancellationToken cancellationToken = default)
        {
            Log.Trace("{PersonId}", personId);
            return await personRepository.IsResponsibleForAssetAsync(personId, cancellationToken);
        }
    }
}
