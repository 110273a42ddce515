/*
 * Data-access contract for document folders and the rights attached to them. Folders and folder
 * rights each have get, create, update and delete members. Rights are granted to either a role or
 * a person, with separate existence checks and name lookups for each. The UserHasRight members
 * answer per-folder and any-folder access questions for one person.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface IDocumentFolderRepository
{
    DocumentFolder GetFolderById(int id);
    void CreateDocumentFolder(DocumentFolder documentFolder);
    void UpdateDocumentFolder(DocumentFolder documentFolder);
    void DeleteDocumentFolder(int id);
    bool IsFolderNameAlreadyUsed(int id, string name);
    bool FolderIsUsed(int id);
    DocumentFolderRight GetFolderRightById(int id);
    void CreateFolderRight(DocumentFolderRight folderRight);
    void UpdateFolderRight(DocumentFolderRight folderRight);
    void DeleteFolderRight(int id);
    bool RoleRightExists(int folderRightId, int documentfolderId, int roleId);
    bool PersonRightExists(int folderRightId, int documentfolderId, int personId);
    string GetRoleName(int roleId);
    string GetPersonName(int personId);
    bool UserHasRight(int documentFolderId, int personId);
    bool UserHasRightToDelete(int documentFolderId, int personId);
    bool UserHasRightToChange(int documentFolderId, int personId);
    bool UserHasRightToReadAnyFolder(int personId);
    bool UserHasRightToChangeAnyFolder(int personId);
}
