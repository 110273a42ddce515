/*
 * Defines an admin grid that lists every group in tRole, with the name of its Azure AD tenant, and
 * asks for a total item count. The constructor declares the columns and then calls LoadState. The
 * dictionary overload delegates to it and ignores its data. GetSelectCallbackResponse creates a
 * GroupsSelectResponse whose FormatQuery supplies a parameterless query over all roles.
 * CustomViewParameters feeds the group name into the portrait cell view.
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
    [AccessAuthorize(Roles = "Administrator, SettingsManager, SectionAdmin")]
    public class GroupsGrid : WebGrid
    {
        public const string PROFILE_NAME = "Hd\\RoleListCtrl";
        /// <summary>
        /// Always true for this grid, so the total number of matching rows is requested along with
        /// the page.
        /// </summary>
        public override bool CountTotalItems => true;
        #region Ctor

        public GroupsGrid()
            : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// additionalData is not read. The call chains to the parameterless constructor, so columns
        /// and saved state are set up the same way.
        /// </summary>
        public GroupsGrid(Dictionary<string, string> additionalData)
            : this()
        {
        }

        #endregion

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_Groups_StateString;
        }

        /// <summary>
        /// A null model uses the grid-only base constructor. Otherwise the callback model is passed
        /// along too.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new GroupsSelectResponse(this);

            return new GroupsSelectResponse(model, this);
        }

        public class GroupsSelectResponse : SelectCallbackResponse
        {
            public GroupsSelectResponse(GroupsGrid grid) : base(grid) { }
            public GroupsSelectResponse(CallbackModel model, GroupsGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // The query has no filter or parameters of its own. The left join keeps roles with
                // no matching AzureAdTenant row, giving a null Tenant. r.* supplies every tRole
                // column, including the ones DeclareColumns adds as data columns.
                _query =
                @"select r.*, t.[Name] as Tenant from tRole r
                left join AzureAdTenant t on r.AzureAdTenantId=t.id";
            }
        }

        /// <summary>
        /// Only the sRole cell is customised, passing the role name to the portrait cell view.
        /// Other columns use the base behaviour.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "sRole")
                return PortraitModel.GetPortraitCellData(null, rowData["sRole"]);

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Member names match tRole columns or the Tenant alias returned by the query.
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
            iRoleId,
            cCheckBoxSelect,
            Tenant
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

            // These columns travel with each row but are not shown as grid columns. All are read
            // from the r.* result.
            AddDataColumn("bRoleEveryone");
            AddDataColumn("RoleBehaviorId");
            AddDataColumn("iRoleId", true);
            AddDataColumn("sRole");
        }

        public override string DefaultSortExpression()
        {
            return @"sRole ASC";
        }
    }
}
