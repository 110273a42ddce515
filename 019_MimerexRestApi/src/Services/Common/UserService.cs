/*
 * Manages users stored as tPerson records: it creates them, applies partial OData updates, reads
 * them with rights checks, suggests people by sample text and builds portrait data. Create and
 * Update each open a connection scope and begin a transaction. Each then checks that the caller
 * holds a global editing role and validates login/email uniqueness and the manager, substitute and
 * absence fields. It writes through the person service and custom-column store, logs audit
 * records, and commits last. Update snapshots every readable tPerson property as text before
 * applying changes, so it can log one audit record per changed property afterwards.
 */
using Mimerex.API.Common;
using static Mimerex.API.Common.AuditLog;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Mimerex.Context;
using Mimerex.Global;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure.Helpers;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Mappers.Common;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Common.Interfaces;
using Mimerex.RestApi.Services.Common.Interfaces;
using Microsoft.AspNetCore.OData.Deltas;
using System.Data;
using IColumnRepository = Mimerex.RestApi.Repositories.Common.Interfaces.IColumnRepository;

namespace Mimerex.RestApi.Services.Common
{
	/// <summary>
	/// Reads go through GetByParamsAsync, which decides from the caller's global roles whether the
	/// repository must filter rows by read rights. GetById adds an explicit check for a single
	/// person.
	/// </summary>
	public class UserService : BaseService, IUserService
	{
		private readonly IUserRepository userRepository;
		private readonly IPersonRightsService apiPersonRightsService;
		private readonly IPersonService apiPersonService;
		private readonly Mimerex.RestApi.Services.SD.Interfaces.IPersonService personService;
		private readonly IAccountRepository apiAccountRepository;
		private readonly IPersonRepository apiPersonRepository;
		private readonly IColumnRepository columnRepository;

		public UserService(IUserRepository userRepository, IPersonRightsService apiPersonRightsService, IPersonService apiPersonService, IAccountRepository apiAccountRepository, 
		                   IPersonRepository apiPersonRepository, Mimerex.RestApi.Services.SD.Interfaces.IPersonService personService, IColumnRepository columnRepository)
		{
			this.userRepository = userRepository;
			this.apiPersonRightsService = apiPersonRightsService;
			this.apiPersonService = apiPersonService;
			this.personService = personService;
			this.apiAccountRepository = apiAccountRepository;
			this.apiPersonRepository = apiPersonRepository;
			this.columnRepository = columnRepository;
		}

		/// <summary>
		/// Steps run in a fixed order: rights check, duplicate check, mapping and validation in
		/// PrepareData, insert, custom items, audit, then commit. The result is re-read through
		/// GetById after the commit, so the caller gets the stored row as the read path shapes it.
		/// </summary>
		public async Task<User> Create(User user, CancellationToken cancellationToken)
		{
			using (var scope = MimerexContext.GetConnectionScope())
			{
				scope.BeginTransaction();

				CheckRightsToCreateOrUpdatePerson(create: true);

				if (userRepository.CheckDuplicity(user.Login, user.Email))
				{
					throw new ConflictException("A user with the same login or email already exists.");
				}

				tPerson newPerson = PrepareData(user);
				int newPersonId;
				try
				{
					// Any ArgumentException from the person service is rethrown with a fixed
					// message about Name, so the original message is not passed on.
					newPersonId = apiPersonService.Create(newPerson);
				}
				catch (ArgumentException)
				{
					throw new ArgumentException("Parameter 'Name' cannot be empty");
				}

				// Custom items need the new id, so they can only be written after the insert has
				// returned it.
				SetCustomItems(newPersonId, user);

				LogIntoAuditLog(newPerson, MessageType.UserCreated);

				scope.CommitTransaction();

				return await GetById(new ODataQueryParams(newPersonId), cancellationToken); //getting the inserted data from the database
			}
		}

