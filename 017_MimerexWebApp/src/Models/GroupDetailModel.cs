/*
 * Builds a read-only detail view of one tRole row together with data related to that role. Get
 * loads the row and then, within the same connection scope, fills three lists: the help-desk
 * sections reachable through SLA rights, the node and class rights, and the data queries. The data
 * queries are loaded only when the current user is an admin or a settings manager. Members and
 * Rights are not stored. Each read of them runs its query again, keyed by the inherited iRoleId,
 * so repeated access in a view means repeated database trips.
 */
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Nodes;
using Mimerex.WebApp.Models.Users;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models
{
    public class GroupDetailModel : tRole
    {
        public List<string> RequesterOfServices { get; set; }

        public List<DataQueryDetail> DataQuery { get; set; }

        public List<NodesSecurityStrings> NodeSecurity { get; set; }

        public static GroupDetailModel Get(int id)
        {
            using (var scope = Infrastructure.Data.ConnectionScope.Get())
            {
                // Dapper maps columns by name onto the inherited tRole properties. SingleOrDefault
                // yields null when no row has this id and throws if more than one does.
                var model = scope.Connection.Query<GroupDetailModel>(@"select * from tRole where iRoleId = @RoleId", new { RoleId = id }, scope.Transaction).SingleOrDefault();
                // The first branch takes SLA rights granted to the role itself, and the second
                // takes those granted to any role it is a member of through tRoleRole. GROUP BY
                // collapses the UNION ALL duplicates, so each live section name appears once,
                // sorted by name.
                model.RequesterOfServices = scope.Connection.Query<string>(
                @"
SELECT sHdSection
FROM (
	SELECT hds.sHdSection
	FROM tSlaRights slr 
	INNER JOIN tSla sla ON sla.iSlaId=slr.liSlaRightsSlaId 
	INNER JOIN tHdSection hds ON hds.iHdSectionId=slr.liHdSectionId 
	WHERE hds.dHdSectionRemoved IS NULL AND sla.dSlaRemoved IS NULL AND slr.liSlaRightsRoleId = @RoleId 
	
	UNION ALL 
	
	SELECT hds.sHdSection
	FROM tSlaRights slr 
	INNER JOIN tSla sla ON sla.iSlaId=slr.liSlaRightsSlaId 
	INNER JOIN tHdSection hds ON hds.iHdSectionId=slr.liHdSectionId 
	INNER JOIN tRole ro ON ro.iRoleId = slr.liSlaRightsRoleId 
	WHERE hds.dHdSectionRemoved IS NULL AND sla.dSlaRemoved IS NULL 
		AND slr.liSlaRightsRoleId IN (SELECT DISTINCT liRoleRoleRoleId FROM tRoleRole WHERE liRoleRoleMemberRoleId = @RoleId)
) GC 
GROUP BY sHdSection
ORDER BY sHdSection", new { RoleId = id }, scope.Transaction).ToList();

                // ISNULL prefers the class name and falls back to the first dictionary text of the
                // right's all-classes id (a right without a class is one on all classes).
                model.NodeSecurity = scope.Connection.Query<NodesSecurityStrings>(@"
SELECT
	N.txtName AS [NodeName],
    ISNULL(C.txtClass,D.txtText)AS [ClassName]
FROM tblUserNodeRight AS R
	LEFT JOIN vNodeClass AS N ON R.lintNodeId=N.intNodeId
	LEFT JOIN vClass AS C ON R.lintClassId=C.intClassId
	LEFT JOIN tblDict AS D ON D.intDictId = (SELECT MIN(intDictId) FROM tblDict WHERE lintAllClassObjId = ISNULL(R.lintClassId, 0))
WHERE liRoleId=@RoleId order by ClassName, NodeName", new { RoleId = id }, scope.Transaction).ToList();

                // This check looks at the signed-in user, not at the role being shown. When it
                // fails, DataQuery is left null rather than empty.
                if (PermissionToDataQueries)
                {
                    // A query counts when it is granted to this role directly or to a role this
                    // role is a member of. There is no DISTINCT, so a query matched through
                    // several rows comes back once per row.
                    model.DataQuery = scope.Connection.Query<DataQueryDetail>(@"
select DQ.id, DQ.Name
from DataQuery DQ
left join DataQueryPermission DQP on DQ.id = DQP.DataQueryId
left join tRoleRole RR on RR.liRoleRoleRoleId = DQP.RoleId
where RR.liRoleRoleMemberRoleId = @RoleId or DQP.RoleId = @RoleId", new { RoleId = id }, scope.Transaction).ToList();


                }

                return model;
            }
        }

        public static bool PermissionToDataQueries => Infrastructure.PersonPrincipal.CurrentPerson.IsAdmin() || Infrastructure.PersonPrincipal.CurrentPerson.IsSettingsManager();

        public GroupMembers Members
        {
            get
            {
                // Not cached: every access calls GroupMembers.Get, which opens a scope and runs
                // both of its queries.
                return GroupMembers.Get(iRoleId);
            }
        }

        public List<UserRight> Rights
        {
            get
            {
                using (var scope = Infrastructure.Data.ConnectionScope.Get())
                {
                    // This has the same two-branch shape as RequesterOfServices, direct rights
                    // plus rights of parent roles, but without grouping. A section can therefore
                    // appear several times, once per matching rights row, each with its own flag
                    // values.
                    List<UserRight> userRights = scope.Connection.Query<UserRight>(@"SELECT 
hdsr.Solver
,hdsr.MainSolver
,hdsr.Manager
,hdsr.Reader
,hdsr.ExceptionalSolver
,hdsr.TicketReporter
,hds.sHdSection Section
			FROM tHdSectionRights AS hdsr 
			INNER JOIN tHdSection hds ON hds.iHdSectionId=hdsr.liHdSectionRightsHdSectionId  
			WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsRoleId= @roleId
			UNION ALL 
			SELECT 
			hdsr.Solver
,hdsr.MainSolver
,hdsr.Manager
,hdsr.Reader
,hdsr.ExceptionalSolver
,hdsr.TicketReporter
,hds.sHdSection Section
			FROM tHdSectionRights hdsr 
			INNER JOIN tHdSection hds ON hds.iHdSectionId = hdsr.liHdSectionRightsHdSectionId 
			INNER JOIN tRole ro ON ro.iRoleId = hdsr.liHdSectionRightsRoleId 
			LEFT JOIN tRole rr ON rr.iRoleId=hdsr.RequesterRoleId
			WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsRoleId IN (SELECT DISTINCT liRoleRoleRoleId FROM tRoleRole WHERE liRoleRoleMemberRoleId = @roleId)
			", new { roleId = this.iRoleId }, scope.Transaction).ToList();

                    return userRights;
                }
            }
        }
    }
}
