/*
 * Provides dictionary helpers that read loosely typed values as text, integers, UTC ISO 8601
 * timestamps or yyyyMMdd dates, and a service that creates and updates user objects imported over
 * SCIM. CreateUser and UpdateUser each work inside one database scope transaction. They resolve
 * the user object, pick a destination folder from the tenant settings, and create or move the
 * object. They then write each mapped property only if the object's template defines its kind, and
 * recalculate the object name before committing. Each public service method first calls
 * CheckAccess, which ties it to the SCIM application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API;
using Mimerex.API.AM;
using Mimerex.API.AM.Model;
using static Mimerex.API.AM.Model.AssetAutoAction;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Service;

static class JsonUtil
{
	/// <summary>
	/// Returns the value's ToString text, or null when the key is absent or mapped to null.
	/// </summary>
	internal static string GetSccmDictString(this IDictionary<string, object> dict, string key)
	{
		var val = dict.TryGetValue(key, out object? v) && v != null ? v.ToString() : null;
		return val;
	}
	
	internal static int GetSccmDictInt(this IDictionary<string, object> dict, string key)
	{
		// Returns 0 for a missing key, a null value or text that is not a whole number, e.g. "42"
		// gives 42 but "4.2" and "abc" give 0, so 0 cannot be told apart from absence.
		var val = dict.TryGetValue(key, out object? v) && v != null && int.TryParse(v.ToString(), out int result) ? result : 0;
		return val;
	}

	/// <summary>
	/// Returns a UTC round-trip ("O") string, or null when the key is missing, the value is null,
	/// blank, unparseable or of any type other than DateTime, DateTimeOffset or string; string
	/// parsing goes from strictest to loosest.
	/// </summary>
	internal static string? GetSccmDictDateTimeString(this IDictionary<string, object> dict, string key)
	{
		if (!(dict.TryGetValue(key, out object? v) && v != null))
		{
			return null;
		}

		// Helper: Enforce UTC Kind on every exit path
		DateTime Normalize(DateTime dt) => dt.Kind switch
		{
			DateTimeKind.Utc => dt,
			DateTimeKind.Local => dt.ToUniversalTime(),
			_ => DateTime.SpecifyKind(dt, DateTimeKind.Utc)
		};

		// The value may already be a DateTime
		if (v is DateTime dtDirect)
		{
			// An Unspecified kind is stamped as UTC without shifting the clock value, while a
			// Local kind is converted through the machine's time zone.
			return Normalize(dtDirect).ToString("O", System.Globalization.CultureInfo.InvariantCulture);
		}

		// The value may be a DateTimeOffset rather than a DateTime
		if (v is DateTimeOffset dto)
		{
			// The offset is folded into the instant, e.g. 14:30+03:00 becomes 11:30Z.
			return dto.UtcDateTime.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
		}

		// Numbers and other types are not converted through ToString; they yield null.
		if (v is not string s)
		{
			return null;
		}

		var t = s.Trim();
		if (string.IsNullOrEmpty(t))
		{
			return null;
		}

		// ISO 8601 with explicit offset, e.g. "2024-01-15T14:30:00.0000000+03:00"
		if (DateTimeOffset.TryParseExact(t, "O", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out var dtoIso))
		{
			return dtoIso.UtcDateTime.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
		}

		// Format with offset without fractional seconds or in strange form, e.g. "2024-01-15T14:30:00+03:00" or "Mon Mar 1 14:25:00 2026 +01:00"
		if (DateTimeOffset.TryParse(t, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces | System.Globalization.DateTimeStyles.AssumeUniversal, out var dtoAny))
		{
			// AssumeUniversal makes text without an offset read as UTC, so "2024-01-15T14:30:00"
			// returns 14:30Z rather than a local time.
			return dtoAny.UtcDateTime.ToString("O", System.Globalization.CultureInfo.InvariantCulture);
		}

		// Plain ISO 8601, e.g. "2024-01-15T14:30:00.0000000"
		if (DateTime.TryParse(t, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AllowWhiteSpaces | System.Globalization.DateTimeStyles.AssumeUniversal, out var dtAny))
		{
			// With AssumeUniversal but no AdjustToUniversal, DateTime.TryParse returns a
			// Local-kind value, which Normalize converts back to UTC, preserving the instant.
			return Normalize(dtAny).ToString("O", System.Globalization.CultureInfo.InvariantCulture);
		}

		// Compact / ad-hoc formats:
		// "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyyMMddHHmmss", "yyyyMMdd"
		string[] formats = { "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss", "yyyyMMddHHmmss", "yyyyMMdd" };
		// Exact parsing with DateTimeStyles.None yields an Unspecified kind, so Normalize stamps
		// it as UTC, e.g. "20240115" returns "2024-01-15T00:00:00.0000000Z".
		if (DateTime.TryParseExact(t, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dtFormats))
		{
			return Normalize(dtFormats).ToString("O", System.Globalization.CultureInfo.InvariantCulture);
		}

		return null;
	}

	/// <summary>
	/// Returns only the calendar date as yyyyMMdd, ignoring time, kind and offset, or null when
	/// nothing usable is found.
	/// </summary>
	internal static string? GetSccmDictDateOnlyString(this IDictionary<string, object> dict, string key)
	{
		if (!(dict.TryGetValue(key, out object? v) && v != null))
		{
			return null;
		}

		string[] formats = { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd", "yyyyMMdd" };

		// A DateTimeOffset keeps its own local date, not the UTC date. A string tries the exact
		// formats, then a loose parse, and finally takes its first eight digits without validating
		// them. For example, "ID20240115X" gives "20240115", while text with fewer than eight
		// digits gives null.
		return v switch
		{
			DateTime dt => dt.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture),
			DateTimeOffset dto => dto.Date.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture),
			string s => s.Trim() switch
			{
				{ Length: 0 } => null,
				var t when DateTime.TryParseExact(t, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dtFormats) => dtFormats.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture),
				var t when DateTime.TryParse(t, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var dtLoose) => dtLoose.ToString("yyyyMMdd", System.Globalization.CultureInfo.InvariantCulture),
				var t => new string(t.Where(char.IsDigit).ToArray()) is var digits && digits.Length >= 8 ? digits.Substring(0, 8) : null
			},
			_ => null
		};
	}
}

class ScimService : ServiceBase, IScimService
{
	/// <summary>
	/// Static, so it is shared by every instance in the process and serializes CreateUser's
	/// lookup-then-create, keeping two concurrent requests for the same person from both creating
	/// an object.
	/// </summary>
	private static readonly object serviceLock = new object();

	private readonly IDbContext dbContext;
	private readonly IApplicationContextService applicationContextService;

	private readonly IObjectRepository objectRepository;
	private readonly IObjectService objectService;
	private readonly IObjectPropertyService objectPropertyService;
	private readonly IObjectPropertyKindValueRepository objectPropertyKindValueRepository;
	private readonly IObjectPropertyRepository objectPropertyRepository;

	private readonly IActivationKeyService activationKeyService;

	private readonly IPropertyRepository propertyRepository;
	private readonly IPersonRepository personRepository;
	private readonly IMSEntraTenantRepository tenantRepository;
	private readonly IDbRepository dbRepository;

	public ScimService(IDbContext dbContext, IApplicationContextService applicationContextService, IObjectRepository objectRepository, IObjectService objectService, IObjectPropertyService objectPropertyService, IObjectPropertyKindValueRepository objectPropertyKindValueRepository, IObjectPropertyRepository objectPropertyRepository, IActivationKeyService activationKeyService, IPropertyRepository propertyRepository, IPersonRepository personRepository, IMSEntraTenantRepository tenantRepository, IDbRepository dbRepository)
	{
		this.dbContext = dbContext;
		this.applicationContextService = applicationContextService;
		this.objectRepository = objectRepository;
		this.objectService = objectService;
		this.objectPropertyService = objectPropertyService;
		this.objectPropertyKindValueRepository = objectPropertyKindValueRepository;
		this.objectPropertyRepository = objectPropertyRepository;
		this.activationKeyService = activationKeyService;
		this.propertyRepository = propertyRepository;
		this.personRepository = personRepository;
		this.tenantRepository = tenantRepository;
		this.dbRepository = dbRepository;
	}

	/// <summary>
	/// Returns the node id of the matched or newly created user object; the AD GUID and all
	/// properties are written in either case.
	/// </summary>
	public int CreateUser(string userName, string adGuid, string email, int tenantId, IDictionary<tblKind.KindCode, dynamic?> properties, IDictionary<int, dynamic?> extensionProperties)
	{
		Log.Trace("{UserName} {AdGuid} {Email}", userName, adGuid, email);
		// Passing true lets this method bypass the SCIM-application check while registration is
		// allowed.
		CheckAccess(true);
		using (var scope = dbContext.GetScope())
		{
			lock (serviceLock)
			{
				scope.BeginTransaction();

				var objectId = 0;
				// The person is matched by any of AD GUID, user name or email; when an existing
				// user object is found, the call acts as an update of that object.
				var personId = personRepository.GetUserIdByAdGuidUsernameorEmail(adGuid, userName, email);
				var userObject = objectRepository.GetUserObjectByPersonId(personId);
				var missingProperties = "";
				// Resolved as a create event with no current path, before knowing whether the user
				// exists; the result is used only for a new object.
				int destinationid = GetImportedFolderId(null, tenantId, properties, true, ref missingProperties);

				if (userObject != null)
				{
					objectId = userObject.intNodeId;
				}
				else
				{
					objectId = CreateNewUser(properties, destinationid);
					// The unresolved-structure warning is written only for a newly created object,
					// naming the properties that could not be resolved.
					if (!string.IsNullOrEmpty(missingProperties))
					{
						objectRepository.LogDiaryWarning(objectId, personRepository.GetSystem().iPersonId, string.Format(Mimerex.API.Resources.Localization.ResourceManager.GetString("FailedToResolveOrganizationalStructure", dbRepository.GetCultureInfo())!, missingProperties));
					}
				}
				objectRepository.SetAdGuid(objectId, adGuid);

				// Properties are written after the object exists so that the template check in the
				// update helpers runs against the final object.
				foreach (var prop in properties)
				{
					UpdatePropertyByKindCode(objectId, prop.Key, prop.Value);
				}

				foreach (var prop in extensionProperties)
				{
					UpdatePropertyByKindId(objectId, prop.Key, prop.Value);
				}

				// Runs once after every property write, inside the same transaction.
				objectPropertyRepository.RecalcObjectName(objectId);
				scope.CommitTransaction();

				return objectId;
			}
		}
	}

	/// <summary>
	/// Unlike CreateUser it takes no lock and has no registration bypass; an unknown person (node
	/// id 0 or less) just commits an empty transaction.
	/// </summary>
	public void UpdateUser(int personId, int tenantId, IDictionary<tblKind.KindCode, dynamic?> properties, IDictionary<int, dynamic?> extensionProperties)
	{
		Log.Trace("{PersonId} {TenantId}", personId, tenantId);
		CheckAccess();
		using (var scope = dbContext.GetScope())
		{
			scope.BeginTransaction();

			var objectId = objectRepository.GetUserNodeIdByPersonId(personId);
			if (objectId > 0)
			{
				var missingProperties = "";
				var node = objectRepository.GetById(objectId);
				int destinationid = GetImportedFolderId(node.txtPath, tenantId, properties, false, ref missingProperties);
				// Moves only when a folder resolved (above 0) and differs from the current parent;
				// without organization structure an update resolves to 0, so the user stays put.
				if(destinationid > 0 && node.lintParentId != destinationid)
				{
					MoveUser(objectId, destinationid);
					if (!string.IsNullOrEmpty(missingProperties))
					{
						objectRepository.LogDiaryWarning(objectId, personRepository.GetSystem().iPersonId, string.Format(Mimerex.API.Resources.Localization.ResourceManager.GetString("FailedToResolveOrganizationalStructure", dbRepository.GetCultureInfo())!, missingProperties));
					}
				}
				foreach (var prop in properties)
				{
					UpdatePropertyByKindCode(objectId, prop.Key, prop.Value);
				}

				foreach (var prop in extensionProperties)
				{
					UpdatePropertyByKindId(objectId, prop.Key, prop.Value);
				}

				objectPropertyRepository.RecalcObjectName(objectId);
			}

			scope.CommitTransaction();
		}
	}

	/// <summary>
	/// Picks the AccountIsDisabled value whose behavior is Yes or No. The list is cached for one
	/// day under a fixed key, and First throws if no value has the wanted behavior.
	/// </summary>
	public string GetAccountDisabledStringValue(bool disabled)
	{
		CheckAccess();
		return CacheUtil.GetOrCreateCachedItem("objectPropertyKindValueRepository.GetValuesByKindCode", () => objectPropertyKindValueRepository.GetValuesByKindCode(tblKind.KindCode.AccountIsDisabled), TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.None)
			.First(kv => kv.KindValueBehaviorId == (disabled ? (int)tblKindValue.KindValueBehavior.Yes : (int)tblKindValue.KindValueBehavior.No)).txtValue;
	}

	public bool IsImportEnabled(int tenantId)
	{
		CheckAccess();
		return (activationKeyService.IsAmActivated() && tenantRepository.GetById(tenantId).ImportUserObjects);
	}

	public IDictionary<int, object?> GetUserProperties(int personId, IEnumerable<int> properties)
	{
		CheckAccess();
		var objectId = objectRepository.GetUserNodeIdByPersonId(personId);
		// Issues one lookup per requested kind id; a repeated id makes ToDictionary throw.
		return properties.ToDictionary(p => p, p => (object?)objectPropertyRepository.GetByKindId(objectId, p));
	}

	private void CheckAccess(bool allowForFirstRegistration = false)
	{
		//some methods in this service needs to be called withous the need of signing in scim app
		//it is controlled by the configuration of this service (another, right way would be to use an attribute for it including IProtected interface)
		if ((!allowForFirstRegistration || propertyRepository.AllowRegistration.Value <= 0) && applicationContextService.GetApplicationName() != applicationContextService.ScimAppName)
		{
			throw new UnauthorizedAccessException("Method can be called within SCIM user import only");
		}
	}

	private void UpdatePropertyByKindCode(int objectId, tblKind.KindCode kindCode, dynamic? value)
	{
		//skip properties not defined by the object template
		//attribute mapping for SCIM API is defined in more flexible way than property mapping and it easily includes unmatching configurations
		//e.g. mapping stripped SCIM job title to a property which does not exist
		if (objectPropertyRepository.GetTemplatePropertiesKindsFromObject(objectId).Any(prop => prop.intKindCode == (int)kindCode))
		{
			objectPropertyService.UpdateValue(objectId, kindCode, value, false);
		}
	}

	private void UpdatePropertyByKindId(int objectId, int kindId, dynamic? value)
	{
		//skip properties not defined by the object template
		//attribute mapping for SCIM API is defined in more flexible way than property mapping and it easily includes unmatching configurations
		//e.g. mapping stripped SCIM job title to a property which does not exist
		if (objectPropertyRepository.GetTemplatePropertiesKindsFromObject(objectId).Any(prop => prop.intKindId == kindId))
		{
			// Extension properties go through the auto-action path with AutoActionTypes.None.
			objectPropertyService.UpdateValueAutoAction(objectId, kindId, null, value, AutoActionTypes.None, false);
		}
	}

	private int CreateNewUser(IDictionary<tblKind.KindCode, dynamic?> properties, int destinationFolderId)
	{
		// The KindCode.User entry must be present and hold a string; otherwise the indexer or the
		// cast throws and the transaction is not committed.
		var value = properties[tblKind.KindCode.User];
		return objectService.Create((int)tblClass.ClassCode.User, (string)value, destinationFolderId, null, true, false, null);
	}

	private void MoveUser(int objectId, int destinationFolderId)
	{
		objectService.Move([objectId], destinationFolderId, false, false, false);
	}

	/// <summary>
	/// Returns the organization-structure destination when the tenant enables it (a null tenant
	/// counts as disabled), the imported Entra ID folder on create, and otherwise 0; only the
	/// organization path fills missingProperties.
	/// </summary>
	private int GetImportedFolderId(string? objectPath, int tenantId, IDictionary<tblKind.KindCode, dynamic?> properties, bool isCreateEvent, ref string missingProperties)
	{
		var tenant = tenantRepository.GetById(tenantId);
		if (tenant?.UseOrganizationStructure ?? false)
		{
			return objectService.FindOrCreateOrganizationStructureDestination(objectPath, properties, isCreateEvent, ref missingProperties);
		}
		else if (isCreateEvent)
		{
			return objectService.FindOrCreateImportedObjectsFolder(ObjectClass.ImportedObjectsFolderType.ImportedEntraIdObjects, Mimerex.API.Resources.Localization.ImportedFromMicrosoftEntraIDFolderName);
		}
		
		return 0;
	}
}