		/// <summary>
		/// A null Delta is rejected inside UpdatePersonData, after the rights check has already
		/// run.
		/// </summary>
		public void Update(Delta<User> user, int userId)
		{
			using (var scope = MimerexContext.GetConnectionScope())
			{
				scope.BeginTransaction();

				CheckRightsToCreateOrUpdatePerson();

				UpdatePersonData(userId, user);

				scope.CommitTransaction();
			}
		}

		/// <summary>
		/// A field that the patch does not touch is sent as an empty string. For example, a patch
		/// that changes only Email to "a@b" sends login "" and email "a@b", together with userId.
		/// </summary>
		private void CheckLoginAndEmailDuplicity(Delta<User> user, tPerson original, IEnumerable<string> changedProps, int userId)
		{
			string login = changedProps.Contains("Login")
				? user.TryGetPropertyValue("Login", out var v) ? (string)v : string.Empty
				: string.Empty;

			string email = changedProps.Contains("Email")
				? user.TryGetPropertyValue("Email", out var e) ? (string)e : string.Empty
				: string.Empty;

			if (userRepository.CheckDuplicity(login, email, userId))
			{
				throw new ConflictException("A user with the same login or email already exists.");
			}
		}

		/// <summary>
		/// Fetches the person and checks duplicates before changing anything. It then copies each
		/// changed field onto the tracked tPerson, validates the combined absence dates, saves once
		/// and logs the differences.
		/// </summary>
		private void UpdatePersonData(int userId, Delta<User> user)
		{
			if (user == null)
				throw new BadRequestException();

			tPerson person;
			try
			{
				// The repository signals a missing id with InvalidOperationException, which
				// becomes a NotFoundException here.
				person = apiPersonRepository.GetById(userId);
			}
			catch (InvalidOperationException)
			{
				throw new NotFoundException($"User {userId} not found");
			}

			var changedProps = user.GetChangedPropertyNames();
			CheckLoginAndEmailDuplicity(user, person, changedProps, userId);

			// The snapshot must be taken before the fields below are applied. Otherwise the audit
			// comparison at the end would see the new values on both sides and log nothing.
			var personOriginalValues = GetPersonValues(person);

			// Each call pairs a User property name with the tPerson property it is written to. The
			// changed-name list is passed so that fields missing from the patch keep their stored
			// values.
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Name", "sPerson", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Email", "sPersonEmail", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Email2", "Email2", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Phone", "sPersonPhone", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Phone2", "Phone2", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("MobilePhone", "sPersonMobile", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Department", "sPersonDepartment", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Office", "sPersonOffice", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("WorkPosition", "sPersonWorkPosition", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("OtherContacts", "mPersonContact", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Login", "sPersonLogin", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("IsHidden", "bHidden", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("IsShared", "bPersonShared", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("IsApp", "App", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("PersonalNumber", "sPersonPersonalNumber", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("LocaleId", "iPersonLocaleId", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("Timezone", "TimeZone", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("IsDisabled", "bPersonAccountDisabled", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("SAMAccountName", "SamAccountName", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("RemovedDate", "dPersonRemoved", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("AdGuid", "sPersonAdGuid", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("AdPath", "sPersonAdPath", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("SID", "sPersonSID", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("FirstName", "sFirstName", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("LastName", "sLastName", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("OutOfOfficeFrom", "OutOfOfficeSince", user, person, changedProps);
			ODataHelper.UpdateValueIfChanged<User, tPerson>("OutOfOfficeTo", "OutOfOfficeUntil", user, person, changedProps);

			// The nested Delta's changed values are copied into a fresh wrapper, and these are
			// converted into column values for tPersonCust. They are written right away, before
			// the person row itself is saved.
			if (changedProps.Contains("CustomItems"))
			{
				user.TryGetPropertyValue("CustomItems", out var customItemsObj);

				CustomItemWrapper newCustomItemWrapper = new();
				((Delta<CustomItemWrapper>)customItemsObj).CopyChangedValues(newCustomItemWrapper);

				CustomColumnsModel customColumnsModel = newCustomItemWrapper == null
					? null
					: new CustomColumnsModel()
					{
						CustomTableName = "tPersonCust",
						EntityId = userId,
						ColumnValues = newCustomItemWrapper.ToColumnValues(columnRepository, "tPersonCust", PersonPrincipal.CurrentPersonLocaleOrDefault, true),
					};

				API.Common.CustomColumn.UpdateValues(customColumnsModel, true);
			}

			// The organization is resolved by name. An unknown name leaves the current account
			// unchanged and raises no error, whereas Create stores null in that case.
			if (changedProps.Contains("Organization"))
			{
				user.TryGetPropertyValue("Organization", out var organizationObj);
				var organization = apiAccountRepository.GetByName((string)organizationObj);
				if (organization != null)
				{
					person.liAccountId = organization.iAccountId;
				}
			}

			// A null ManagerId clears the manager. A non-null id must resolve to an existing
			// person, or the repository's InvalidOperationException is turned into a
			// BadRequestException naming the id.
			if (changedProps.Contains("ManagerId"))
			{
				user.TryGetPropertyValue("ManagerId", out var managerIdObj);
				try
				{
					int? managerId = (int?)managerIdObj;
					if (managerId.HasValue)
					{
						tPerson manager = apiPersonRepository.GetById(managerId.Value);
						person.liPersonManagerPersonId = manager.iPersonId;
					}
					else
					{
						person.liPersonManagerPersonId = null;
					}
				}
				catch (InvalidOperationException)
				{
					throw new BadRequestException("Unknown ManagerId: " + managerIdObj);
				}
			}

			// Follows the same rules as ManagerId, but sets the delegate person.
			if (changedProps.Contains("SubstituteId"))
			{
				user.TryGetPropertyValue("SubstituteId", out var substituteIdObj);
				try
				{
					int? substituteId = (int?)substituteIdObj;
					if (substituteId.HasValue)
					{
						tPerson substitute = apiPersonRepository.GetById(substituteId.Value);
						person.liPersonDelegatePersonId = substitute.iPersonId;
					}
					else
					{
						person.liPersonDelegatePersonId = null;
					}
				}
				catch (InvalidOperationException)
				{
					throw new BadRequestException("Unknown SubstituteId: " + substituteIdObj);
				}
			}

			// The check runs on the values after the patch is applied, so it covers the stored and
			// patched dates together. For example, if the stored start is the 10th and a patch
			// sets only the end to the 5th, the request is rejected. A start without an end is
			// allowed.
			if (changedProps.Contains("OutOfOfficeFrom") || changedProps.Contains("OutOfOfficeTo"))
			{
				if(person.OutOfOfficeSince != null && person.OutOfOfficeUntil != null)
				{
					if(person.OutOfOfficeSince > person.OutOfOfficeUntil)
					{
						throw new BadRequestException("The beginning of the absence must occur before its end");
					}
				}
				else if (person.OutOfOfficeSince == null && person.OutOfOfficeUntil != null)
				{
					throw new BadRequestException("Enter the beggining of the absence");
				}
			}

			// The audit diff is built only after the update call returns, so a failed save logs
			// nothing.
			apiPersonService.Update(person);

			LogChangedPropertiesIntoAuditLog(person, personOriginalValues);
		}

		/// <summary>
		/// Reads every readable tPerson property by reflection and turns it into text, with null
		/// becoming an empty string. A change from null to an empty string therefore counts as no
		/// change.
		/// </summary>
		private static Dictionary<string, string> GetPersonValues(tPerson person)
		{
			return typeof(tPerson).GetProperties()
				.Where(p => p.CanRead)
				.ToDictionary(p => p.Name, p => p.GetValue(person)?.ToString() ?? string.Empty);
		}

		/// <summary>
		/// Writes a separate UserChanged record for each property whose text differs from the
		/// snapshot. Each record carries the person's name and id after the update.
		/// </summary>
		private static void LogChangedPropertiesIntoAuditLog(tPerson person, Dictionary<string, string> originalValues)
		{
			foreach (var current in GetPersonValues(person))
			{
				if (originalValues.TryGetValue(current.Key, out var originalValue) && originalValue != current.Value)
				{
					var data = new List<KeyValuePair<string, string>>(5)
					{
						new("Name", person.sPerson),
						new("ID", person.iPersonId.ToString()),
						new("Property name", current.Key),
						new("Original value", originalValue),
						new("New value", current.Value),
					};

					AuditLog.LogAuditRecord(MessageType.UserChanged, data);
				}
			}
		}

		/// <summary>
		/// Records the name, email, login and id of a created person under the given message type.
		/// </summary>
		private static void LogIntoAuditLog(tPerson person, MessageType messageType)
		{
			var data = new List<KeyValuePair<string, string>>(4);
			data.Add(new("Name", person.sPerson));
			data.Add(new("Email", person.sPersonEmail));
			data.Add(new("Login", person.sPersonLogin));
			data.Add(new("ID", person.iPersonId.ToString()));

			AuditLog.LogAuditRecord(messageType, data);
		}

		/// <summary>
		/// The roles are combined flags, so holding any one of the five is enough. The create
		/// argument only changes the wording of the error.
		/// </summary>
		private void CheckRightsToCreateOrUpdatePerson(bool create = false)
		{
			bool HasGlobalRole = apiPersonRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, GlobalRoles.ClassicEditor | GlobalRoles.Administration
					| GlobalRoles.SDAdministration | GlobalRoles.SDKBPublisher | GlobalRoles.SDDispatcher, true);

			if (!HasGlobalRole)
			{
				throw new ForbiddenException("Insufficient permissions to " + (create ? "create" : "update") + " user.");
			}
		}

		/// <summary>
		/// A user without custom items writes nothing to tPersonCust.
		/// </summary>
		private void SetCustomItems(int personId, User user)
		{
			if (user.CustomItems == null)
				return;

			CustomColumnsModel customColumnsModel = new CustomColumnsModel()
			{
				EntityId = personId,
				CustomTableName = "tPersonCust",
				ColumnValues = user.CustomItems.ToColumnValues(columnRepository, "tPersonCust", PersonPrincipal.CurrentPersonLocaleOrDefault, true),
			};

			API.Common.CustomColumn.UpdateValues(customColumnsModel, true);
		}

		/// <summary>
		/// Builds the insert row with PersonMapper and then overrides several fields explicitly.
		/// Omitted IsHidden, IsShared and IsApp become false.
		/// </summary>
		private tPerson PrepareData(User user)
		{
			var res = PersonMapper.ToTPerson(user);

			// An empty or unknown organization name gives a null account id.
			if (!string.IsNullOrEmpty(user.Organization))
				res.liAccountId = apiAccountRepository.GetByName(user.Organization)?.iAccountId;
			else
				res.liAccountId = null;

			if (user.ManagerId.HasValue)
			{
				try
				{
					// The lookup only proves the manager exists. The id from the request is
					// stored, and a missing id becomes a BadRequestException.
					tPerson manager = apiPersonRepository.GetById((int)user.ManagerId);
					res.liPersonManagerPersonId = (int)user.ManagerId;
				}
				catch (InvalidOperationException)
				{
					throw new BadRequestException("Unknown ManagerId: " + user.ManagerId);
				}
			}

			if (user.SubstituteId.HasValue)
			{
				try
				{
					tPerson substitute = apiPersonRepository.GetById((int)user.SubstituteId);
					res.liPersonDelegatePersonId = (int)user.SubstituteId;
				}
				catch (InvalidOperationException)
				{
					throw new BadRequestException("Unknown SubstituteId: " + user.SubstituteId);
				}
			}

			// Applies the same absence rules as Update: the start may not be after the end, and an
			// end without a start is rejected.
			if (user.OutOfOfficeFrom.HasValue)
			{
				if (user.OutOfOfficeTo.HasValue)
				{
					if (user.OutOfOfficeFrom.Value > user.OutOfOfficeTo.Value)
					{
						throw new BadRequestException("The beginning of the absence must occur before its end");
					}
				}
			}
			else
			{
				if (user.OutOfOfficeTo.HasValue)
				{
					throw new BadRequestException("Enter the beggining of the absence");
				}
			}

			res.iPersonLocaleId = user.LocaleId;
			res.TimeZone = user.Timezone;
			res.sPersonLogin = user.Login;
			res.bHidden = user.IsHidden ?? false;
			res.bPersonShared = user.IsShared ?? false;
			res.App = user.IsApp ?? false;  
			res.sPersonPersonalNumber = user.PersonalNumber;
			res.SamAccountName = user.SAMAccountName;

			return res;
		}

		/// <summary>
		/// Callers may always read themselves, and a null Id skips the explicit check. Otherwise
		/// CanReadPerson must allow the read. Because checkRights is passed as false, the
		/// repository does not filter again, and the method returns null when no row matches.
		/// </summary>
		public async Task<User> GetById(IQueryParams queryParams, CancellationToken cancellationToken)
		{
			ArgumentNullException.ThrowIfNull(queryParams);

			if (queryParams.Id.HasValue && queryParams.Id != PersonPrincipal.CurrentPersonId && !apiPersonRightsService.CanReadPerson(PersonPrincipal.CurrentPersonId, (int)queryParams.Id))
			{
				throw new ForbiddenException($"Insufficient permissions to read person {queryParams.Id}");
			}

			var results = await GetByParamsAsync(queryParams, cancellationToken, false);

			return results.Select(r => r.Result).FirstOrDefault();
		}

		/// <summary>
		/// When checkRights is null, filtering is switched on only for callers without any of the
		/// global editing roles. Whether the DWH module is active is passed through to the
		/// repository query.
		/// </summary>
		public async Task<IEnumerable<QueryResult<User>>> GetByParamsAsync(IQueryParams queryParams, CancellationToken cancellationToken, bool? checkRights = default)
		{
			bool DWHModuleActive = Activation.IsModuleActivated(ModuleInfo.ModuleId.DWH);

			checkRights ??= !apiPersonRightsService.HaveGlobalRole(PersonPrincipal.CurrentPersonId, GlobalRoles.ClassicEditor | GlobalRoles.Administration
				| GlobalRoles.SDAdministration | GlobalRoles.SDKBPublisher | GlobalRoles.SDDispatcher, true);

			var res = await userRepository.GetByParamsAsync(queryParams, checkRights.Value, DWHModuleActive, cancellationToken);

			return res;
		}

		/// <summary>
		/// The current person's id is passed so the repository can scope suggestions to the caller.
		/// </summary>
		public async Task<IEnumerable<UserBase>> SuggestApplicantAsync(string sample, CancellationToken cancellationToken)
		{
			var res = await userRepository.SuggestApplicantAsync(sample, PersonPrincipal.CurrentPersonId, cancellationToken);
			return res;
		}

		public async Task<IEnumerable<UserBase>> SuggestRequestedForAsync(string sample, int sectionId, CancellationToken cancellationToken)
		{
			var res = await userRepository.SuggestRequestedForAsync(sample, sectionId, PersonPrincipal.CurrentPersonId, cancellationToken);
			return res;
		}

		/// <summary>
		/// An unknown user yields an empty model rather than an error. Otherwise the portrait
		/// bytes, if present, are Base64-encoded, and the initials and background color are derived
		/// from the name.
		/// </summary>
		public async Task<UserPortrait> GetUserPortrait(int userId)
		{
			UserPortrait model = new UserPortrait();

			var user = await userRepository.GetById(userId);

			if (user != null)
			{
				byte[] userPortrait = personService.GetPersonPortrait(userId);
				model.PortraitBytes = userPortrait != null ? Convert.ToBase64String(userPortrait) : null;
				model.Initials = personService.GetInitials(user.Name);
				model.BackgroundColor = personService.GetPortraitColorByName(user.Name);
			}

			return model;
		}
	}
}
