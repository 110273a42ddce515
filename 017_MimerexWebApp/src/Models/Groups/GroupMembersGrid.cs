/*
 * Lists the members of one role: one row for each direct person member and one for each member
 * group, with a checkbox column for selecting rows. Each constructor declares the columns and then
 * loads saved state. The nested select response builds a two-branch SQL union whose aliases are
 * the ColumnIds names, so the declared columns and the query have to change together.
 * OnInitialSelect writes RoleId into the response's additional parameters under "roleId", and the
 * dictionary constructor parses the same key back into RoleId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Web;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using HeaderFlags = Mimerex.WebApp.Models.Grid.ColumnDefinition.EGridListHeaderDataFlag;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Groups;
using Mimerex.WebApp.Infrastructure.Attributes;

namespace Mimerex.WebApp.Models.Groups
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager, SectionAdmin")]
    public class GroupMembersGrid : WebGrid
    {
        public const string PROFILE_NAME = "Hd\\GroupMembersListCtrl";
        public int RoleId { get; private set; }
        public enum ColumnIds
        {
            Empty,
            sRoleMember,
            sPersonLogin,
            cCheckBoxSelect,
            Type,
            Tenant
        };

        public GroupMembersGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }
        public GroupMembersGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            // Requires a "roleId" entry holding an integer. A missing key throws
            // KeyNotFoundException, and text that isn't numeric makes int.Parse throw
            // FormatException.
            RoleId = int.Parse(additionalData["roleId"]);
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }
        public GroupMembersGrid(int roleId) : base(PROFILE_NAME)
        {
            RoleId = roleId;
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_Group_Members_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Written as text under the same key the dictionary constructor reads, so a grid
            // rebuilt from these parameters queries the same role.
            response.AdditionalParameters["roleId"] = RoleId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new GroupMembersSelectResponse(this);
            }
            return new GroupMembersSelectResponse(model, this);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == ColumnIds.sRoleMember.ToString())
            {
                // The last argument separates the two kinds of row, because the group branch of
                // the query selects null for iPersonId. A person row passes its id, name and
                // portrait hash with true; a group row passes null id, the group name, null hash
                // and false.
                return PortraitModel.GetPortraitCellData(rowData["iPersonId"], rowData[ColumnIds.sRoleMember.ToString()], rowData["PersonPortraitHash"], false, rowData["iPersonId"] != null);
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // The ColumnIds names must equal the query aliases. For example, sRoleMember is the
            // alias of p.sPerson in the person branch and of rmember.sRole in the group branch.
            this.AddCheckboxColumn(ColumnIds.cCheckBoxSelect, HeaderFlags.gccfNoFilter | HeaderFlags.gccfAlignCenter | HeaderFlags.gccfPermanentCheckbox);
            this.AddDbColumn(Localization.GroupSlashMember, ColumnIds.sRoleMember, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
            this.AddDbColumn(Localization.Type, ColumnIds.Type, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
            this.AddDbColumn(Localization.LoginName, ColumnIds.sPersonLogin, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);
            this.AddDbColumn(Localization.Tenant, ColumnIds.Tenant, SqlDbType.NVarChar, null, HeaderFlags.gccfSortable | HeaderFlags.gccfAlignLeft);

            // These hold extra row values from the query. Person rows fill iRolePersonId,
            // iPersonId and PersonPortraitHash, while group rows fill iRoleRoleId and leave the
            // others null. TempGUID is a NEWID generated per row on every query run.
            AddDataColumn("iRolePersonId", false);
            AddDataColumn("iPersonId", false);
            AddDataColumn("iRoleRoleId", false);
            AddDataColumn("TempGUID");
            AddDataColumn("PersonPortraitHash", false);
        }

        public override string DefaultSortExpression()
        {
            // Yields "sRoleMember ASC", so persons and groups are sorted together by the displayed
            // member name.
            return $"{ColumnIds.sRoleMember.ToString()} ASC";
        }

        public class GroupMembersSelectResponse : SelectCallbackResponse
        {
            public GroupMembersSelectResponse(GroupMembersGrid grid) : base(grid)
            { }

            public GroupMembersSelectResponse(CallbackModel model, GroupMembersGrid grid) : base(model, grid)
            { }

            #region Protected/Private methods
            protected override void FormatQuery()
            {
                // The first branch takes direct person links only: it skips links with
                // liRolePersonIncludedRoleId set, removed persons and hidden persons. The login
                // falls back to SamAccountName when sPersonLogin is null. The second branch takes
                // member roles from tRoleRole with an empty login. Tenant comes from the person in
                // the first branch and from the member group in the second, and left joins keep
                // rows that have no tenant.
                _query = $@"
                    select
                         NEWID() TempGUID,
                         @PersonTypeText AS Type,
	                     rp.iRolePersonId, 
	                     null as iRoleRoleId, 
	                     r.sRole as sRole, 
	                     p.sPerson as {ColumnIds.sRoleMember.ToString()},
                         p.iPersonId,
                         p.PersonPortraitHash as PersonPortraitHash,
		                 isnull(p.sPersonLogin, p.SamAccountName) as {ColumnIds.sPersonLogin.ToString()},
	                     r.iRoleId as liRoleId, 
	                     rp.liRolePersonPersonId as liRoleMemberPersonId, 
	                     null as liRoleMemberRoleId,
                         t.[Name] as Tenant       
	                from (tRolePerson as rp 
	                     inner join tRole as r on r.iRoleId=rp.liRolePersonRoleId) 
	                     inner join tPerson as p on p.iPersonId=rp.liRolePersonPersonId 
                         left join AzureAdTenant t on p.AzureAdTenantId=t.id
	               where rp.liRolePersonRoleId=@RoleId and rp.liRolePersonIncludedRoleId is null and p.dPersonRemoved is null and p.bHidden=0

	               union 

	               select 
                         NEWID() TempGUID,
                         @GroupTypeText AS Type,
	                     null as iRolePersonId, 
	                     rr.iRoleRoleId, 
	                     r.sRole as sRole, 
	                     rmember.sRole as {ColumnIds.sRoleMember.ToString()}, 
                         null as iPersonId,
                         null as PersonPortraitHash,
		                 '' as {ColumnIds.sPersonLogin.ToString()},
	                     r.iRoleId as liRoleId, 
	                     null  as liRoleMemberPersonId, 
	                     rr.liRoleRoleMemberRoleId as liRoleMemberRoleId,
                         t.[Name] as Tenant
	               from tRoleRole as rr
	                     inner join tRole as r on r.iRoleId=rr.liRoleRoleRoleId
	                     inner join tRole as rmember on rmember.iRoleId=rr.liRoleRoleMemberRoleId
                         left join AzureAdTenant t on rmember.AzureAdTenantId=t.id
	               where rr.liRoleRoleRoleId=@RoleId";

                // The Type labels are bound as parameters and resolved in the default database
                // culture, not the user's culture, so every viewer sees the same text.
                _whereParameters.Add("PersonTypeText", Localization.ResourceManager.GetString("PersonShort", tLocale.GetDefaultDbCultureInfo()), DbType.String);
                _whereParameters.Add("GroupTypeText", Localization.ResourceManager.GetString("Group", tLocale.GetDefaultDbCultureInfo()), DbType.String);
                // The cast holds because both constructors of this response accept only a
                // GroupMembersGrid.
                _whereParameters.Add("RoleId", ((GroupMembersGrid)_grid).RoleId, DbType.Int32);
            }


            #endregion
        }
    }

}
