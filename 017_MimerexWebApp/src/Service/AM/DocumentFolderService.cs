/*
 * Manages document folders and the rights that roles or persons hold on them, checking arguments
 * before each call to the folder repository. Every write to a folder right is paired with audit
 * records from PrepareAuditLog. Those records are built while the stored right can still be read:
 * the old values are loaded before an update, and the right is loaded before it is deleted. Each
 * permission check first grants everything to asset administrators through tPerson.HaveGlobalRoles
 * and only then asks the repository. The two "any folder" checks wrap that logic in a cache entry
 * per person, kept for two hours.
 */
using Mimerex.API.Common;
using static Mimerex.API.Common.AuditLog;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.AM
{
    public class DocumentFolderService : IDocumentFolderService
    {
        /// <summary>
        /// Public field holding the repository every method uses, read at call time, so a caller
        /// can assign another IDocumentFolderRepository after construction.
        /// </summary>
        public IDocumentFolderRepository documentFolderRepository = new DocumentFolderRepository();

        public DocumentFolder GetFolderById(int documentFolderId)
        {
            // Zero and negative ids are rejected here, before the repository is queried.
            if (documentFolderId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter documentFolderId must be greater than 0");
            }

            return documentFolderRepository.GetFolderById(documentFolderId);
        }

        public void UpdateOrCreateDocumentFolder(DocumentFolder documentFolder)
        {
            if (documentFolder == null)
            {
                throw new ArgumentNullException("documentFolder");
            }

            // The name check runs for both create and update, passing the folder's id with its
            // name, and a clash throws before anything is written. Unlike IsFolderNameAlreadyUsed
            // below, this path makes no empty-name check of its own.
            if(documentFolderRepository.IsFolderNameAlreadyUsed(documentFolder.id, documentFolder.Name))
            {
                throw new InvalidOperationException($"DocumentFolder with name {documentFolder.Name} already exists");
            }

            // Only id 0 means a new folder; any other id, negative ones included, is sent to
            // UpdateDocumentFolder.
            if (documentFolder.id == 0)
            {
                documentFolderRepository.CreateDocumentFolder(documentFolder);
            }
            else
            {
                documentFolderRepository.UpdateDocumentFolder(documentFolder);
            }
        }

        /// <summary>
        /// Returns how many folders were skipped because FolderIsUsed reported them in use; the
        /// rest are deleted one by one. Example: ids {3, 5, 7} with folder 5 in use deletes 3 and 7
        /// and returns 1.
        /// </summary>
        public int DeleteDocumentFolder(IEnumerable<int> ids)
        {
            var notDeletedFoldersCounter = 0;
            // Count() enumerates the sequence once before the loop enumerates it again. A null ids
            // throws ArgumentNullException from LINQ, and an empty one returns 0.
            if (ids.Count() > 0)
            {
                foreach (var id in ids)
                {
                    if (!documentFolderRepository.FolderIsUsed(id))
                    {
                        documentFolderRepository.DeleteDocumentFolder(id);
                    }
                    else
                    {
                        notDeletedFoldersCounter++;
                    }
                }
            }

            return notDeletedFoldersCounter;
        }

        public bool IsFolderNameAlreadyUsed(int id, string name)
        {
            // Both null and empty names are rejected, each with ArgumentNullException.
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            return documentFolderRepository.IsFolderNameAlreadyUsed(id, name);
        }

        public DocumentFolderRight GetFolderRightById(int documentFolderRightId)
        {
            if (documentFolderRightId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter documentFolderRightId must be greater than 0");
            }

            return documentFolderRepository.GetFolderRightById(documentFolderRightId);
        }

        public void UpdateOrCreateFolderRight(DocumentFolderRight folderRight)
        {
            if (folderRight == null)
            {
                throw new ArgumentNullException("folderRight");
            }

            // The duplicate check guards both create and update. The message names the role
            // whenever RoleId is set and otherwise the person, following the same precedence as
            // IsRoleOrPersonAlreadyAssigned.
            if(IsRoleOrPersonAlreadyAssigned(folderRight.id, folderRight.DocumentFolderId, folderRight.RoleId, folderRight.PersonId))
            {
                if (folderRight.RoleId.HasValue)
                {
                    throw new InvalidOperationException($"DocumentFolderRight with RoleId {folderRight.RoleId} already exists");
                }
                else
                {
                    throw new InvalidOperationException($"DocumentFolderRight with PersonId {folderRight.PersonId} already exists");
                }
            }

            if (folderRight.id == 0)
            {
                // The creation record is written only after CreateFolderRight returns, so a failed
                // insert leaves no audit entry.
                documentFolderRepository.CreateFolderRight(folderRight);
                PrepareAuditLog(MessageType.AssetRightsCreated, folderRight); //Log record creation
            }
            else
            {
                // The stored right is read before UpdateFolderRight so the audit compares the
                // incoming flags with the values held before this call.
                var oldFolderRight = documentFolderRepository.GetFolderRightById(folderRight.id);
                PrepareAuditLog(MessageType.AssetRightsChanged, folderRight, oldFolderRight); //Log record change 
                documentFolderRepository.UpdateFolderRight(folderRight);
            }
        }

        public void DeleteFolderRight(IEnumerable<int> ids)
        {
            if (ids.Count() > 0)
            {
                foreach (var id in ids)
                {
                    // Each right is logged before it is deleted, because PrepareAuditLog, given no
                    // object, loads the right by this id to find its folder, holder and flags.
                    PrepareAuditLog(MessageType.AssetRightsDeleted, null, null, id); //Log deletion
                    documentFolderRepository.DeleteFolderRight(id);
                }
            }
        }

        /// <summary>
        /// A role takes precedence: when roleId is set, personId is ignored even if it also has a
        /// value. Throws when neither is set. folderRightId is passed through to the repository
        /// together with the folder id.
        /// </summary>
        public bool IsRoleOrPersonAlreadyAssigned(int folderRightId, int documentFolderId, int? roleId, int? personId)
        {
            if (!roleId.HasValue && !personId.HasValue)
            {
                throw new ArgumentOutOfRangeException("One of parameters roleId or personId must be greater than 0");
            }

            if (roleId.HasValue)
            {
                return documentFolderRepository.RoleRightExists(folderRightId, documentFolderId, roleId.Value);
            }

            return documentFolderRepository.PersonRightExists(folderRightId, documentFolderId, personId.Value);
        }

        /// <summary>
        /// This method prepare audit log for documentFolder.
        /// </summary>
        /// <param name="type">AuditLog type</param>
        /// <param name="newFolderRight">DocumentFolder with new info</param>
        /// <param name="oldFolderRight">DocumentFolder with old info</param>
        /// <param name="folderRightId">DocumentFolderRight.Id for DELETE else 0</param>
        private void PrepareAuditLog(MessageType type, DocumentFolderRight newFolderRight = null, DocumentFolderRight oldFolderRight = null, int folderRightId = 0)
        {
            var recordValues = new List<KeyValuePair<string, string>>();
            // Deletion calls pass only an id, so the right is loaded here. Create and change calls
            // pass the new right directly.
            if (newFolderRight == null)
            {
                newFolderRight = documentFolderRepository.GetFolderRightById(folderRightId);
            }
            var folder = documentFolderRepository.GetFolderById(newFolderRight.DocumentFolderId);

            // Get group or person name
            var roleOrPersonName = "";
            // A role name is used when RoleId is set; otherwise PersonId.Value is read, which
            // throws InvalidOperationException if PersonId is also null.
            if (newFolderRight.RoleId != null)
            {
                roleOrPersonName = documentFolderRepository.GetRoleName(newFolderRight.RoleId.Value);
            }
            else
            {
                roleOrPersonName = documentFolderRepository.GetPersonName(newFolderRight.PersonId.Value);
            }

            // Prepare new info
            var canRead = newFolderRight.CanRead == true ? "Yes" : "No";
            // Each flag reads "Yes" only when it equals true; every other value reads "No".
            var canModify = newFolderRight.CanModify == true ? "Yes" : "No";
            var canDelete = newFolderRight.CanDelete == true ? "Yes" : "No";

            // Created and deleted rights each give one record listing all three flags. A change
            // gives one record per flag that differs, and any other MessageType logs nothing.
            if (type == MessageType.AssetRightsCreated)
            {
                recordValues.Add(new KeyValuePair<string, string>("Document folder", folder.Name));
                recordValues.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                recordValues.Add(new KeyValuePair<string, string>("Allow read", canRead));
                recordValues.Add(new KeyValuePair<string, string>("Allow change", canModify));
                recordValues.Add(new KeyValuePair<string, string>("Allow delete", canDelete));
                AuditLog.LogAuditRecord(type, recordValues, true);
            }
            else if (type == MessageType.AssetRightsChanged)
            {
                // Prepare old info
                var oldCanRead = oldFolderRight.CanRead == true ? "Yes" : "No";
                var oldCanModify = oldFolderRight.CanModify == true ? "Yes" : "No";
                var oldCanDelete = oldFolderRight.CanDelete == true ? "Yes" : "No";

                //Check and log only updated propertys
                if (oldFolderRight.CanRead != newFolderRight.CanRead)
                {
                    // A fresh list is started for each changed flag so every record holds only the
                    // folder, the holder and that one flag. Example: CanRead false to true and
                    // CanDelete true to false write two records, and no change at all writes none.
                    recordValues = new List<KeyValuePair<string, string>>();
                    recordValues.Add(new KeyValuePair<string, string>("Document folder", folder.Name));
                    recordValues.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                    recordValues.Add(new KeyValuePair<string, string>("Allow read (original)", oldCanRead));
                    recordValues.Add(new KeyValuePair<string, string>("Allow read (new)", canRead));
                    AuditLog.LogAuditRecord(type, recordValues, true);
                }
                if (oldFolderRight.CanModify != newFolderRight.CanModify)
                {
                    recordValues = new List<KeyValuePair<string, string>>();
                    recordValues.Add(new KeyValuePair<string, string>("Document folder", folder.Name));
                    recordValues.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                    recordValues.Add(new KeyValuePair<string, string>("Allow change (original)", oldCanModify));
                    recordValues.Add(new KeyValuePair<string, string>("Allow change (new)", canModify));
                    AuditLog.LogAuditRecord(type, recordValues, true);
                }
                if (oldFolderRight.CanDelete != newFolderRight.CanDelete)
                {
                    recordValues = new List<KeyValuePair<string, string>>();
                    recordValues.Add(new KeyValuePair<string, string>("Document folder", folder.Name));
                    recordValues.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                    recordValues.Add(new KeyValuePair<string, string>("Allow delete (original)", oldCanDelete));
                    recordValues.Add(new KeyValuePair<string, string>("Allow delete (new)", canDelete));
                    AuditLog.LogAuditRecord(type, recordValues, true);
                }
            }
            else if (type == MessageType.AssetRightsDeleted)
            {
                // These are the values stored just before removal, since the right was loaded by
                // id before DeleteFolderRight ran.
                recordValues.Add(new KeyValuePair<string, string>("Document folder", folder.Name));
                recordValues.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                recordValues.Add(new KeyValuePair<string, string>("Allow read", canRead));
                recordValues.Add(new KeyValuePair<string, string>("Allow change", canModify));
                recordValues.Add(new KeyValuePair<string, string>("Allow delete", canDelete));
                AuditLog.LogAuditRecord(type, recordValues, true);
            }
        }

        /// <summary>
        /// Both ids must be positive. An asset administrator gets true without a repository lookup,
        /// and everyone else depends on the folder rights stored for that person.
        /// </summary>
        public bool UserHasRight(int documentFolderId, int personId)
        {
            if (documentFolderId <= 0 || personId <= 0)
            {
                throw new ArgumentOutOfRangeException("One of parameters documentFolderId or personId must be greater than 0");
            }

            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true))
            {
                return true;
            }

            return documentFolderRepository.UserHasRight(documentFolderId, personId);
        }

        /// <summary>
        /// Same guard and administrator shortcut as UserHasRight; only the repository query
        /// differs.
        /// </summary>
        public bool UserHasRightToDelete(int documentFolderId, int personId)
        {
            if (documentFolderId <= 0 || personId <= 0)
            {
                throw new ArgumentOutOfRangeException("One of parameters documentFolderId or personId must be greater than 0");
            }

            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true))
            {
                return true;
            }

            return documentFolderRepository.UserHasRightToDelete(documentFolderId, personId);
        }

        /// <summary>
        /// Same guard and administrator shortcut as UserHasRight, asking the repository about
        /// change rights.
        /// </summary>
        public bool UserHasRightToChange(int documentFolderId, int personId)
        {
            if (documentFolderId <= 0 || personId <= 0)
            {
                throw new ArgumentOutOfRangeException("One of parameters documentFolderId or personId must be greater than 0");
            }

            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true))
            {
                return true;
            }

            return documentFolderRepository.UserHasRightToChange(documentFolderId, personId);
        }

        /// <summary>
        /// Method return true if user has right to read any document folder
        /// </summary>
        public bool CanUserReadAnyDocumentFolder()
        {
            // The current person service is taken from the DI container on each call, not held in
            // a field.
            var _currentPersonService = DIContainerAccessor.Get<ICurrentPersonService>();
            int currentPersonId = _currentPersonService.GetCurrentPersonId();

            // An unknown or non-positive current person gets false at once, and nothing is cached
            // for that case.
            if (currentPersonId <= 0)
            {
                return false;
            }

            // The person id is part of the cache key, so each user has a separate entry, created
            // with a two-hour lifetime.
            return CacheUtil.GetOrCreateCachedItem<bool>($"UserCanReadAnyDocumentFolderCacheId_{currentPersonId}",
                () =>
                {
                    return HasUserRightToReadAnyFolder(currentPersonId);
                },
                TimeSpan.FromHours(2));
        }

        /// <summary>
        /// Private worker behind the cached read check, using the same administrator shortcut as
        /// the per-folder checks.
        /// </summary>
        private bool HasUserRightToReadAnyFolder(int personId)
        {
            if (personId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter personId must be greater than 0");
            }

            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true))
            {
                return true;
            }

            return documentFolderRepository.UserHasRightToReadAnyFolder(personId);
        }

        /// <summary>
        /// Method return true if user has right to change any document folder
        /// </summary>
        public bool CanUserChangeAnyDocumentFolder()
        {
            // Takes the id from PersonPrincipal.CurrentPersonId with no guard, so a non-positive
            // id makes HasUserRightToChangeAnyFolder throw whenever the factory runs.
            return CacheUtil.GetOrCreateCachedItem<bool>($"UserCanChangeAnyDocumentFolderCacheId_{PersonPrincipal.CurrentPersonId}",
                () =>
                {
                    return HasUserRightToChangeAnyFolder(PersonPrincipal.CurrentPersonId);
                },
                TimeSpan.FromHours(2));
        }

        /// <summary>
        /// Public and uncached; callers that need the cached answer for the current user go through
        /// CanUserChangeAnyDocumentFolder.
        /// </summary>
        public bool HasUserRightToChangeAnyFolder(int personId)
        {
            if (personId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter personId must be greater than 0");
            }

            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true))
            {
                return true;
            }

            return documentFolderRepository.UserHasRightToChangeAnyFolder(personId);
        }
    }
}
