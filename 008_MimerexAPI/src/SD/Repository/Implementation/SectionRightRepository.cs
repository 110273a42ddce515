/*
 * Reads and writes rows of the tHdSectionRights table with Dapper, along with two stored
 * procedures that replace a section's rights and refresh a rights cache. Every method opens its
 * own scope from the injected context and passes the scope's transaction to each command, so the
 * statement runs inside whatever transaction that scope carries. Methods take plain ids and need
 * no set order of calls. Rights rows can be looked up and deleted by the row id, the section, the
 * role or the requester role.
 */
namespace Mimerex.API.SD.Repository.Implementation;

using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Implementation;
using Mimerex.Context.DB;
using System.Data;

using static Log;

internal class SectionRightRepository : RepositoryBase, ISectionRightRepository
{
    public SectionRightRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public void Add(tHdSectionRights model)
    {
        Trace();

        using var scope = dbContext.GetScope();
        scope.Connection.Insert(model, scope.Transaction);
    }

    public void Delete(int rightId)
    {
        Trace("{RightId}", rightId);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE iHdSectionRightsId = @rightId;", new { rightId }, scope.Transaction);
    }

    public void DeleteByIds(int[] rightIds)
    {
        Trace("{RightIdsCount}", rightIds?.Length ?? 0);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE iHdSectionRightsId in @rightIds", new { rightIds }, scope.Transaction);
    }

    public void DeleteBySectionId(int sectionId)
    {
        Trace("{SectionId}", sectionId);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE liHdSectionRightsHdSectionId = @id;", new { id = sectionId }, scope.Transaction);
    }

    public void DeleteByRoleId(int roleId)
    {
        Trace("{RoleId}", roleId);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE liHdSectionRightsRoleId = @id;", new { id = roleId }, scope.Transaction);
    }

    public void DeleteByRequesterRoleId(int requesterRoleId)
    {
        Trace("{RequesterRoleId}", requesterRoleId);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("DELETE FROM tHdSectionRights WHERE RequesterRoleId = @id;", new { id = requesterRoleId }, scope.Transaction);
    }

    public bool Exists(int? id)
    {
        Trace("{Id}", id);

        var result = false;

        // A null id returns false without querying the database.
        if (id != null)
        {
            using var scope = dbContext.GetScope();

            // "TOP 1 1" yields the value 1 when at least one row matches and no row otherwise, so
            // a missing id reads as null and compares unequal to 1.
            var value = scope.Connection.QuerySingleOrDefault<int?>("select TOP 1 1 from tHdSectionRights where iHdSectionRightsId = @id", new { id = id }, scope.Transaction);

            result = value == 1;
        }

        return result;
    }

    public tHdSectionRights? GetById(int id)
    {
        Trace("{Id}", id);

        using var scope = dbContext.GetScope();
        // QuerySingleOrDefault returns null when no row matches and throws if more than one does.
        return scope.Connection.QuerySingleOrDefault<tHdSectionRights?>("select * from tHdSectionRights where iHdSectionRightsId = @id", new { id }, scope.Transaction);
    }

    public IEnumerable<tHdSectionRights> GetBySectionId(int id)
    {
        Trace("{Id}", id);

        using var scope = dbContext.GetScope();
        // Dapper's Query buffers rows into a list by default, so the results stay usable after the
        // scope is disposed on return.
        return scope.Connection.Query<tHdSectionRights>("select * from tHdSectionRights where liHdSectionRightsHdSectionId = @id", new { id }, scope.Transaction);
    }

    public void Replace(int sectionId, int sectionReplaceWithId)
    {
        Trace("{SectionId} {SectionReplaceWithId}", sectionId, sectionReplaceWithId);

        using var scope = dbContext.GetScope();
        scope.Connection.Execute("exec spReplaceSectionRights @sectionId, @sectionReplaceWithId;", new { sectionId, sectionReplaceWithId }, scope.Transaction);
    }

    public void Update(tHdSectionRights model)
    {
        Trace();

        using var scope = dbContext.GetScope();
        scope.Connection.Update(model, scope.Transaction);
    }

    public void UpdateSectionRightsCache()
    {
        Trace();

        using var scope = dbContext.GetScope();

        // The procedure is called by name with no parameters, and the null timeout leaves the
        // connection's default in place.
        scope.Connection.Execute("spUpdateHdSectionRightsCache", null, scope.Transaction, null, CommandType.StoredProcedure);
    }

    public bool IsSolverGroup(int groupId, int serviceId)
    {
        Trace("{GroupId} {ServiceId}", groupId, serviceId);

        using var scope = dbContext.GetScope();
        // The scalar is null when no rights row links this role to this section with SolverGroup
        // set to 1, and the null-coalescing fallback turns that into false.
        return scope.Connection.ExecuteScalar<bool?>(@"select 1 from
                        tRole r
                        join tHdSectionRights sr on sr.liHdSectionRightsRoleId=r.iRoleId
                        where r.iRoleId=@groupId and sr.liHdSectionRightsHdSectionId=@serviceId and sr.SolverGroup=1", new { groupId, serviceId }, scope.Transaction) ?? false;
    }
}
