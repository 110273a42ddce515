/*
 * Manages tSlaRights rows, which link an SLA to a section and to an optional role and person. Each
 * method runs a single Dapper statement in the context scope's transaction. Inserts and updates go
 * through Dapper.Contrib. Deletes can target one id, a set of ids, a section or a role, and
 * Replace delegates to spReplaceSectionSLA.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.SD.Repository
{
    internal class SlaRightsRepository : RepositoryBase, ISlaRightsRepository
    {
        public SlaRightsRepository(IDbContext dbContext) : base(dbContext) { }

        public void Add(tSlaRights model)
        {
            Log.Trace("");
            using var sql = dbContext.GetScope();
            sql.Connection.Insert(model, sql.Transaction);
        }

        public void Delete(int slaRightId)
        {
            Log.Trace("{SlaRightId}", slaRightId);
            using var sql = dbContext.GetScope();
            sql.Connection.Execute("DELETE FROM tSlaRights WHERE iSlaRightsId = @slaRightId;", new { slaRightId }, sql.Transaction);
        }

        public void DeleteByIds(int[] slaRightsIds)
        {
            Log.Trace("{SlaRightsIdsCount}", slaRightsIds?.Length ?? 0);
            using var sql = dbContext.GetScope();
            // Dapper expands the array into an IN list. The log records only its length, using 0
            // for a null array.
            sql.Connection.Execute("DELETE FROM tSlaRights WHERE iSlaRightsId in @slaRightsIds", new { slaRightsIds }, sql.Transaction);
        }

        public void DeleteBySectionId(int sectionId)
        {
            Log.Trace("{SectionId}", sectionId);
            using var sql = dbContext.GetScope();
            sql.Connection.Execute("DELETE FROM tSlaRights WHERE liHdSectionId = @id;", new { id = sectionId }, sql.Transaction);
        }

        public void DeleteByRoleId(int roleId)
        {
            Log.Trace("{RoleId}", roleId);
            using var sql = dbContext.GetScope();
            sql.Connection.Execute("DELETE FROM tSlaRights WHERE liSlaRightsRoleId = @id;", new { id = roleId }, sql.Transaction);
        }

        public bool Exists(int? id)
        {
            Log.Trace("{Id}", id);
            // A null id returns false at once, without querying the database.
            if (!id.HasValue)
                return false;

            using var sql = dbContext.GetScope();
            // The query yields 1 when the row exists, and with no row QueryFirstOrDefault returns
            // the default false.
            return sql.Connection.QueryFirstOrDefault<bool>("select TOP 1 1 from tSlaRights where iSlaRightsId = @id", new { id = id }, sql.Transaction);
        }

        public bool SameExists(int sectionId, int slaId, int? personId, int? groupId)
        {
            Log.Trace("{SectionId} {SlaId} {PersonId} {GroupId}", sectionId, slaId, personId, groupId);
            using var sql = dbContext.GetScope();
            // A NULL role or person column in tSlaRights acts as a wildcard that matches any group
            // or person. A null groupId makes the comparison with @groupId never true in SQL, so
            // only rows with a NULL role match. For example, sectionId 5, slaId 2 and groupId null
            // find only those rights of section 5 and SLA 2 whose role is NULL.
            return sql.Connection.QueryFirstOrDefault<bool>("select * from tSlaRights where liHdSectionId = @sectionId and liSlaRightsSlaId = @slaId and (liSlaRightsRoleId = @groupId or liSlaRightsRoleId is null) and (liSlaRightsPersonId = @personId or liSlaRightsPersonId is null)",
                new { sectionId = sectionId, slaId = slaId, groupId = groupId, personId = personId }, sql.Transaction);
        }

        public tSlaRights GetById(int id)
        {
            Log.Trace("{Id}", id);
            using var sql = dbContext.GetScope();
            // QueryFirst throws when no row has this id.
            return sql.Connection.QueryFirst<tSlaRights>("select * from tSlaRights where iSlaRightsId = @id", new { id = id }, sql.Transaction);
        }

        public IEnumerable<tSlaRights> GetBySectionId(int id)
        {
            Log.Trace("{Id}", id);
            using var sql = dbContext.GetScope();
            // Returns every rights row of the section, and the result is empty when there are
            // none.
            return sql.Connection.Query<tSlaRights>("select * from tSlaRights where liHdSectionId = @id", new { id = id }, sql.Transaction);
        }

        public void Replace(int sectionId, int sectionReplaceWithId)
        {
            Log.Trace("{SectionId} {SectionReplaceWithId}", sectionId, sectionReplaceWithId);
            using var sql = dbContext.GetScope();
            // The whole replacement is done by spReplaceSectionSLA from the two section ids.
            sql.Connection.Execute("exec spReplaceSectionSLA @sectionId, @sectionReplaceWithId;", new { sectionId, sectionReplaceWithId }, sql.Transaction);
        }

        public void Update(tSlaRights model)
        {
            Log.Trace("");
            using var sql = dbContext.GetScope();
            sql.Connection.Update(model, sql.Transaction);
        }
    }
}
