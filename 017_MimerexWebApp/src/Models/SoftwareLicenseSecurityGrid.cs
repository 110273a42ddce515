/*
 * Administration grid of software license access rights, one row per LicRight entry. Each entry
 * grants a group or a single person read and/or modify rights, optionally scoped to an
 * organization node. The select response's SQL works out the member name and member kind (person
 * or group) from whichever of RoleId and PersonId matches. It also supplies the data columns that
 * CustomViewParameters uses to draw the member's portrait.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// The AccessAuthorize attribute lists the Administrator and SettingsManager roles for this
    /// grid.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator,SettingsManager")]
    public class SoftwareLicenseSecurityGrid : WebGrid
    {
        public const string PROFILE_NAME = @"WebApp\SoftwareLicenseSecurityGrid";

        public enum ColumnIds
        {
            CheckBoxSelect,
            Empty,
            RightMember,
            CanRead,
            CanModify,
            Organization,
            Type,
            Tenant
        }
 
        /// <summary>
        /// Columns are declared before the saved grid state is loaded by LoadState. The dictionary
        /// constructor ignores its argument and runs this one.
        /// </summary>
        public SoftwareLicenseSecurityGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            DeclareColumns();
            LoadState();
        }
        public SoftwareLicenseSecurityGrid(Dictionary<string, string> additionalData) : this()
        {
        }

        public override bool CountTotalItems => true;

 
        /// <summary>
        /// Returns true, so the grid starts without running its query on the initial select.
        /// </summary>
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Resources.Localization.Admin_SoftwareLicenseSecurity_StateString;
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
                return new SoftwareLicenseSecuritySelectResponse(this);

            return new SoftwareLicenseSecuritySelectResponse(model, this);
        }
 
        public override void DeclareColumns()
        {
            // The permanent checkbox column has no filter and is used for selecting rows.
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

            AddDbColumn(Resources.Localization.GroupPerson, ColumnIds.RightMember, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.ReadRight, ColumnIds.CanRead, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.EditRight, ColumnIds.CanModify, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.OrganizationSwLicense, ColumnIds.Organization, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.Type, ColumnIds.Type, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.Tenant,ColumnIds.Tenant,SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // The data columns travel with each row without being shown. PersonId and
            // PersonPortraitHash feed the portrait cell in CustomViewParameters.
            AddDataColumn("id", true);            
            AddDataColumn("RoleId");
            AddDataColumn("PersonId");
            AddDataColumn("PersonPortraitHash");
        }

        public override string DefaultSortExpression()
        {
            return "RightMember ASC";
        }

        /// <summary>
        /// The RightMember cell gets portrait data built from the person id, display name and
        /// portrait hash. The last argument is true only for person rows, because group rows have
        /// no PersonId.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "RightMember")
            {
                return PortraitModel.GetPortraitCellData(rowData["PersonId"], rowData["RightMember"], rowData["PersonPortraitHash"], false, rowData["PersonId"] != null);
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }
 
        public class SoftwareLicenseSecuritySelectResponse : SelectCallbackResponse
        {
            public SoftwareLicenseSecuritySelectResponse(SoftwareLicenseSecurityGrid grid) : base(grid)
            {
            }

            public SoftwareLicenseSecuritySelectResponse(CallbackModel model, SoftwareLicenseSecurityGrid grid) : base(model, grid)
            {
            }

            /// <summary>
            /// A row whose RoleId finds no tRole match is treated as a person: the member name
            /// comes from tPerson and the type is the localized "PersonShort" text, otherwise the
            /// group name and "Group". Those labels use the default database culture rather than
            /// the request culture. Their quotes are doubled because they are inlined as N'...'
            /// literals. CanRead and CanModify are cast to bit to fit the Bit columns. A missing
            /// organization node shows the localized "Unassigned" text.
            /// </summary>
            protected override void FormatQuery()
            {
                _query = $@"
                    select LR.id, 
                        '' as Icon, 
                        case when R.iRoleId is null then P.sPerson else R.sRole end as RightMember,
                        case when R.iRoleId is null then N'{Resources.Localization.ResourceManager.GetString("PersonShort", Models.Database.tLocale.GetDefaultDbCultureInfo())?.Replace("'", "''")}' else N'{Resources.Localization.ResourceManager.GetString("Group", Models.Database.tLocale.GetDefaultDbCultureInfo())?.Replace("'", "''")}' end as Type,
                        cast(LR.CanRead as bit) CanRead,
                        cast(LR.CanModify as bit) CanModify,
                        LR.RoleId,
                        LR.PersonId,
                        ISNULL(N.txtName, N'{Resources.Localization.Unassigned?.Replace("'", "''")}') as Organization,
                        P.PersonPortraitHash,
                        t.Name Tenant
                    from LicRight LR
                    left join tRole as R on R.iRoleId = LR.RoleId 
                    left join AzureAdTenant t on R.AzureAdTenantId=t.id
                    left join tPerson as P on P.iPersonId = LR.PersonId
                    left join tblNode N on N.intNodeId = LR.NodeId";
            }
        }
    }
}
