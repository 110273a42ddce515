/*
 * Lets the SCIM user import create and update user objects that stand for directory accounts, and
 * answers a few lookups the import needs. Every public method first passes CheckAccess, which
 * admits only the SCIM application; for CreateUser it also admits any caller while registration is
 * allowed. CreateUser and UpdateUser each run in one database transaction. Each resolves the
 * object, picks a destination folder through GetImportedFolderId, creates or moves the object,
 * writes the given properties the object's template knows, and then recalculates the object's
 * name. CreateUser also holds a static lock from the user lookup to the commit.
 */
using Mimerex.API.AM.Repository;
using Mimerex.API.AM.Model.AssetAutoAction;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Implementation;
using Mimerex.API.Remoting;
using Mimerex.API.Remoting.Server;
using Mimerex.API.Utils;
using Mimerex.Context.DB;
using Mimerex.Global.Exceptions;
using Mimerex.API.Resources;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static Mimerex.API.Common.Service.HelpdeskMessageService;
using System.Data;
using Mimerex.API.AM.Model.ObjectClass;

namespace Mimerex.API.AM.Service.Implementation
{
    internal class ScimService : ServiceBase, IScimService
    {
        /// <summary>
        /// Static, so every instance in the process shares it; because CreateUser holds it from the
        /// existing-user lookup to the commit, two concurrent calls here cannot both find no object
        /// for the same person and both create one.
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
        /// Creates user
        /// </summary>
        /// <param name="userName">user name</param>
        /// <param name="adGuid">user AD identifier</param>
        /// <param name="email">user email</param>
        /// <param name="properties">user properties</param>
        /// <returns>Created user NodeId</returns>
        public int CreateUser(string userName, string adGuid, string email, int tenantId, IDictionary<tblKind.KindCode, object> properties, IDictionary<int, object> extensionProperties)
        {
            Log.Trace("{UserName} {AdGuid} {Email}", userName, adGuid, email);

            // Passing true also admits callers outside the SCIM application while the registration
            // setting is above zero, so a first registration can create its own user.
            CheckAccess(true);

            using (var cs = dbContext.GetScope())
            {
                lock (serviceLock)
                {
                    cs.BeginTransaction();

                    int objectId = 0;

                    // The person may match by AD GUID, user name or email; if that person already
                    // has a user object, it is reused and no second object is created.
                    var personId = personRepository.GetUserIdByAdGuidUsernameorEmail(adGuid, userName, email);

                    var existingObject = objectRepository.GetUserObjectByPersonId(personId);

                    // Determine a destination folder for the imported user
                    string missingProperties = "";
                    // Worked out before the existence check, so it runs for existing users too;
                    // with isCreateEvent true and no organization structure it yields the
                    // imported-objects folder, and with an organization structure
                    // missingProperties may come back filled.
                    var destinationFolderId = GetImportedFolderId(null, tenantId, properties, true, ref missingProperties);

                    if (existingObject != null)
                    {
                        objectId = existingObject.intNodeId;
                    }
                    else
                    {
                        objectId = CreateNewUser(properties, destinationFolderId);

                        // The warning is written only for a newly created object; for an existing
                        // one, the computed folder and any missing properties go unused.
                        if (!string.IsNullOrEmpty(missingProperties))
                        {
                            objectRepository.LogDiaryWarning(objectId, personRepository.GetSystem().iPersonId, string.Format(Localization.ResourceManager.GetString("FailedToResolveOrganizationalStructure", dbRepository.GetCultureInfo()), missingProperties));
                        }
                    }

                    // AdGuid is the only mandatory value needed for login
                    objectRepository.SetAdGuid(objectId, adGuid);

                    // Each property is written only if the object's template has its kind, so
                    // kinds the template lacks are skipped silently instead of failing the import.
                    foreach (var property in properties)
                    {
                        UpdatePropertyByKindCode(objectId, property.Key, property.Value);
                    }

                    foreach (var extensionProperty in extensionProperties)
                    {
                        UpdatePropertyByKindId(objectId, extensionProperty.Key, extensionProperty.Value);
                    }

                    // Name was calculated before extensions values occur
                    objectPropertyRepository.RecalcObjectName(objectId);

                    // The commit happens inside the lock, so the next waiting call sees the
                    // created object; an exception before this line skips the commit.
                    cs.CommitTransaction();

                    return objectId;
                }
            }
        }

        /// <summary>
        /// Updates user object.
        /// </summary>
        public void UpdateUser(int personId, int tenantId, IDictionary<tblKind.KindCode, object> properties, IDictionary<int, object> extensionProperties)
        {
            Log.Trace("{PersonId} {TenantId}", personId, tenantId);

            CheckAccess();

            using (var cs = dbContext.GetScope())
            {
                cs.BeginTransaction();

                // A person without a user object yields 0 or less; then nothing is changed, yet
                // the transaction is still committed.
                int objectId = objectRepository.GetUserNodeIdByPersonId(personId);

                if (objectId > 0)
                {
                    // Determine a destination folder for the imported user
                    string missingProperties = "";
                    var existingObject = objectRepository.GetById(objectId);
                    // Passes the current path and isCreateEvent false; without an organization
                    // structure this returns 0, so such users are never moved.
                    var destinationFolderId = GetImportedFolderId(existingObject.txtPath, tenantId, properties, false, ref missingProperties);
                    // Moves only to a real folder that differs from the current one: a parent of
                    // 12 with a destination of 12 leaves the object in place, and so does a
                    // destination of 0.
                    if (destinationFolderId > 0 && existingObject.lintParentId != destinationFolderId)
                    {
                        MoveUser(objectId, destinationFolderId);

                        if (!string.IsNullOrEmpty(missingProperties))
                        {
                            objectRepository.LogDiaryWarning(objectId, personRepository.GetSystem().iPersonId, string.Format(Localization.ResourceManager.GetString("FailedToResolveOrganizationalStructure", dbRepository.GetCultureInfo()), missingProperties));
                        }
                    }

                    foreach (var property in properties)
                    {
                        UpdatePropertyByKindCode(objectId, property.Key, property.Value);
                    }

                    foreach (var extensionProperty in extensionProperties)
                    {
                        UpdatePropertyByKindId(objectId, extensionProperty.Key, extensionProperty.Value);
                    }

                    // Runs last, after every value is written, so the name reflects the updated
                    // properties.
                    objectPropertyRepository.RecalcObjectName(objectId);
                }

                cs.CommitTransaction();
            }
        }

