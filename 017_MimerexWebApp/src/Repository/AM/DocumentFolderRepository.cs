/*
 * Manages document folders and their access rights with Dapper, each method opening a
 * ConnectionScope and passing its connection and transaction to the command. Folders and rights
 * are loaded, inserted and updated by key through Dapper.Contrib, while deletes, usage checks and
 * duplicate checks use plain SQL. A right row names a folder plus a person or a role, and carries
 * CanModify and CanDelete flags. The UserHasRight methods grant access when a matching right
 * exists for the person directly or for any role the person holds through tRolePerson.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.WebApp.Repository.AM
{
    public class DocumentFolderRepository : IDocumentFolderRepository
    {
        public DocumentFolder GetFolderById(int id)
        {
            using var scope = ConnectionScope.Get();

            // Dapper.Contrib's Get looks up the row by its key property and returns null when no
            // folder has this id.
            return scope.Connection.Get<DocumentFolder>(id, scope.Transaction);
        }

        public void CreateDocumentFolder(DocumentFolder documentFolder)
        {
            using var scope = ConnectionScope.Get();

            scope.Connection.Insert(documentFolder, scope.Transaction);
        }

        public void UpdateDocumentFolder(DocumentFolder documentFolder)
        {
            using var scope = ConnectionScope.Get();

            scope.Connection.Update(documentFolder, scope.Transaction);
        }

        public void DeleteDocumentFolder(int id)
        {
            using var scope = ConnectionScope.Get();

            // Rights are removed first so that no right row is left referring to a deleted folder.
            // Documents still filed in the folder are not touched here; FolderIsUsed is what
            // reports on those.
            string sql = "DELETE FROM DocumentFolderRight WHERE DocumentFolderId = @id";
            scope.Connection.Execute(sql, new { id }, scope.Transaction);

            sql = "DELETE FROM DocumentFolder WHERE id = @id";
            scope.Connection.Execute(sql, new { id }, scope.Transaction);
        }

        public bool FolderIsUsed(int id)
        {
            using var scope = ConnectionScope.Get();

            // The CASE turns the count into a bit, so ExecuteScalar<bool> maps it directly.
            return scope.Connection.ExecuteScalar<bool>(@"
                    SELECT CAST(CASE WHEN COUNT(*) > 0 THEN 1 ELSE 0 END AS bit)
                    FROM tblDocument WHERE DocumentFolderId = @id", new { id }, scope.Transaction);
        }

        public bool IsFolderNameAlreadyUsed(int id, string name)
        {
            using var scope = ConnectionScope.Get();

            string sql = "SELECT id FROM DocumentFolder WHERE Name = @name";
            // This is true only when a different folder already has the name. For folder 5 named
            // "Reports", (5, "Reports") gives false, while (0, "Reports") for a new folder gives
            // true. When nothing matches the query returns null, which fails the pattern.
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { name }, scope.Transaction) is int i && i != id;
        }

        public DocumentFolderRight GetFolderRightById(int id)
        {
            using var scope = ConnectionScope.Get();

            return scope.Connection.Get<DocumentFolderRight>(id, scope.Transaction);
        }

        public void CreateFolderRight(DocumentFolderRight folderRight)
        {
            using var scope = ConnectionScope.Get();

            scope.Connection.Insert(folderRight, scope.Transaction);
        }

        public void UpdateFolderRight(DocumentFolderRight folderRight)
        {
            using var scope = ConnectionScope.Get();

            scope.Connection.Update(folderRight, scope.Transaction);
        }

        public void DeleteFolderRight(int id)
        {
            using var scope = ConnectionScope.Get();

            string sql = "DELETE FROM DocumentFolderRight WHERE id = @id";
            scope.Connection.Execute(sql, new { id }, scope.Transaction);
        }

        public bool RoleRightExists(int folderRightId, int documentfolderId, int roleId)
        {
            using var scope = ConnectionScope.Get();

            // Same rule as the name check: an existing right for this role and folder counts as a
            // duplicate unless it is the right being edited, identified by folderRightId.
            string sql = "SELECT id FROM DocumentFolderRight WHERE RoleId = @roleId and DocumentFolderId = @documentfolderId";
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { roleId, documentfolderId }, scope.Transaction) is int i && i != folderRightId;
        }

        public bool PersonRightExists(int folderRightId, int documentfolderId, int personId)
        {
            using var scope = ConnectionScope.Get();

            string sql = "SELECT id FROM DocumentFolderRight WHERE PersonId = @personId and DocumentFolderId = @documentfolderId";
            // This is the person counterpart of RoleRightExists. With folderRightId 0, any
            // existing right for this person and folder counts as a duplicate.
            return scope.Connection.QueryFirstOrDefault<int?>(sql, new { personId, documentfolderId }, scope.Transaction) is int i && i != folderRightId;
        }

        public string GetRoleName(int roleId)
        {
            string sql = @"
                    SELECT sRole FROM tRole WHERE iRoleId = @roleId";
            using var scope = ConnectionScope.Get();

            // ExecuteScalar yields null when no role has this id.
            return scope.Connection.ExecuteScalar<string>(sql, new { roleId }, scope.Transaction);
        }

        public string GetPersonName(int personId)
        {
            string sql = @"
                    SELECT sPerson FROM tPerson WHERE iPersonId = @personId";
            using var scope = ConnectionScope.Get();

            return scope.Connection.ExecuteScalar<string>(sql, new { personId }, scope.Transaction);
        }

        public bool UserHasRight(int documentFolderId, int personId)
        {
            // The first branch finds a right granted to the person directly, and the second finds
            // one granted to any role linked to the person in tRolePerson. A match in either
            // branch is enough.
            string sql = @"
					SELECT id FROM DocumentFolderRight WHERE PersonId = @personId and DocumentFolderId = @documentFolderId
                    UNION
                    SELECT id FROM DocumentFolderRight join tRolePerson on tRolePerson.liRolePersonRoleId = DocumentFolderRight.RoleId and tRolePerson.liRolePersonPersonId = @personId where DocumentFolderRight.DocumentFolderId = @documentFolderId
                    ";
            using var scope = ConnectionScope.Get();

            // With no match, QueryFirstOrDefault<int> returns 0, so this check relies on right ids
            // being above zero.
            return scope.Connection.QueryFirstOrDefault<int>(sql, new { documentFolderId, personId }, scope.Transaction) > 0;
        }

        public bool UserHasRightToDelete(int documentFolderId, int personId)
        {
            // Same two branches, but only rights with CanDelete set count, so read access alone
            // does not allow deleting.
            string sql = @"
					SELECT id FROM DocumentFolderRight WHERE PersonId = @personId and DocumentFolderId = @documentFolderId and CanDelete = 1 
                    UNION
                    SELECT id FROM DocumentFolderRight join tRolePerson on tRolePerson.liRolePersonRoleId = DocumentFolderRight.RoleId and tRolePerson.liRolePersonPersonId = @personId 
                    where DocumentFolderRight.DocumentFolderId = @documentFolderId and CanDelete = 1
                    ";
            using var scope = ConnectionScope.Get();

            return scope.Connection.QueryFirstOrDefault<int>(sql, new { documentFolderId, personId }, scope.Transaction) > 0;
        }

        public bool UserHasRightToChange(int documentFolderId, int personId)
        {
            string sql = @"
					SELECT id FROM DocumentFolderRight WHERE PersonId = @personId and DocumentFolderId = @documentFolderId and CanModify = 1 
                    UNION
                    SELECT id FROM DocumentFolderRight join tRolePerson on tRolePerson.liRolePersonRoleId = DocumentFolderRight.RoleId and tRolePerson.liRolePersonPersonId = @personId 
                    where DocumentFolderRight.DocumentFolderId = @documentFolderId and CanModify = 1
                    ";
            using var scope = ConnectionScope.Get();

            return scope.Connection.QueryFirstOrDefault<int>(sql, new { documentFolderId, personId }, scope.Transaction) > 0;
        }

        public bool UserHasRightToReadAnyFolder(int personId)
        {
            // There is no folder filter, so any right the person holds on any folder, directly or
            // through a role, gives true.
            string sql = @"
					SELECT id FROM DocumentFolderRight WHERE PersonId = @personId
                    UNION
                    SELECT id FROM DocumentFolderRight join tRolePerson on tRolePerson.liRolePersonRoleId = DocumentFolderRight.RoleId and tRolePerson.liRolePersonPersonId = @personId
                    ";
            using var scope = ConnectionScope.Get();

            return scope.Connection.QueryFirstOrDefault<int>(sql, new { personId }, scope.Transaction) > 0;
        }

        public bool UserHasRightToChangeAnyFolder(int personId)
        {
            // Works like UserHasRightToReadAnyFolder, but only rights with CanModify set count.
            string sql = @"
					SELECT id FROM DocumentFolderRight WHERE PersonId = @personId and CanModify = 1
                    UNION
                    SELECT id FROM DocumentFolderRight 
                        join tRolePerson on tRolePerson.liRolePersonRoleId = DocumentFolderRight.RoleId and tRolePerson.liRolePersonPersonId = @personId 
                        WHERE CanModify = 1
                    ";
            using var scope = ConnectionScope.Get();

            return scope.Connection.QueryFirstOrDefault<int>(sql, new { personId }, scope.Transaction) > 0;
        }
    }
}
