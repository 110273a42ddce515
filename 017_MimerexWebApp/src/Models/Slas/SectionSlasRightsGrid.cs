/*
 * Backs an admin grid listing the SLA rights that apply to one help desk section, identified by
 * iHdSectionId. Each constructor sets up highlighting and click-through, sets the section id (or
 * leaves it 0), then declares the columns before calling LoadState. OnInitialSelect stores the id
 * under "iHdSectionId", and the dictionary constructor parses it back when a callback rebuilds the
 * grid. Rows come from the nested response's query. RowClass and CustomViewParameters then style
 * and enrich each row, using the hidden data columns declared next to the visible ones.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Resources;

using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.Slas
{
    [AccessAuthorize(Roles = "Administrator, SectionAdmin, SettingsManager")]
    public class SectionSlasRightsGrid : WebGrid
    {
        public new const string PROFILE_NAME = "Hd\\SlaRightsListCtrl";
        public int iHdSectionId { get; set; }

        public enum ColumnIds
        {
            Empty = 0,
            sSlaRightsMember,
            empty,
            bSlaRightsDefault,
            sSla,
            cCheckBoxSelect,
            Type,
            SlaRightsSectionName,
            Tenant,
        }

        public SectionSlasRightsGrid() 
            : base(SectionSlasRightsGrid.PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            DeclareColumns();
            LoadState();
        }

        public SectionSlasRightsGrid(int id) 
            : base(SectionSlasRightsGrid.PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            this.iHdSectionId = id;

            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Reads back the value OnInitialSelect wrote. int.Parse throws KeyNotFoundException if the
        /// key is missing and FormatException if the text is not an integer.
        /// </summary>
        public SectionSlasRightsGrid(Dictionary<string, string> additionalData) 
            : base(SectionSlasRightsGrid.PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            this.iHdSectionId = int.Parse(additionalData["iHdSectionId"]);

            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Localization.Admin_SectionSlasRights_StateString;
        }

        /// <summary>
        /// Uses the same key the dictionary constructor parses, so the section id survives the
        /// round trip to the client.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["iHdSectionId"] = this.iHdSectionId.ToString();
        }

        /// <summary>
        /// A null model picks the grid-only constructor; otherwise the callback model is passed on
        /// as well.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model != null)
                return new SectionSlasRightsSelectResponse(model, this);
            else
                return new SectionSlasRightsSelectResponse(this);
        }

        public class SectionSlasRightsSelectResponse : SelectCallbackResponse
        {
            public SectionSlasRightsSelectResponse(SectionSlasRightsGrid grid)
                : base(grid)
            {

            }

            public SectionSlasRightsSelectResponse(CallbackModel model, SectionSlasRightsGrid grid)
                : base(model, grid)
            {
            }

            /// <summary>
            /// Rights are read from the section that the requested section points to through
            /// SlaRightsSectionId, not from the requested section itself. For example, if section 5
            /// has SlaRightsSectionId 2, the query returns section 2's rights with
            /// SlaRightsSectionName set to section 2's name; a section pointing to itself yields
            /// ''. Type is a Group or PersonShort label in the default database culture. Member is
            /// the role name when the role join matches, else the person name, and Tenant prefers
            /// the role's tenant. Group rows pass the dPersonRemoved filter because their person
            /// join yields null.
            /// </summary>
            protected override void FormatQuery()
            {
                _query = $@"
                SELECT
	                sr.iSlaRightsId,
	                sr.liSlaRightsPersonId,
	                case when sr.liSlaRightsPersonId is null then '{Localization.ResourceManager.GetString("Group", tLocale.GetDefaultDbCultureInfo())}' else '{Localization.ResourceManager.GetString("PersonShort", tLocale.GetDefaultDbCultureInfo())}' end as Type,
	                case when r.iRoleId is null then p.sPerson else r.sRole end as sSlaRightsMember, 
	                sr.bSlaRightsDefault,
	                tSla.sSla,
	                p.PersonPortraitHash,
                    hdsr.LibraryIconId, hdsr.TileColor, hdsr.TargetHdSectionId, hdsr.TileType,
	                case when hds.iHdSectionId != hdsr.iHdSectionId then hdsr.sHdSection else '' end AS SlaRightsSectionName,
                    coalesce(rt.[Name], ut.[Name]) as Tenant
                from tSlaRights as sr 
                    left join tRole as r on r.iRoleId=sr.liSlaRightsRoleId
	                left join tPerson as p on p.iPersonId=sr.liSlaRightsPersonId 
	                inner join tSla ON iSlaId = liSlaRightsSlaId 
	                inner join tHdSection hds on hds.iHdSectionId = @sectionId
	                inner join tHdSection hdsr on hdsr.iHdSectionId = hds.SlaRightsSectionId
                    left join AzureAdTenant rt on r.AzureAdTenantId=rt.id
                    left join AzureAdTenant ut on p.AzureAdTenantId=ut.id
                where sr.liHdSectionId=hds.SlaRightsSectionId
	                AND tSla.dSlaRemoved IS NULL
	                AND p.dPersonRemoved IS NULL ";
                // The grid is cast back to SectionSlasRightsGrid to read its section id, which is
                // passed as a typed parameter.
                _whereParameters.Add("sectionId", ((SectionSlasRightsGrid)_grid).iHdSectionId, DbType.Int32);
            }
        }

        /// <summary>
        /// Rows inherited from another section have a non-empty SlaRightsSectionName and get
        /// "grid-ticket-closed "; all other rows get an empty string.
        /// </summary>
        public override string RowClass(System.Collections.Generic.IDictionary<string, object> rowData)
        {
            string rowClass = "";
            if ((string)rowData["SlaRightsSectionName"] != "")
            {
                rowClass += "grid-ticket-closed ";
            }
            return rowClass;
        }

        /// <summary>
        /// Changes TileColor and LibraryIconId in rowData in place. After one conversion, TileColor
        /// holds "#…" and LibraryIconId holds a URL. int.TryParse accepts neither, so later calls
        /// for other columns leave them unchanged.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, object> CustomViewParameters(string dbColumn, System.Collections.Generic.IDictionary<string, object> rowData)
        {
            if (dbColumn == "sSlaRightsMember")
            {
                // The last argument is true only when the row has a person id; group rows have
                // none.
                return PortraitModel.GetPortraitCellData(rowData["liSlaRightsPersonId"], rowData["sSlaRightsMember"], rowData["PersonPortraitHash"], false, rowData["liSlaRightsPersonId"] != null);
            }
            else if (rowData["TileColor"] != null)
            {
                int tileColorInt;
                // An integer color becomes a "#"-prefixed string from GetTileColorHexaString; text
                // that does not parse is kept as is.
                if (int.TryParse(rowData["TileColor"]?.ToString(), out tileColorInt))
                {
                    rowData["TileColor"] = $"#{((int?)tileColorInt).GetTileColorHexaString()}";
                }
            }

            if (rowData["LibraryIconId"] != null)
            {
                int libraryIconId;

                // Replaces an integer icon id with the Section Icon action URL, passing the
                // section icon cache value as p.
                if (int.TryParse(rowData["LibraryIconId"]?.ToString(), out libraryIconId))
                {
                    rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { iconId = libraryIconId, p = CacheParams.SectionIcons.Value });
                }
            }

            // Only inherited rows get a tile, built from the values already converted above.
            // isRemoved is always true here, and a null TileType falls back to 1.
            if (dbColumn == "SlaRightsSectionName" && (string)rowData["SlaRightsSectionName"] != "")
            {
                var viewBagData = new Dictionary<string, object>();

                SectionTile tile = new SectionTile
                {
                    tile = (string)rowData["LibraryIconId"],
                    color = (string)rowData["TileColor"],
                    isShortcut = rowData["TargetHdSectionId"] != null,
                    isRemoved = true,
                    tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : 1,
                    name = (string)rowData["SlaRightsSectionName"],
                };

                viewBagData.Add("section", tile);
                return viewBagData;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Adds the checkbox column, then six visible columns, then hidden data columns. The hidden
        /// columns are all selected by FormatQuery and read by RowClass and CustomViewParameters.
        /// Only iSlaRightsId is added with true as its second argument.
        /// </summary>
        public override void DeclareColumns()
        {
            this.AddCheckboxColumn(ColumnIds.cCheckBoxSelect);

            this.AddDbColumn(
                Localization.GroupPerson,
                ColumnIds.sSlaRightsMember,
                SqlDbType.NVarChar,
                "~/Views/Shared/Grid/Cells/PortraitCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.DefaultSLA,
                ColumnIds.bSlaRightsDefault,
                SqlDbType.Bit,
                null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.SLA,
                ColumnIds.sSla,
                SqlDbType.NVarChar,
                null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.Type,
                ColumnIds.Type,
                SqlDbType.NVarChar,
                null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                Localization.SlaRightsSectionName,
                ColumnIds.SlaRightsSectionName,
                SqlDbType.NVarChar,
                "~/Views/Shared/Grid/Cells/SectionCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            this.AddDbColumn(
                    Localization.Tenant,
                    ColumnIds.Tenant,
                    SqlDbType.NVarChar,
                    null,
                    ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDataColumn("iSlaRightsId", true);
            AddDataColumn("liSlaRightsPersonId");
            AddDataColumn("PersonPortraitHash");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileType");
            AddDataColumn("TileColor");
            AddDataColumn("TargetHdSectionId");
            AddDataColumn("SlaRightsSectionName");
        }

        public override string DefaultSortExpression()
        {
            return "sSlaRightsMember ASC";
        }
    }
}