        public string GetAccountDisabledStringValue(bool disabled)
        {
            CheckAccess();

            // The kind values for AccountIsDisabled are cached for one day under a fixed key; the
            // value with behavior id 1 stands for disabled and 0 for enabled, and First throws if
            // no such value exists.
            return CacheUtil.GetOrCreateCachedItem<IEnumerable<tblKindValue>>("objectPropertyKindValueRepository.GetValuesByKindCode", () => objectPropertyKindValueRepository.GetValuesByKindCode(tblKind.KindCode.AccountIsDisabled), TimeSpan.FromDays(1), CacheUtil.SpecialCacheFlags.None).First(kv => kv.KindValueBehaviorId == (disabled ? 1 : 0)).txtValue;
        }

        public bool IsImportEnabled(int tenantId)
        {
            CheckAccess();

            // Short-circuits: the tenant is looked up only when the AM module is activated.
            return activationKeyService.IsAmActivated() && tenantRepository.GetById(tenantId).ImportUserObjects;
        }

        public IDictionary<int, object> GetUserProperties(int personId, IEnumerable<int> properties)
        {
            CheckAccess();

            var objectId = objectRepository.GetUserNodeIdByPersonId(personId);
            // Keys are the requested kind ids; ToDictionary throws on a duplicate id, and each
            // value is read separately for the resolved object.
            return properties.ToDictionary(p => p, p => objectPropertyRepository.GetByKindId(objectId, p));
        }


        /// <summary>
        /// Throws UnauthorizedAccessException unless the current application is the SCIM
        /// application, or allowForFirstRegistration is true and the registration setting is above
        /// zero.
        /// </summary>
        private void CheckAccess(bool allowForFirstRegistration = false)
        {
            // User rights are checked by the server process, this will allow calling methods only from SCIM endpoint
            if ((allowForFirstRegistration && propertyRepository.AllowRegistration.Value > 0) || applicationContextService.GetApplicationName() == applicationContextService.ScimAppName)
                return;

            throw new UnauthorizedAccessException("Method can be called within SCIM user import only");
        }

        private void UpdatePropertyByKindCode(int objectId, tblKind.KindCode kindCode, dynamic value)
        {
            // Reloads the template's kinds on every call, so each property costs its own lookup;
            // kinds match by kind code here and by kind id in UpdatePropertyByKindId.
            if (objectPropertyRepository.GetTemplatePropertiesKindsFromObject(objectId).Any(prop => prop.intKindCode == (int)kindCode))
            {
                objectPropertyService.UpdateValue(objectId, kindCode, value, false);
            }
        }

        private void UpdatePropertyByKindId(int objectId, int kindId, dynamic value)
        {
            if (objectPropertyRepository.GetTemplatePropertiesKindsFromObject(objectId).Any(prop => prop.intKindId == kindId))
            {
                // Called with AutoActionTypes.None, null as the third argument and the same false
                // flag that UpdatePropertyByKindCode passes.
                objectPropertyService.UpdateValueAutoAction(objectId, kindId, null, value, AutoActionTypes.None, false);
            }
        }
        
        private int CreateNewUser(IDictionary<tblKind.KindCode, object> properties, int destinationFolderId)
        {
            // We cannot use AMService.CreateSingleObject here, since it needs authentication, but we need to call this method without auth - we provide AdGuid
            dynamic username = properties[tblKind.KindCode.User];
            return objectService.Create(7, (string)username, destinationFolderId);
        }

        private void MoveUser(int objectId, int destinationFolderId)
        {
            objectService.Move(objectId, destinationFolderId);
        }

        private int GetImportedFolderId(string objectPath, int tenantId, IDictionary<tblKind.KindCode, object> properties, bool isCreateEvent, ref string missingProperties)
        {
            // A tenant that is not found counts as not using the organization structure.
            var useOrgStructure = tenantRepository.GetById(tenantId)?.UseOrganizationStructure ?? false;
            if (useOrgStructure)
            {
                // May report unresolved properties through missingProperties; the callers log them
                // as a diary warning.
                return objectService.FindOrCreateOrganizationStructureDestination(objectPath, properties, isCreateEvent, ref missingProperties);
            }
            else
            {
                if (isCreateEvent)
                    return objectService.FindOrCreateImportedObjectsFolder(ImportedObjectsFolderType.ImportedEntraIdObjects, Localization.ImportedFromMicrosoftEntraIDFolderName);
                else
                    return 0;
            }
        }
    }
}
