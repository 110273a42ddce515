/*
 * Loads and describes access rights on sections for editing screens, and suggests the persons and
 * roles that can be added to them. EditRightsModel reads one rights row along with the id of the
 * role flagged as everyone, lists all roles for a picker, and runs a name search over persons and
 * roles. When approvers are asked for without a search text, it returns recent approval starters
 * instead. SectionRightsModel pairs a section id with its rights grid, and ReplaceAllRightsModel
 * picks a default replacement method from whether the section has a parent. Each database call
 * opens its own scope from ConnectionScope.Get() and passes that scope's transaction to the query.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Microsoft.AspNetCore.Mvc.Rendering;
using Dapper;

using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Admin.Rights;
using Mimerex.WebApp.Infrastructure;
using System;

namespace Mimerex.WebApp.Models.Rights
{
    /// <summary>
    /// Inherits the rights row type, so Dapper maps the tsr.* columns onto the base properties and
    /// the computed SectionRightsMemberId column onto this class.
    /// </summary>
    public class EditRightsModel : Mimerex.API.Common.Model.Database.tHdSectionRights
    {
        /// <summary>
        /// Holds the role id when the row has one, otherwise the person id, as computed by the CASE
        /// in GetRight.
        /// </summary>
        public int SectionRightsMemberId { get; set; }

        public string SectionIds { get; set; }
        public string PersonsIds { get; set; }
        public string RolesIds { get; set; }
        /// <summary>
        /// Filled by GetRight only; a model built for id 0 keeps 0 here.
        /// </summary>
        public int RoleEveryone { get; set; }

        public bool IsPerson { get; set; }

        public TypeEnum Type { get; set; }

        public static EditRightsModel GetRight(int id)
        {
            // Id 0 means a new right, so a blank model is returned without touching the database.
            if (id == 0)
            {
                return new EditRightsModel();
            }

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // For example, a row with liHdSectionRightsRoleId 7 gives member id 7 whatever its
                // person id is, while a row with role id null and person id 42 gives 42.
                EditRightsModel editRightsModel = scope.Connection.Query<EditRightsModel>(@"
                    SELECT tsr.*,
case when tsr.liHdSectionRightsRoleId is null then tsr.liHdSectionRightsPersonId else tsr.liHdSectionRightsRoleId end as SectionRightsMemberId 
FROM tHdSectionRights tsr
WHERE tsr.iHdSectionRightsId = @sectionRightsId", new { sectionRightsId = id }, scope.Transaction).SingleOrDefault();

                editRightsModel.RoleEveryone = GetRoleEveryone();

                return editRightsModel;
            }
        }
        /// <summary>
        /// Returns 0 when no role is flagged, because SingleOrDefault yields default(int), and
        /// throws when more than one role is flagged.
        /// </summary>
        public static int GetRoleEveryone()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                int roleEveryone = scope.Connection.Query<int>(@"
                    SELECT iRoleId FROM tRole WHERE bRoleEveryone = 1", new { }, scope.Transaction).SingleOrDefault();

                return roleEveryone;
            }
        }

        /// <summary>
        /// Runs the query again on every get and marks as selected the role whose id equals the
        /// inherited RequesterRoleId; the SQL sets no sort order.
        /// </summary>
        public IEnumerable<SelectListItem> AllRoles
        {
            get
            {
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    IEnumerable<dynamic?> roles = scope.Connection.Query(@"
                        select iRoleId, sRole from tRole
                        ", new { }, scope.Transaction);
                    List<SelectListItem?> items = new List<SelectListItem?>();
                    items.AddRange(roles.Select(role => new SelectListItem()
                    {
                        Selected = RequesterRoleId == role.iRoleId,
                        Value = role.iRoleId.ToString(),
                        Text = role.sRole
                    }));

                    return items;
                }
            }
        }

        public static IEnumerable<object> GetNewSectionMembersComboBoxItems(bool hostAllowed, string pattern = "", bool suggestApprovers = false, bool onlyWithEmails = false)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // A null pattern becomes empty so the LIKE '%' + @pattern + '%' filters match
                // every name instead of none.
                if (pattern == null)
                    pattern = ""; 

                // An approver lookup with no search text shows recent approval starters rather
                // than the whole directory.
                if (suggestApprovers && string.IsNullOrEmpty(pattern))
                    return SuggestLastApprovers();

                return SuggestMembers(hostAllowed, pattern, suggestApprovers, onlyWithEmails);                
            }
        }

        /// <summary>
        /// Both branches of the UNION return the same column names, so callers can treat persons
        /// and roles alike and tell them apart by IsPerson.
        /// </summary>
        private static IEnumerable<object> SuggestMembers(bool hostAllowed, string pattern, bool suggestApprovers, bool onlyWithEmails = false)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // DisplayLine2 prefixes each non-null detail with "; ", cuts the joined text to
                // 300 characters and strips the first two, e.g. department IT plus phone 123 gives
                // "; IT; 123" and then "IT; 123". Names are matched by substring, ignoring case
                // and accents.
                string sql = @"
    select 	
    p.iPersonId as Id,
	p.sPerson as DisplayLine1,
	p.sPersonEmail as PersonEmail,
	p.Email2 as PersonEmail2,
	STUFF(left(isnull(N'; ' + p.sPersonDepartment,N'')
		+ isnull(N'; ' +p.sPersonOffice,'')
		+ isnull(N'; ' +p.sPersonPersonalNumber,N'')
		+ isnull(N'; ' +a.sAccount,N'')
		+ isnull(N'; ' +p.sPersonPhone ,N'')
		+ isnull(N'; ' +p.sPersonMobile,N''),300), 1, 2, '')  DisplayLine2,
    NULL as Description,
    NULL as Tenant,
	convert(bit, 1) as IsPerson,
	p.PersonPortraitHash
from tPerson p
	left join tAccount a on a.iAccountId=p.liAccountId
where p.PersonBehaviorId = 1
	and ((p.bHidden = 0	and p.dPersonRemoved is null and p.bPersonAccountDisabled = 0))
    and sPerson like '%' + @pattern + '%' collate Latin1_General_CI_AI
    [$bPersonGuestAllowed_condition$]
    [$onlyWithEmailsCondition_person$]
UNION
select r.iRoleId Id,
	r.sRole DisplayLine1,
	NULL as PersonEmail,
	NULL as PersonEmail2,
    NULL as DisplayLine2,
	r.sDesc as Description,
	t.[Name] as Tenant,
	convert(bit, 0) as IsPerson,
    NULL as PersonPortraitHash 
From tRole r
    left join AzureAdTenant t on r.AzureAdTenantId = t.id
	where sRole like '%' + @pattern + '%' collate Latin1_General_CI_AI
    [$onlyWithEmailsCondition_group$]
order by DisplayLine1 asc";

                // The placeholders are swapped for fixed SQL text only; the user's pattern always
                // goes in as the @pattern parameter.
                sql = sql.Replace("[$bPersonGuestAllowed_condition$]", hostAllowed ? "" : " and bPersonGuest != 1");
                sql = sql.Replace("[$onlyWithEmailsCondition_person$]", (suggestApprovers || onlyWithEmails) ? " and (p.sPersonEmail is not null or p.Email2 is not null)" : "");
                // A role is kept only if at least one of its members is active, not hidden and has
                // either email address.
                sql = sql.Replace("[$onlyWithEmailsCondition_group$]",
                    (suggestApprovers || onlyWithEmails) ? @" and exists(select 1 from (SELECT distinct liRolePersonPersonId
            FROM tRolePerson RP
            WHERE liRolePersonRoleId = r.iRoleId) s
            JOIN tPerson P ON s.liRolePersonPersonId = P.iPersonId
            AND dPersonRemoved IS NULL
            AND bPersonAccountDisabled = 0
            AND bHidden = 0
            AND(P.sPersonEmail IS NOT NULL OR P.Email2 IS NOT NULL))" :
           "");

                // Take(100) limits the rows handed back to the caller; the SQL itself has no row
                // limit.
                return scope.Connection.Query(sql, new { pattern = pattern }, scope.Transaction).Take(100);
            }
        }

        /// <summary>
        /// Lists persons who started an approval that has items. The current person gets priority 1
        /// and sorts first; everyone else has priority 0 in no set order.
        /// </summary>
        private static IEnumerable<object> SuggestLastApprovers()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string sql = @"
            select p.iPersonId Id,
	            p.sPerson as DisplayLine1,
	            p.sPersonEmail as PersonEmail,
	            p.Email2 as PersonEmail2,
	            STUFF(left(isnull(N'; ' + p.sPersonDepartment,N'')
		            + isnull(N'; ' +p.sPersonOffice,'')
		            + isnull(N'; ' +p.sPersonPersonalNumber,N'')
		            + isnull(N'; ' +a.sAccount,N'')
		            + isnull(N'; ' +p.sPersonPhone ,N'')
		            + isnull(N'; ' +p.sPersonMobile,N''),300), 1, 2, '') DisplayLine2,
	            convert(bit, 1) as IsPerson,
	            p.PersonPortraitHash,
                NULL as Description,
                NULL as Tenant
            from (
            select iPersonId, [priority] from 
            (
            select p.iPersonId,
            case when liHdTicketApprovalStartedPersonId = @currentPersonId then 1 else 0 end as [priority]
            from tHdTicketApprovalItem ai
            join tHdTicketApproval a on ai.liHdTicketApprovalItemHdTicketApprovalId=a.iHdTicketApprovalId
            join tPerson p on a.liHdTicketApprovalStartedPersonId=p.iPersonId
            where bPersonSystem = 0 and bPersonAccountDisabled = 0 and bHidden = 0 and dPersonRemoved is null
            ) a group by iPersonId, [priority] 
            ) lastApprovers
            join tPerson p on lastApprovers.iPersonId=p.iPersonId
            left join tAccount a on p.liAccountId=a.iAccountId
            order by priority desc";

                return scope.Connection.Query(sql, new { currentPersonId=PersonPrincipal.CurrentPersonId}, scope.Transaction).Take(100);
            }
        }
    }

    /// <summary>
    /// SectionName reloads the section through tHdSection.Get on every read.
    /// </summary>
    public class SectionRightsModel
    {
        public int SectionId { get; set; }

        public string SectionName
        {
            get
            {
                return tHdSection.Get(SectionId, true).sHdSection;
            }
        }

        public Sections.SectionRightsGrid grid;

        public SectionRightsModel(int id)
        {
            // The grid is built from the constructor argument, so it does not depend on SectionId
            // being set first.
            grid = new Sections.SectionRightsGrid(id);
            SectionId = id;
        }
    }

    public class ReplaceAllRightsModel
    {
        public int SectionId { get; set; }
        public string SectionsIds { get; set; }
        public string SectionName { get; set; }
        public bool EnableInheritanceChoice { get; set; }

        public int ModelSectionId { get; set; }
        public string ModelSectionName { get; set; }
        public ReplaceMethod ReplaceRights { get; set; }

        /// <summary>
        /// The explicit values start at 1, so a default ReplaceMethod of 0 matches no named member.
        /// </summary>
        public enum ReplaceMethod
        {
            InheritFromParentService = 1,
            OverwriteByRequestersOfService = 2
        }

        /// <summary>
        /// Leaves every property at its default, including ReplaceRights at 0.
        /// </summary>
        public ReplaceAllRightsModel() { }

        public ReplaceAllRightsModel(int sectionId)
        {
            SectionId = sectionId;

            if (SectionId != 0)
            {
                var section = tHdSection.Get(sectionId, true);
                SectionName = section.sHdSection;
                // Only a section with a parent can inherit; a root section gets
                // OverwriteByRequestersOfService as its default instead.
                EnableInheritanceChoice = section.liHdSectionParentHdSectionId != null;
                if (EnableInheritanceChoice)
                {
                    ReplaceRights = ReplaceMethod.InheritFromParentService;
                }
                else
                {
                    ReplaceRights = ReplaceMethod.OverwriteByRequestersOfService;
                }
            }
            else
            {
                // With section id 0, no section is loaded, and inheritance is offered and chosen
                // by default.
                SectionName = "";
                EnableInheritanceChoice = true;
                ReplaceRights = ReplaceMethod.InheritFromParentService;
            }
        }
    }
}
