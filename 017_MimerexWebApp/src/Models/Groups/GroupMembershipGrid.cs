/*
 * Defines an admin grid that lists the groups (tRole rows) linked either to one role or to one
 * user, chosen by which id is set. Each constructor stores the ids, declares the columns and then
 * calls LoadState. On the first select, OnInitialSelect copies both ids into the response's
 * parameters. GetSelectCallbackResponse builds a GroupMembershipSelectResponse whose FormatQuery
 * casts back to this grid to read RoleId and UserId. Both SQL branches return the same column
 * aliases, so one column set serves either mode.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Resources;
using System.Data;

namespace Mimerex.WebApp.Models.Groups
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager")]
    public class GroupMembershipGrid : WebGrid
    {
        public const string PROFILE_NAME = "Hd\\RoleMemberListCtrl";
        /// <summary>
        /// A nonzero RoleId makes FormatQuery list roles linked to this role through tRoleRole, and
        /// UserId is then ignored. Zero switches to the tRolePerson query for UserId.
        /// </summary>
        public int RoleId { get; private set; }
        public int UserId { get; private set; }

        #region Ctor

        /// <summary>
        /// Both ids stay 0 here, so FormatQuery takes the user branch with UserId 0.
        /// </summary>
        public GroupMembershipGrid()
            : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();
            LoadState();
        }

        public GroupMembershipGrid(Dictionary<string, string> additionalData)
            : base(PROFILE_NAME)
        {
            // int.Parse throws KeyNotFoundException when "roleId" or "userId" is absent and
            // FormatException when a value is not an integer, so the caller must supply both keys.
            RoleId = int.Parse(additionalData["roleId"]);
            UserId = int.Parse(additionalData["userId"]);
            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();
            LoadState();
        }

        public GroupMembershipGrid(int roleId, int userId)
            : base(PROFILE_NAME)
        {
            RoleId = roleId;
            UserId = userId;
            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();
            LoadState();
        }



        #endregion
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_Group_Membership_StateString;
        }

        /// <summary>
        /// These keys are the ones the dictionary constructor reads back. A grid rebuilt from these
        /// parameters therefore gets the same RoleId and UserId.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["roleId"] = RoleId.ToString();
            response.AdditionalParameters["userId"] = UserId.ToString();
        }

        /// <summary>
        /// A null model uses the grid-only base constructor. Otherwise the callback model is passed
        /// on along with this grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new GroupMembershipSelectResponse(this);

            return new GroupMembershipSelectResponse(model, this);
        }

        public class GroupMembershipSelectResponse : SelectCallbackResponse
        {
            public GroupMembershipSelectResponse(GroupMembershipGrid grid) : base(grid) { }
            public GroupMembershipSelectResponse(CallbackModel model, GroupMembershipGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // _grid is the grid given to the constructor, which is always a
                // GroupMembershipGrid through GetSelectCallbackResponse, so the cast holds.
                if (((GroupMembershipGrid)_grid).RoleId != 0)
                {
                    // This branch finds tRoleRole rows whose member column equals @RoleId and
                    // joins tRole on liRoleRoleRoleId, so each row is a role that has this role as
                    // a member. iPersonId is fixed to 0 so the column set matches the user branch.
                    _query = @"
select 
    0 as iPersonId,
    rr.iRoleRoleId, 
    r.iRoleId as liRoleId, 
    r.sRole,
    r.sDesc,
    r.AdPath,
    r.AdDistributionGroup,
    r.sRoleAdGuid,
    r.DistributionEmail,
    r.LastImport,
    r.AdCreated,
    t.[Name] as Tenant
from tRoleRole as rr
inner join tRole as r on r.iRoleId=rr.liRoleRoleRoleId
left join AzureAdTenant t on r.AzureAdTenantId = t.id
where rr.liRoleRoleMemberRoleId=@RoleId";
                    _whereParameters.Add("RoleId", ((GroupMembershipGrid)_grid).RoleId, DbType.Int32);
                }
                else
                {
                    // iRolePersonId is aliased as iRoleRoleId and @UserId is echoed as iPersonId,
                    // so the rows fit the same data columns as the role branch. Only rows whose
                    // liRolePersonIncludedRoleId is null are kept.
                    _query = @"
select
    @UserId as iPersonId,
    rp.iRolePersonId as iRoleRoleId, 
    r.iRoleId as liRoleId, 
    r.sRole,
    r.sDesc,
    r.AdPath,
    r.AdDistributionGroup,
    r.sRoleAdGuid,
    r.DistributionEmail,
    r.LastImport,
    r.AdCreated,
    t.[Name] as Tenant
from tRolePerson as rp 
inner join tRole as r on r.iRoleId=rp.liRolePersonRoleId 
left join AzureAdTenant t on r.AzureAdTenantId = t.id
where rp.liRolePersonPersonId=@UserId and rp.liRolePersonIncludedRoleId is null";
                    // The value is bound as an Int32 parameter rather than placed into the SQL
                    // text.
                    _whereParameters.Add("UserId", ((GroupMembershipGrid)_grid).UserId, DbType.Int32);
                }
            }
        }

        /// <summary>
        /// Only the sRole cell gets custom parameters, built from the role name for the
        /// PortraitCell view declared on that column. Every other column falls back to the base
        /// grid.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sRole")
                return PortraitModel.GetPortraitCellData(null, rowData["sRole"]);

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Member names match column aliases in the queries, such as sRole and Tenant.
        /// </summary>
        public enum ColumnIds
        {
            sIcon,
            sRole,
            sDesc,
            AdPath,
            AdDistributionGroup,
            sRoleAdGuid,
            DistributionEmail,
            LastImport,
            AdCreated,
            cCheckBoxSelect,
            Tenant,
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect,
                EGridListHeaderDataFlag.gccfNoFilter
                | EGridListHeaderDataFlag.gccfAlignCenter
                | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            AddDbColumn(Localization.Group, ColumnIds.sRole, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml",
                EGridListHeaderDataFlag.gccfSortable
                | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.Description, ColumnIds.sDesc,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.ADPath, ColumnIds.AdPath,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.AdDistributionGroup, ColumnIds.AdDistributionGroup,
                SqlDbType.Bit, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.AdGuid, ColumnIds.sRoleAdGuid,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.EmailOfDistributionGroup, ColumnIds.DistributionEmail,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            AddDbColumn(Localization.LastImportedFromAD, ColumnIds.LastImport,
                SqlDbType.DateTime, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignRight
            );

            AddDbColumn(Localization.ADCreated, ColumnIds.AdCreated,
                SqlDbType.DateTime, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignRight
            );

            AddDbColumn(Localization.Tenant, ColumnIds.Tenant,
                SqlDbType.NVarChar, null,
                    EGridListHeaderDataFlag.gccfSortable
                    | EGridListHeaderDataFlag.gccfAlignLeft
            );

            // These three columns come from aliases in both queries (liRoleId, iRoleRoleId,
            // iPersonId), so each row carries the ids whichever branch produced it.
            AddDataColumn("liRoleId");
            AddDataColumn("iRoleRoleId", true);
            AddDataColumn("iPersonId");
        }

        public override string DefaultSortExpression()
        {
            return @"sRole ASC";
        }
    }
}
