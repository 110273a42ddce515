/*
 * Models for the users pages: a grid wrapper, a detail view of one person, and small data holders
 * for rights, workload and role checkboxes. UserDetailsModel.Get reads the person row with its
 * account name. It then fills the role, service, node-right and data-query lists with further
 * queries on the same connection scope and transaction. When no row matches, it returns a
 * placeholder record instead. The Rights property is not filled by Get; it queries the database
 * each time it is read, using the model's iPersonId.
 */
using Mimerex.Context;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Admin.DataQueries;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Metadata;
using Mimerex.WebApp.Resources;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Mimerex.WebApp.Models.Users
{
    /// <summary>
    /// Wraps a single UsersGrid, which the constructor creates, so the grid starts non-null.
    /// </summary>
    public class UsersModel
    {
        public UsersGrid grid;

        public UsersModel()
        {
            grid = new UsersGrid();
        }
    }

    /// <summary>
    /// Adds the account name and the person's role, service, node and data-query lists to the
    /// tPerson columns.
    /// </summary>
    public class UserDetailsModel : tPerson
    {
        public UserDetailsModel() { }

        /// <summary>
        /// Filled by Get from a left join on tAccount, so it is null when the person's liAccountId
        /// matches no account.
        /// </summary>
        [DisplayFieldsProperty]
        [Display(Name = "Organization", ResourceType = typeof(Mimerex.WebApp.Resources.Localization))]
        public string sAccount { get; set; }

        /// <summary>
        /// Nothing is cached: every read opens a connection scope and runs the query again, so
        /// reading it twice costs two round trips. It depends on iPersonId being set before the
        /// read.
        /// </summary>
        public List<UserRight> Rights
        {
            get
            {
                using (var scope = ConnectionScope.Get())
                {
                    // The empty list is replaced by the query result right away.
                    List<UserRight> allRights = new List<UserRight>();

                    // UNION ALL keeps duplicates, so a section granted both directly and through a
                    // role, or through two roles, appears more than once. The role half inner joins
                    // the role and left joins the requester role, so a right with no requester
                    // role is still kept.
                    allRights = scope.Connection.Query<UserRight>(@"
                    SELECT 
                        hdsr.Solver,
                        hdsr.MainSolver,
                        hdsr.Manager,
                        hdsr.Reader,
                        hdsr.ExceptionalSolver,
                        hdsr.TicketReporter,
                        hds.sHdSection Section
			        FROM tHdSectionRights AS hdsr
			        INNER JOIN tHdSection hds ON hds.iHdSectionId = hdsr.liHdSectionRightsHdSectionId 
			        WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsPersonId = @iPersonId
			        
                    UNION ALL
			        
                    SELECT 
                        hdsr.Solver,
                        hdsr.MainSolver,
                        hdsr.Manager,
                        hdsr.Reader,
                        hdsr.ExceptionalSolver,
                        hdsr.TicketReporter,
                        hds.sHdSection Section
			        FROM tHdSectionRights hdsr 
			        INNER JOIN tHdSection hds ON hds.iHdSectionId = hdsr.liHdSectionRightsHdSectionId 
			        INNER JOIN tRole ro ON ro.iRoleId = hdsr.liHdSectionRightsRoleId  
			        LEFT JOIN tRole rr ON rr.iRoleId = hdsr.RequesterRoleId 
			        WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsRoleId IN (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @iPersonId)", new
			        {
				        iPersonId
			        }, scope.Transaction).ToList();
                    return allRights;
                }
            }
        }

        /// <summary>
        /// Only Get fills this list and the three that follow; an instance built any other way
        /// leaves them null.
        /// </summary>
        public List<string> Membership { get; set; }
        public List<string> RequesterOfServices { get; set; }
        public List<Nodes.NodesSecurityStrings> NodeSecurity { get; set; }
        /// <summary>
        /// For a person who exists, Get sets this only when
        /// GroupDetailModel.PermissionToDataQueries is true. Otherwise it stays null, while the
        /// missing-record placeholder gets an empty list.
        /// </summary>
        public List<DataQueryDetail> DataQuery { get; set; }


        /// <summary>
        /// Runs every query inside one ConnectionScope and passes its Transaction along, so all the
        /// lists read from the same scope.
        /// </summary>
        public static UserDetailsModel Get(int personId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // The left join keeps a person who has no account. SingleOrDefault gives null when
                // no row matches, and throws if more than one row matches.
                var model = scope.Connection.Query<UserDetailsModel>(@"
                SELECT 
                t1.iPersonId,
                t1.sPerson,
                t1.sPersonLogin,
                t1.SamAccountName,
                t1.sPersonEmail,
                t1.sPersonMobile,
                t1.bHidden,
                t1.dPersonRemoved,
                t1.PersonPortraitHash,
                t1.PersonBehaviorId,
                t1.sPersonWorkPosition,
                t1.sPersonDepartment,
                t1.App,
                t1.AzureAdObjectId,
                t1.AadAppClientId,
                t1.AadAppTenantId,
                t1.sPersonAdGuid,
                sAccount FROM tPerson as t1
                LEFT JOIN tAccount ON t1.liAccountId = tAccount.iAccountId 
                WHERE t1.iPersonId = @personId", new { personId }, scope.Transaction).SingleOrDefault();

                // A missing id does not give null: it gives a record whose name is the localized
                // "record does not exist" text and whose lists are all empty.
                if (model == null)
                {
                    UserDetailsModel justReturn = new UserDetailsModel() { sPerson = Localization.RecordDoesNotExist, Membership = new List<string>(), RequesterOfServices = new List<string>(), NodeSecurity = new List<Nodes.NodesSecurityStrings>(), DataQuery = new List<DataQueryDetail>() };
                    return justReturn;
                }

                // Lists only roles held directly. Rows with liRolePersonIncludedRoleId set are
                // skipped, and the list has no set order.
                model.Membership = scope.Connection.Query<string>(@"
                select
                    r.sRole
                from tRolePerson as rp 
                    inner join tRole as r on r.iRoleId = rp.liRolePersonRoleId 
                where rp.liRolePersonPersonId = @personId and rp.liRolePersonIncludedRoleId is null", new { personId }, scope.Transaction).ToList();

                // Combines SLA rights granted to the person and those granted through their roles.
                // GROUP BY then collapses repeats, so a section reached directly and through two
                // roles appears once, sorted by name. The list is empty when the service-desk part
                // is not activated.
                model.RequesterOfServices = Infrastructure.ActivationHelper.IsSdActivated ? scope.Connection.Query<string>(@"
                SELECT sHdSection
                FROM (
                    SELECT hds.sHdSection
                    FROM tSla sla
                    INNER JOIN tSlaRights slr on slr.liSlaRightsSlaId=sla.iSlaId
                    INNER JOIN tHdSection hds on hds.SlaRightsSectionId = slr.liHdSectionId
                    WHERE hds.dHdSectionRemoved IS NULL AND sla.dSlaRemoved IS NULL AND slr.liSlaRightsPersonId = @personId 
	 
                    UNION ALL
	 
                    SELECT hds.sHdSection
                    FROM tSla sla
                    INNER JOIN tSlaRights slr on slr.liSlaRightsSlaId=sla.iSlaId
                    INNER JOIN tHdSection hds on hds.SlaRightsSectionId = slr.liHdSectionId
                    INNER JOIN tRole ro ON ro.iRoleId = slr.liSlaRightsRoleId 
                    WHERE hds.dHdSectionRemoved IS NULL AND sla.dSlaRemoved IS NULL 
	                    AND slr.liSlaRightsRoleId IN (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @personId)
                ) GC  
                GROUP BY sHdSection
                ORDER BY sHdSection", new { personId }, scope.Transaction).ToList() : new List<string>();

                // tblDict gives the first text of the right's all-classes id (a right without a
                // class is one on all classes). Its text is used only when the right's class has
                // no name. When the asset part is not activated, the list is empty.
                model.NodeSecurity = Infrastructure.ActivationHelper.IsAmActivated ? scope.Connection.Query<Nodes.NodesSecurityStrings>(@"
                SELECT
	                N.txtName AS [NodeName],
                    ISNULL(C.txtClass,D.txtText)AS [ClassName]
                FROM tblUserNodeRight AS R
	                LEFT JOIN vNodeClass AS N ON R.lintNodeId=N.intNodeId
	                LEFT JOIN vClass AS C ON R.lintClassId=C.intClassId
	                LEFT JOIN tblDict AS D ON D.intDictId = (SELECT MIN(intDictId) FROM tblDict WHERE lintAllClassObjId = ISNULL(R.lintClassId, 0))
                WHERE liPersonId=@personId order by ClassName, NodeName", new { personId }, scope.Transaction).ToList() : new List<Nodes.NodesSecurityStrings>();

                // Without this permission the query is not run, and DataQuery keeps the null noted
                // on its property.
                if (GroupDetailModel.PermissionToDataQueries)
                {
                    // A query counts when it is granted to the person directly or to any role the
                    // person is in. DISTINCT collapses one query reached through several grants
                    // into one row.
                    model.DataQuery = scope.Connection.Query<DataQueryDetail>(@"
                    select distinct DQ.id, DQ.Name
                    from DataQuery DQ
                    left join DataQueryPermission DQP on DQ.id = DQP.DataQueryId
                    left join tRolePerson RP on RP.liRolePersonRoleId = DQP.RoleId
                    where DQP.PersonId = @personId or RP.liRolePersonPersonId = @personId", new { personId }, scope.Transaction).ToList();
                }

                return model;
            }
        }
    }

    /// <summary>
    /// Rows from the Rights query, matched to columns by name, with the section name aliased as
    /// Section. A section can occur in more than one row.
    /// </summary>
    public class UserRight
    {
        public string Section { get; set; }

        public bool Solver { get; set; }
        public bool MainSolver { get; set; }
        public bool Manager { get; set; }
        public bool Reader { get; set; }
        public bool ExceptionalSolver { get; set; } // Mimoradný riešiteľ
        public bool TicketReporter { get; set; } // Zadávateľ tiketu
    }

    /// <summary>
    /// Plain holder for a workload range; either date may be null.
    /// </summary>
    public class WorkLoadPreview
    {
        public DateTime? dStart { get; set; }
        public DateTime? dEnd { get; set; }
        public int HoursPerDay { get; set; }

    }

    /// <summary>
    /// One role checkbox on the user edit form. The parameterless constructor allows binding, and
    /// the other constructor sets all three values.
    /// </summary>
    public class EditUserCheckBoxList
    {
        public EditUserCheckBoxList() { }

        /// <summary>
        /// Parameters share the property names, so this. is needed to assign the properties and not
        /// the parameters.
        /// </summary>
        public EditUserCheckBoxList(int iRoleId, string sRole, bool isChecked)
        {
            this.iRoleId = iRoleId;
            this.sRole = sRole;
            this.isChecked = isChecked;
        }

        public int iRoleId { get; set; }

        public string sRole { get; set; }

        public bool isChecked { get; set; }
    }
}
