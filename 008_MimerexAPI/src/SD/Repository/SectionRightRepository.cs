/*
 * Reads and writes tHdSectionRights rows, which tie a section to a role and a requester role,
 * using Dapper and Dapper.Contrib. Each method opens its own scope from the injected database
 * context, runs one command on the scope's connection with the scope's transaction, and disposes
 * the scope when it returns. No call order between methods is required, and whether several calls
 * share one transaction depends on how the context hands out scopes. Besides row operations, it
 * runs two stored procedures and answers whether a role is a solver group for a section.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository
{
    internal class SectionRightRepository : RepositoryBase, ISectionRightRepository
    {
        public SectionRightRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        public void Add(tHdSectionRights model)
        {
            Log.Trace($"");
            // Dapper.Contrib builds the INSERT from the model's mapped properties, under the
            // scope's transaction.
            using (var scope = dbContext.GetScope())
                scope.Connection.Insert(model, scope.Transaction);
        }

        public void Delete(int rightId)
        {
            // Doubled braces in the interpolated string produce the literal template {RightId}, so
            // the logger gets a named placeholder filled from rightId rather than a preformatted
            // message.
            Log.Trace($"{{RightId}}", rightId);
            using (var scope = dbContext.GetScope())
                scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE iHdSectionRightsId = @rightId;",
                    new { rightId },
                    scope.Transaction);
        }

        /// <summary>
        /// Deletes rights by their IDs
        /// </summary>
        /// <param name="rightIds"></param>
        public void DeleteByIds(int[] rightIds)
        {
            // A null array is logged as a count of 0 instead of throwing here.
            Log.Trace($"{{RightIdsCount}}", rightIds?.Length ?? 0);
            // Dapper expands the array after IN into one parameter per element, so ids {3, 7}
            // become a two-item list.
            using (var scope = dbContext.GetScope())
                scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE iHdSectionRightsId in @rightIds",
                    new { rightIds },
                    scope.Transaction);
        }

        /// <summary>
        /// Deletes rights by section ID
        /// </summary>
        /// <param name="sectionId">Section ID</param>
        public void DeleteBySectionId(int sectionId)
        {
            Log.Trace($"{{SectionId}}", sectionId);
            // Removes every right of the section in one statement; a section with no rights
            // changes nothing and raises no error.
            using (var scope = dbContext.GetScope())
                scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE liHdSectionRightsHdSectionId = @id;",
                    new { id = sectionId },
                    scope.Transaction);
        }

        /// <summary>
        /// Deletes rights by role ID
        /// </summary>
        /// <param name="roleId">Role ID</param>
        public void DeleteByRoleId(int roleId)
        {
            Log.Trace($"{{RoleId}}", roleId);
            using (var scope = dbContext.GetScope())
                scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE liHdSectionRightsRoleId = @id;",
                    new { id = roleId },
                    scope.Transaction);
        }

        /// <summary>
        /// Deletes rights by requester role ID
        /// </summary>
        /// <param name="requesterRoleId">Requester role ID</param>
        public void DeleteByRequesterRoleId(int requesterRoleId)
        {
            Log.Trace($"{{RequesterRoleId}}", requesterRoleId);
            // Filters on RequesterRoleId, not the role column used by DeleteByRoleId.
            using (var scope = dbContext.GetScope())
                scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE RequesterRoleId = @id;",
                    new { id = requesterRoleId },
                    scope.Transaction);
        }

        public bool Exists(int? id)
        {
            Log.Trace($"{{Id}}", id);
            // A null id returns false without opening a scope or touching the database.
            if (id is null) return false;
            // A match yields 1; no match yields no row, which QuerySingleOrDefault maps to null,
            // so the comparison gives false.
            using (var scope = dbContext.GetScope())
                return scope.Connection.QuerySingleOrDefault<int?>("select TOP 1 1 from tHdSectionRights where iHdSectionRightsId = @id", new { id }, scope.Transaction) == 1;
        }

        /// <summary>
        /// Retrieves section right by id
        /// </summary>
        /// <param name="id">Database ID</param>
        public tHdSectionRights GetById(int id)
        {
            Log.Trace($"{{Id}}", id);
            // Returns null when no row has this id; QuerySingleOrDefault throws if more than one
            // row matches.
            using (var scope = dbContext.GetScope())
                return scope.Connection.QuerySingleOrDefault<tHdSectionRights>("select * from tHdSectionRights where iHdSectionRightsId = @id", new { id }, scope.Transaction);
        }

        /// <summary>
        /// Retrieves section rights by section id
        /// </summary>
        /// <param name="id">Section ID</param>
        public IEnumerable<tHdSectionRights> GetBySectionId(int id)
        {
            Log.Trace($"{{Id}}", id);
            // Dapper buffers Query results by default, so rows are read before the scope is
            // disposed; an unknown section gives an empty sequence.
            using (var scope = dbContext.GetScope())
                return scope.Connection.Query<tHdSectionRights>("select * from tHdSectionRights where liHdSectionRightsHdSectionId = @id", new { id }, scope.Transaction);
        }

        public void Replace(int sectionId, int sectionReplaceWithId)
        {
            Log.Trace($"{{SectionId}} {{SectionReplaceWithId}}", sectionId, sectionReplaceWithId);
            // Runs spReplaceSectionRights as a text command with both section ids passed by name;
            // what it changes is decided in the procedure.
            using (var scope = dbContext.GetScope())
                scope.Connection.Execute($"exec spReplaceSectionRights @sectionId, @sectionReplaceWithId;", new { sectionId, sectionReplaceWithId }, scope.Transaction);
        }

        public void Update(tHdSectionRights model)
        {
            Log.Trace($"");
            // Dapper.Contrib updates the row matched by the model's key property.
            using (var scope = dbContext.GetScope())
                scope.Connection.Update(model, scope.Transaction);
        }

        public void UpdateSectionRightsCache()
        {
            Log.Trace($"");
            // The using declaration keeps the scope open until the method ends, covering the
            // procedure call.
            using var scope = dbContext.GetScope();
            // CommandType.StoredProcedure lets the bare name run as a procedure call; no
            // parameters are sent.
            scope.Connection.Execute("spUpdateHdSectionRightsCache", transaction: scope.Transaction, commandType: System.Data.CommandType.StoredProcedure);
        }

        /// <summary>
        /// Checks if group is member of section as solver group
        /// </summary>
        /// <param name="groupId">Group identifier</param>
        /// <param name="serviceId">Service identifier</param>
        public bool IsSolverGroup(int groupId, int serviceId)
        {
            Log.Trace($"{{GroupId}} {{ServiceId}}", groupId, serviceId);
            // The join needs a rights row for this role with SolverGroup=1, and serviceId is
            // matched against the section id column; select 1 converts to true, while no row makes
            // ExecuteScalar return null, mapped to false.
            using (var scope = dbContext.GetScope())
                return scope.Connection.ExecuteScalar<bool?>(@"select 1 from
                        tRole r
                        join tHdSectionRights sr on sr.liHdSectionRightsRoleId=r.iRoleId
                        where r.iRoleId=@groupId and sr.liHdSectionRightsHdSectionId=@serviceId and sr.SolverGroup=1",
                    new { groupId, serviceId },
                    scope.Transaction) ?? false;
        }
    }
}
