/*
 * Grid of the SLA rights that reach one person or one role, either assigned directly or received
 * through role membership. Each constructor sets at most one of iPersonId and iRoleId, then
 * declares columns and loads saved state. OnInitialSelect writes that id into the first select's
 * additional parameters, and the dictionary constructor reads it back on later callbacks, so every
 * request queries the same subject. SlasRightsSelectResponse builds the SQL for whichever id is
 * set. RowClass and CustomViewParameters then style each row and turn raw icon and colour values
 * into section tiles for the cell view.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Sections;

namespace Mimerex.WebApp.Models.Slas
{
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager")]
    public class SlasRightsGrid : WebGrid
    {
        public const string PROFILE_NAME = "Hd\\PersonSlaRightsListCtrl";
        public int? iPersonId { get; set; }
        public int? iRoleId { get; set; }

        /// <summary>
        /// Leaves both ids null, so a select built from this instance takes the role branch of
        /// FormatQuery.
        /// </summary>
        public SlasRightsGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
            LoadState();
        }

        public SlasRightsGrid(Int32 id, bool isPerson) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            // Only one id is set; its null check later decides which query FormatQuery builds.
            if (isPerson) iPersonId = id;
            else iRoleId = id;
            DeclareColumns();
            LoadState();
        }
        public SlasRightsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            // The key names must match those written in OnInitialSelect; if iPersonId is absent,
            // iRoleId must be present, or the indexer throws, and Int32.Parse throws on a
            // non-numeric value.
            if (additionalData.ContainsKey("iPersonId")) iPersonId = Int32.Parse(additionalData["iPersonId"]);
            else iRoleId = Int32.Parse(additionalData["iRoleId"]);
            DeclareColumns();
            LoadState();
        }

        public override bool EmptyInitialSelect() { return true; }
        public override String GetInitialProfileValue() { return Localization.Admin_SlaRights_StateString; }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // A person id takes precedence, matching the order the dictionary constructor and
            // FormatQuery check in.
            if(iPersonId != null) response.AdditionalParameters["iPersonId"] = iPersonId.ToString();
            else response.AdditionalParameters["iRoleId"] = iRoleId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model means the first select; otherwise the response is rebuilt from the
            // callback's model.
            if (model == null) return new SlasRightsSelectResponse(this);
            else return new SlasRightsSelectResponse(model, this);
        }

        public override string RowClass(IDictionary<string, object> rowData)
        {
            string ret = "";
            // Rows granted through a role (strRole set) or defined on another section
            // (SlaRightsSectionName set) get the closed-ticket style, so only rights set directly
            // on the listed section stay plain; both queries select '' rather than NULL in the
            // direct case.
            if ((string)rowData["strRole"] != "" || (string)rowData["SlaRightsSectionName"] != "")
                ret += "grid-ticket-closed ";
            return ret;
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Rewrites rowData in place: colours become "#" plus a hex string and icon ids become
            // icon URLs, and because such strings no longer parse as integers, later calls for
            // other columns of the same row leave them alone.
            if(rowData["TileColor"] != null && Int32.TryParse(rowData["TileColor"]?.ToString(), out Int32 iconColor))
                rowData["TileColor"] = "#" + ((Int32?)iconColor).GetTileColorHexaString();

            if (rowData["LibraryIconId"] != null && Int32.TryParse(rowData["LibraryIconId"]?.ToString(), out Int32 iconId))
                rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { id = iconId, cache = CacheParams.SectionIcons.Value });

            if (rowData["STileColor"] != null && Int32.TryParse(rowData["STileColor"]?.ToString(), out Int32 SiconColor))
                rowData["STileColor"] = "#" + ((Int32?)SiconColor).GetTileColorHexaString();

            if (rowData["SLibraryIconId"] != null && Int32.TryParse(rowData["SLibraryIconId"]?.ToString(), out Int32 SiconId))
                rowData["SLibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { id = SiconId, cache = CacheParams.SectionIcons.Value });

            // The service cell shows the listed section; it is drawn as removed when the right
            // comes from a role, and the tile type defaults to 1 when the column is null.
            if (dbColumn == nameof(ColumnIds.sHdSection))
            {
                Dictionary<string, object> ret = new Dictionary<string, object>();
                var sectionTile = new SectionTile()
                {
                    tile = (string)rowData["LibraryIconId"],
                    color = (string)rowData["TileColor"],
                    isShortcut = rowData["TargetHdSectionId"] != null,
                    isRemoved = !String.IsNullOrEmpty((string)rowData["strRole"]),
                    tileType = rowData["TileType"] != null ? (Int32)rowData["TileType"] : 1,
                    name = (string)rowData["sHdSection"],

                };
                ret.Add("section", sectionTile);
                return ret;
            }
            // The inherited-section cell is drawn from the hdsr fields and always as removed; an
            // empty name falls through to the base rendering.
            if(dbColumn == nameof(ColumnIds.SlaRightsSectionName) && (string)rowData["SlaRightsSectionName"] != "")
            {
                Dictionary<string, object> ret = new Dictionary<string, object>();
                var sectionTile = new SectionTile()
                {
                    tile = (string)rowData["SLibraryIconId"],
                    color = (string)rowData["STileColor"],
                    isShortcut = rowData["STargetHdSectionId"] != null,
                    isRemoved = true,
                    tileType = rowData["STileType"] != null ? (Int32)rowData["STileType"] : 1,
                    name = (string)rowData["SlaRightsSectionName"],

                };
                ret.Add("section", sectionTile);
                return ret;
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // The visible columns; ColumnIds names must equal the SQL column names, since
            // CustomViewParameters compares dbColumn with nameof values.
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Localization.SLA, ColumnIds.sSla, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Service, ColumnIds.sHdSection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.DefaultSLA, ColumnIds.bSlaRightsDefault, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SetInRole, ColumnIds.strRole, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SlaRightsSectionName, ColumnIds.SlaRightsSectionName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

            // Hidden columns that keep these values in rowData for RowClass and
            // CustomViewParameters; the S-prefixed ones describe the section whose rights are
            // inherited.
            AddDataColumn("iSlaRightsId", true);
            AddDataColumn("liSlaRightsSlaId");
            AddDataColumn("strRole");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileType");
            AddDataColumn("TileColor");
            AddDataColumn("TargetHdSectionId");
            AddDataColumn("SlaRightsSectionName");
            AddDataColumn("SLibraryIconId");
            AddDataColumn("STileType");
            AddDataColumn("STileColor");
            AddDataColumn("STargetHdSectionId");
        }

        public override String DefaultSortExpression() { return "sSla ASC"; }

        public enum ColumnIds
        {
            sIcon,
            sSla,
            sHdSection,
            empty,
            bSlaRightsDefault,
            strRole,
            cCheckBoxSelect,
            SlaRightsSectionName
        };
        public class SlasRightsSelectResponse : SelectCallbackResponse
        {
            public SlasRightsSelectResponse(SlasRightsGrid grid) : base(grid) { }
            public SlasRightsSelectResponse(CallbackModel model, SlasRightsGrid grid) : base(model, grid) { }
            protected override void FormatQuery()
            {
                if(((SlasRightsGrid)_grid).iPersonId != null)
                {
                    // The first half lists rights given directly to the person, with strRole ''.
                    // The second half lists rights given to any role the person belongs to, and
                    // names that role. hds is every section whose SlaRightsSectionId points at the
                    // right's section, and hdsr is that section itself. A right on section 2
                    // therefore appears for section 2 with an empty SlaRightsSectionName, and for
                    // a section 5 that inherits from 2 with section 2's name. Removed sections,
                    // removed SLAs and shortcut sections are left out.
                    _query = @"
SELECT slr.*, sla.sSla, hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, '' AS strRole,
case when hds.SlaRightsSectionId != hds.iHdSectionId then hdsr.sHdSection else '' end AS SlaRightsSectionName,
hdsr.LibraryIconId as SLibraryIconId, hdsr.TileType as STileType, hdsr.TileColor as STileColor, hdsr.TargetHdSectionId as STargetHdSectionId
FROM tSlaRights slr
INNER JOIN tSla sla ON sla.iSlaId=slr.liSlaRightsSlaId
INNER JOIN tHdSection hds ON hds.SlaRightsSectionId=slr.liHdSectionId
INNER JOIN tHdSection hdsr ON hdsr.iHdSectionId=hds.SlaRightsSectionId
WHERE hds.dHdSectionRemoved IS NULL 
AND sla.dSlaRemoved IS NULL 
AND hds.TargetHdSectionId iS NULL
AND slr.liSlaRightsPersonId = @personId
UNION ALL
SELECT slr.*, sla.sSla, hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, ro.sRole AS strRole,
case when hds.SlaRightsSectionId != hds.iHdSectionId then hdsr.sHdSection else '' end AS SlaRightsSectionName,
hdsr.LibraryIconId as SLibraryIconId, hdsr.TileType as STileType, hdsr.TileColor as STileColor, hdsr.TargetHdSectionId as STargetHdSectionId
FROM tSlaRights slr
INNER JOIN tSla sla ON sla.iSlaId=slr.liSlaRightsSlaId
INNER JOIN tHdSection hds ON hds.SlaRightsSectionId = slr.liHdSectionId
INNER JOIN tHdSection hdsr ON hdsr.iHdSectionId=hds.SlaRightsSectionId
INNER JOIN tRole ro ON ro.iRoleId = slr.liSlaRightsRoleId
WHERE hds.dHdSectionRemoved IS NULL 
AND sla.dSlaRemoved IS NULL 
AND hds.TargetHdSectionId iS NULL
AND slr.liSlaRightsRoleId IN (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @personId)";
                    _whereParameters.Add("personId", ((SlasRightsGrid)_grid).iPersonId, DbType.Int32);
                    return;
                }
                // Same shape for a role: rights given directly to it, plus rights of the roles it
                // is a direct member of through tRoleRole, a single level with no recursion.
                _query = @" 
SELECT slr.*, sla.sSla, hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, '' AS strRole,
case when hds.SlaRightsSectionId != hds.iHdSectionId then hdsr.sHdSection else '' end AS SlaRightsSectionName,
hdsr.LibraryIconId as SLibraryIconId, hdsr.TileType as STileType, hdsr.TileColor as STileColor, hdsr.TargetHdSectionId as STargetHdSectionId
FROM tSlaRights slr
INNER JOIN tSla sla ON sla.iSlaId=slr.liSlaRightsSlaId
INNER JOIN tHdSection hds ON hds.SlaRightsSectionId=slr.liHdSectionId
INNER JOIN tHdSection hdsr ON hdsr.iHdSectionId=hds.SlaRightsSectionId
WHERE hds.dHdSectionRemoved IS NULL 
AND sla.dSlaRemoved IS NULL 
AND hds.TargetHdSectionId iS NULL
AND slr.liSlaRightsRoleId = @roleId
UNION ALL
SELECT slr.*, sla.sSla, hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, ro.sRole AS strRole,
case when hds.SlaRightsSectionId != hds.iHdSectionId then hdsr.sHdSection else '' end AS SlaRightsSectionName,
hdsr.LibraryIconId as SLibraryIconId, hdsr.TileType as STileType, hdsr.TileColor as STileColor, hdsr.TargetHdSectionId as STargetHdSectionId
FROM tSlaRights slr
INNER JOIN tSla sla ON sla.iSlaId=slr.liSlaRightsSlaId
INNER JOIN tHdSection hds ON hds.SlaRightsSectionId = slr.liHdSectionId
INNER JOIN tHdSection hdsr ON hdsr.iHdSectionId=hds.SlaRightsSectionId
INNER JOIN tRole ro ON ro.iRoleId = slr.liSlaRightsRoleId
WHERE hds.dHdSectionRemoved IS NULL 
AND sla.dSlaRemoved IS NULL 
AND hds.TargetHdSectionId iS NULL
AND slr.liSlaRightsRoleId IN (SELECT DISTINCT liRoleRoleRoleId FROM tRoleRole WHERE liRoleRoleMemberRoleId = @roleId)";
                // Passes the nullable id as Int32.
                _whereParameters.Add("roleId", ((SlasRightsGrid)_grid).iRoleId, DbType.Int32);
            }
        }
    }
}
