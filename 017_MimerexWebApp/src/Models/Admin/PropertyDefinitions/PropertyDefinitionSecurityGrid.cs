/*
 * Builds the admin grid of rights for one kind, where each KindRight row shows its object class
 * name, role, read and modify flags and the role's tenant. Both constructors set KindId, the fixed
 * settings, the columns and the saved state in that order. The dictionary constructor recovers
 * KindId from the "kindId" entry that OnInitialSelect puts into the select response. Rows come
 * from the nested select response. Its FormatQuery pulls KindId from the grid and binds it
 * together with a localized label for rights that name no class. The Role column is drawn through
 * a portrait cell whose data comes from CustomViewParameters.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.Admin.PropertyDefinitions
{
    [AccessAuthorize(Roles = "Administrator, AssetAdministrator, SettingsManager")]
    public class PropertyDefinitionSecurityGrid : WebGrid
    {
        public const string PROFILE_NAME = @"Console\KindRightsListCtrl";

        /// <summary>
        /// Role, ObjectKind, CanRead, CanModify and Tenant match the column aliases in the query,
        /// and DefaultSortExpression refers to [Role].
        /// </summary>
        public enum ColumnIds
        {
            Role,
            ObjectKind,
            CanRead,
            CanModify,
            cCheckBoxSelect,
            Tenant
        }

        /// <summary>
        /// Kind whose rights are listed; 0 when the grid is built from a dictionary with no
        /// parsable "kindId".
        /// </summary>
        public int KindId { get; private set; }

        public PropertyDefinitionSecurityGrid(int kindId) : base(PROFILE_NAME)
        {
            KindId = kindId;
            ProfileType = GridProfileType.AM;

            AllowHighlight = true;

            DeclareColumns();
            LoadState();
        }
        public PropertyDefinitionSecurityGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            // The short-circuit && avoids indexing a missing key; "7" gives 7, while "" or an
            // absent key gives 0.
            KindId = additionalData.ContainsKey("kindId") && int.TryParse(additionalData["kindId"], out int value) ? value : 0;
            ProfileType = GridProfileType.AM;
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_KindRights_StateString;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Same "kindId" key that the dictionary constructor reads back.
            response.AdditionalParameters["kindId"] = KindId.ToString();
        }

        /// <summary>
        /// A null model uses the one-argument response constructor; otherwise the model is passed
        /// along with the grid.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {

            if (model != null)
            {
                return new PropertyDefinitionSecuritySelectResponse(model, this);
            }
            else
            {
                return new PropertyDefinitionSecuritySelectResponse(this);
            }
        }

        public override void DeclareColumns()
        {
            this.AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            this.AddDbColumn<ColumnIds>(Localization.ObjectKind, ColumnIds.ObjectKind, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Group, ColumnIds.Role, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // The read and modify columns are declared as Bit to match the casts to bit in the
            // query.
            this.AddDbColumn<ColumnIds>(Localization.ReadRight, ColumnIds.CanRead, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Change, ColumnIds.CanModify, SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            this.AddDbColumn<ColumnIds>(Localization.Tenant, ColumnIds.Tenant, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // Data column id carries kr.id from the query.
            AddDataColumn("id", true, null, false);
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "Role")
            {
                // Only the role name reaches the portrait cell data; every other argument is
                // passed as null or false.
                return PortraitModel.GetPortraitCellData(null, rowData["Role"], null, false, false);
            }
            else
            {
                return base.CustomViewParameters(dbColumn, rowData);
            }
        }

        public override string DefaultSortExpression()
        {
            return "[Role] ASC";
        }

        public class PropertyDefinitionSecuritySelectResponse : SelectCallbackResponse
        {
            public PropertyDefinitionSecuritySelectResponse(PropertyDefinitionSecurityGrid grid) : base(grid)
            {
            }

            public PropertyDefinitionSecuritySelectResponse(CallbackModel model, PropertyDefinitionSecurityGrid grid) : base(model, grid)
            {
            }

            protected override void FormatQuery()
            {
                // _grid is cast back to this grid type to read KindId; both response constructors
                // take a PropertyDefinitionSecurityGrid.
                int kindId = ((PropertyDefinitionSecurityGrid)_grid).KindId;
                // Left joins keep rights whose class, role or tenant has no match. A null ClassId
                // finds no tblDict row, so coalesce shows the @AllObjectKinds label, and a role
                // without a tenant leaves Tenant null.
                _query =
                    @"select 
	                    kr.id, 
	                    coalesce(c.txtText, @AllObjectKinds) as ObjectKind, 
	                    r.sRole Role,
	                    cast(CanRead as bit) CanRead, 
	                    cast(CanModify as bit) CanModify,
                        t.Name Tenant
                    from KindRight kr 
	                    left join tblDict c on c.lintClassId  = kr.ClassId 
	                    left join tRole r on kr.RoleId = r.iRoleId 
                        left join AzureAdTenant t on r.AzureAdTenantId=t.id
                    where kr.KindId = @KindId";
                _whereParameters.Add("KindId", kindId);
                // The localized label for class-less rights is passed as a parameter and not
                // spliced into the SQL text.
                _whereParameters.Add("AllObjectKinds", Localization.AllObjectKinds);
            }
        }
    }
}
