/*
 * Manages document folders and their rights by integer id. It also answers duplicate-name and
 * duplicate-assignment checks and per-person rights for a folder.
 */
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface IDocumentFolderService
    {
        DocumentFolder GetFolderById(int id);
        void UpdateOrCreateDocumentFolder(DocumentFolder documentFolder);
        /// <summary>
        /// Returns an int, while DeleteFolderRight returns nothing for the same id sequence shape.
        /// </summary>
        int DeleteDocumentFolder(IEnumerable<int> ids);
        bool IsFolderNameAlreadyUsed(int id, string name);
        DocumentFolderRight GetFolderRightById(int id);
        void UpdateOrCreateFolderRight(DocumentFolderRight securityRight);
        void DeleteFolderRight(IEnumerable<int> ids);
        /// <summary>
        /// roleId and personId are both nullable, so a check can name only a role or only a person.
        /// </summary>
        bool IsRoleOrPersonAlreadyAssigned(int folderRightId, int documentFolderId, int? roleId, int? personId);
        bool UserHasRight(int documentFolderId, int personId);
        bool UserHasRightToDelete(int documentFolderId, int personId);
        bool UserHasRightToChange(int documentFolderId, int personId);
        /// <summary>
        /// This method and the next take no arguments, so any user context must come from the
        /// implementation.
        /// </summary>
        bool CanUserReadAnyDocumentFolder();
        bool CanUserChangeAnyDocumentFolder();
    }
}
