using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.Common;
using static Mimerex.API.Common.AuditLog;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    /// <summary>
    /// Implementation of IDocumentFolderService
    /// </summary>
    public class DocumentFolderService : IDocumentFolderService
    {
        /// <summary>
        /// Repository is created directly; being public, it can be replaced.
        /// </summary>
        public IDocumentFolderRepository documentFolderRepository = new DocumentFolderRepository();

        /// <summary>
        /// Get one record
        /// </summary>
        /// <param name="documentFolderId">Id of record</param>
        /// <returns>Entity</returns>
        public DocumentFolder GetFolderById(int documentFolderId)
        {
            // Ids must be positive; zero or less throws before reaching the repository.
            if (documentFolderId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter documentFolderId must be greater than 0");
            }
            return documentFolderRepository.GetFolderById(documentFolderId);
        }

        /// <summary>
        /// Creates or updates one document folder
        /// </summary>
        /// <param name="documentFolder">Entity to create or update</param>
        public void UpdateOrCreateDocumentFolder(DocumentFolder documentFolder)
        {
            if (documentFolder == null)
            {
                throw new ArgumentNullException("documentFolder");
            }
            // The name check passes the folder's own id, so an update keeps its current name
            // without a conflict.
            if (documentFolderRepository.IsFolderNameAlreadyUsed(documentFolder.id, documentFolder.Name))
            {
                throw new InvalidOperationException($"DocumentFolder with name {documentFolder.Name} already exists");
            }

            // Id 0 means a new folder; any other id updates the existing one.
            if (documentFolder.id == 0)
            {
                documentFolderRepository.CreateDocumentFolder(documentFolder);
                return;
            }

            documentFolderRepository.UpdateDocumentFolder(documentFolder);
        }

        /// <summary>
        /// Deletes folders from SDocumentFolder table and sets FolderId in tDocument to NULL
        /// </summary>
        /// <param name="ids">Id's of folders to delete</param>
        /// <returns>Number of not deleted folders</returns>
        public int DeleteDocumentFolder(IEnumerable<int> ids)
        {
            int notDeletedFoldersCount = 0;
            // An empty list returns 0 at once.
            if (ids.Count() > 0)
            {
                foreach (int id in ids)
                {
                    // Folders still in use are left in place and counted, so the caller learns how
                    // many were kept.
                    if (!documentFolderRepository.FolderIsUsed(id))
                    {
                        documentFolderRepository.DeleteDocumentFolder(id);
                    }
                    else
                    {
                        notDeletedFoldersCount++;
                    }
                }
            }
            return notDeletedFoldersCount;
        }

        /// <summary>
        /// Determine if the folder name is already in use
        /// </summary>
        /// <param name="id">Folder Id</param>
        /// <param name="name">Folder Name</param>
        /// <returns>True if the folder name is already in use</returns>
        public bool IsFolderNameAlreadyUsed(int id, string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            return documentFolderRepository.IsFolderNameAlreadyUsed(id, name);
        }

        /// <summary>
        /// Get one folder right
        /// </summary>
        /// <param name="documentFolderRightId">Id of folder right record</param>
        /// <returns>Document folder right</returns>
        public DocumentFolderRight GetFolderRightById(int documentFolderRightId)
        {
            if (documentFolderRightId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter documentFolderRightId must be greater than 0");
            }
            return documentFolderRepository.GetFolderRightById(documentFolderRightId);
        }

        /// <summary>
        /// Create or update one folder right
        /// </summary>
        /// <param name="folderRight">Document folder right data model with all new/updated  data</param>
        public void UpdateOrCreateFolderRight(DocumentFolderRight folderRight)
        {
            if (folderRight == null)
            {
                throw new ArgumentNullException("folderRight");
            }
            // A role or person may hold only one right per folder; the message names the role when
            // RoleId is set, otherwise the person.
            if (IsRoleOrPersonAlreadyAssigned(folderRight.id, folderRight.DocumentFolderId, folderRight.RoleId, folderRight.PersonId))
            {
                if (folderRight.RoleId != null)
                {
                    throw new InvalidOperationException($"DocumentFolderRight with RoleId {folderRight.RoleId} already exists");
                }
                throw new InvalidOperationException($"DocumentFolderRight with PersonId {folderRight.PersonId} already exists");
            }
            if (folderRight.id == 0)
            {
                documentFolderRepository.CreateFolderRight(folderRight);
                // For a create the audit record is written after the insert, from the data that
                // was passed in.
                PrepareAuditLog(MessageType.AssetManagement_DocumentFolder_RightCreate, newFolderRight: folderRight);
                return;
            }

            // For a change the stored row is read and logged before the update overwrites it.
            DocumentFolderRight oldFolderRight = documentFolderRepository.GetFolderRightById(folderRight.id);
            PrepareAuditLog(MessageType.AssetManagement_DocumentFolder_RightChange, newFolderRight: folderRight, oldFolderRight: oldFolderRight);
            documentFolderRepository.UpdateFolderRight(folderRight);
        }

        /// <summary>
        /// Delete document folder rights
        /// </summary>
        /// <param name="ids">Ids of document folder rights</param>
        public void DeleteFolderRight(IEnumerable<int> ids)
        {
            if (ids.Count() > 0)
            {
                foreach (int id in ids)
                {
                    // The audit record has to be built before the delete, because it reads the
                    // right from the repository.
                    PrepareAuditLog(MessageType.AssetManagement_DocumentFolder_RightDelete, folderRightId: id);
                    documentFolderRepository.DeleteFolderRight(id);
                }
            }
        }

        /// <summary>
        /// Determine whether the selected group is already assigned to the responsibility or the selected person,
        /// or the person that is in the group is already assigned to the selected responsibility for the given document folder
        /// </summary>
        /// <param name="folderRightId">The entity identification</param>
        /// <param name="documentFolderId">Id of document folder</param>
        /// <param name="roleId">Id of role</param>
        /// <param name="personId">Id of person</param>
        /// <returns>True if role or person is already assigned for the document folder</returns>
        public bool IsRoleOrPersonAlreadyAssigned(int folderRightId, int documentFolderId, int? roleId, int? personId)
        {
            // At least one of role and person is required; when both are given, only the role is
            // checked.
            if (roleId == null && personId == null)
            {
                throw new ArgumentOutOfRangeException("One of parameters roleId or personId must be greater than 0");
            }
            if (roleId != null)
            {
                return documentFolderRepository.RoleRightExists(folderRightId, documentFolderId, roleId.Value);
            }
            return documentFolderRepository.PersonRightExists(folderRightId, documentFolderId, personId.Value);
        }

        /// <summary>
        /// Create AuditLog Records
        /// </summary>
        /// <param name="type">Type of AuditLog</param>
        /// <param name="newFolderRight">Entity with new data</param>
        /// <param name="oldFolderRight">Entity with old data</param>
        /// <param name="folderRightId">Id of document folder right to delete</param>
        private void PrepareAuditLog(MessageType type, DocumentFolderRight newFolderRight = null, DocumentFolderRight oldFolderRight = null, int folderRightId = 0)
        {
            var messages = new List<KeyValuePair<string, string>>();
            if (newFolderRight == null)
            {
                newFolderRight = documentFolderRepository.GetFolderRightById(folderRightId);
            }
            DocumentFolder documentFolder = documentFolderRepository.GetFolderById(newFolderRight.DocumentFolderId);

            string roleOrPersonName = "";
            if (newFolderRight.RoleId != null)
            {
                roleOrPersonName = documentFolderRepository.GetRoleName(newFolderRight.RoleId.Value);
            }
            else
            {
                roleOrPersonName = documentFolderRepository.GetPersonName(newFolderRight.PersonId.Value);
            }

            // A null flag is logged as "No", the same as false.
            string right_newCanRead = (newFolderRight.CanRead == true) ? "Yes" : "No";
            string right_newCanModify = (newFolderRight.CanModify == true) ? "Yes" : "No";
            string right_newCanDelete = (newFolderRight.CanDelete == true) ? "Yes" : "No";

            if (type == MessageType.AssetManagement_DocumentFolder_RightCreate)
            {
                messages.Add(new KeyValuePair<string, string>("Document folder", documentFolder.Name));
                messages.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                messages.Add(new KeyValuePair<string, string>("Allow read", right_newCanRead));
                messages.Add(new KeyValuePair<string, string>("Allow change", right_newCanModify));
                messages.Add(new KeyValuePair<string, string>("Allow delete", right_newCanDelete));
                AuditLog.LogAuditRecord(
                    MessageType.AssetManagement_DocumentFolder_RightCreate,
                    messages
                    );
                return;
            }
            else if (type == MessageType.AssetManagement_DocumentFolder_RightChange)
            {
                string oldCanRead = (oldFolderRight.CanRead == true) ? "Yes" : "No";
                string oldCanModify = (oldFolderRight.CanModify == true) ? "Yes" : "No";
                string oldCanDelete = (oldFolderRight.CanDelete == true) ? "Yes" : "No";

                // A change writes one audit record for each flag that changed; if no flag changed,
                // nothing is logged.
                if (oldFolderRight.CanRead != newFolderRight.CanRead)
                {
                    messages = new List<KeyValuePair<string, string>>();
                    messages.Add(new KeyValuePair<string, string>("Document folder", documentFolder.Name));
                    messages.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                    messages.Add(new KeyValuePair<string, string>("Allow read (original)", oldCanRead));
                    messages.Add(new KeyValuePair<string, string>("Allow read (new)", right_newCanRead));
                    AuditLog.LogAuditRecord(
                        MessageType.AssetManagement_DocumentFolder_RightChange,
                        messages
                        );
                }
                if (oldFolderRight.CanModify != newFolderRight.CanModify)
                {
                    messages = new List<KeyValuePair<string, string>>();
                    messages.Add(new KeyValuePair<string, string>("Document folder", documentFolder.Name));
                    messages.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                    messages.Add(new KeyValuePair<string, string>("Allow change (original)", oldCanModify));
                    messages.Add(new KeyValuePair<string, string>("Allow change (new)", right_newCanModify));
                    AuditLog.LogAuditRecord(
                        MessageType.AssetManagement_DocumentFolder_RightChange,
                        messages
                        );
                }
                if (oldFolderRight.CanDelete != newFolderRight.CanDelete)
                {
                    messages = new List<KeyValuePair<string, string>>();
                    messages.Add(new KeyValuePair<string, string>("Document folder", documentFolder.Name));
                    messages.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                    messages.Add(new KeyValuePair<string, string>("Allow delete (original)", oldCanDelete));
                    messages.Add(new KeyValuePair<string, string>("Allow delete (new)", right_newCanDelete));
                    AuditLog.LogAuditRecord(
                        MessageType.AssetManagement_DocumentFolder_RightChange,
                        messages
                        );
                }
            }
            else if (type == MessageType.AssetManagement_DocumentFolder_RightDelete)
            {
                messages.Add(new KeyValuePair<string, string>("Document folder", documentFolder.Name));
                messages.Add(new KeyValuePair<string, string>("Group/person", roleOrPersonName));
                messages.Add(new KeyValuePair<string, string>("Allow read", right_newCanRead));
                messages.Add(new KeyValuePair<string, string>("Allow change", right_newCanModify));
                messages.Add(new KeyValuePair<string, string>("Allow delete", right_newCanDelete));
                AuditLog.LogAuditRecord(
                    MessageType.AssetManagement_DocumentFolder_RightDelete,
                    messages
                    );
            }
        }

        /// <summary>
        /// Determines whether user has right an access to read to a folder.
        /// If personId is not in group with person right for the given folder returns false.
        /// In this case even if private folder is allowed to read by administrators, they will
        /// see this folder in Explorer but it will be disabled.
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="documentFolderId">Document folder id</param>
        /// <returns>True - access allowed</returns>
        public bool UserHasRight(int documentFolderId, int personId)
        {
            // Both ids must be positive. Asset administrators always get access; everyone else is
            // checked against the folder rights.
            if (documentFolderId <= 0 || personId <= 0)
            {
                throw new ArgumentOutOfRangeException("One of parameters documentFolderId or personId must be greater than 0");
            }
            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true) == true)
            {
                return true;
            }
            return documentFolderRepository.UserHasRight(documentFolderId, personId);
        }

        /// <summary>
        /// Determines whether user has right an access to delete a folder.
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="documentFolderId">Document folder id</param>
        /// <returns>True - access allowed</returns>
        public bool UserHasRightToDelete(int documentFolderId, int personId)
        {
            // Same rule as read access: ids must be positive, administrators always pass, others
            // need the delete right.
            if (documentFolderId <= 0 || personId <= 0)
            {
                throw new ArgumentOutOfRangeException("One of parameters documentFolderId or personId must be greater than 0");
            }
            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true) == true)
            {
                return true;
            }
            return documentFolderRepository.UserHasRightToDelete(documentFolderId, personId);
        }

        /// <summary>
        /// Determines whether user has right an access to change a folder.
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <param name="documentFolderId">Document folder id</param>
        /// <returns>True - access allowed</returns>
        public bool UserHasRightToChange(int documentFolderId, int personId)
        {
            // Same rule, applied to the change right.
            if (documentFolderId <= 0 || personId <= 0)
            {
                throw new ArgumentOutOfRangeException("One of parameters documentFolderId or personId must be greater than 0");
            }
            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true) == true)
            {
                return true;
            }
            return documentFolderRepository.UserHasRightToChange(documentFolderId, personId);
        }

        /// <summary>
        /// Determines whether user has right an access to read to any folder.
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <returns>True - access allowed</returns>
        public bool UserHasRightToReadAnyFolder(int personId)
        {
            // Administrators pass; other people need read rights on at least one folder.
            if (personId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter personId must be greater than 0");
            }
            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true) == true)
            {
                return true;
            }
            return documentFolderRepository.UserHasRightToReadAnyFolder(personId);
        }

        /// <summary>
        /// Determines whether user has right an access to change any folder.
        /// </summary>
        /// <param name="personId">Person Id</param>
        /// <returns>True - access allowed</returns>
        public bool UserHasRightToChangeAnyFolder(int personId)
        {
            // Administrators pass; other people need change rights on at least one folder.
            if (personId <= 0)
            {
                throw new ArgumentOutOfRangeException("Parameter personId must be greater than 0");
            }
            if (tPerson.HaveGlobalRoles(personId, tPerson.GlobalRoles.AssetAdministrators, true) == true)
            {
                return true;
            }
            return documentFolderRepository.UserHasRightToChangeAnyFolder(personId);
        }
    }
}
