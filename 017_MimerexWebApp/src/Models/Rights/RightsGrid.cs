/*
 * Shows the help-desk section rights of one person or one group in a web grid. The id constructors
 * set either iPersonId or iRoleId to choose the mode. OnInitialSelect writes that id back into the
 * select response under the same key that the dictionary constructor reads.
 * RightsSelectResponse.FormatQuery builds the SQL for that mode and binds the id as a typed
 * parameter. For each row, RowClass and CustomViewParameters turn the raw tile and role values
 * into display data, and DeclareColumns maps the query's columns to grid columns.
 */
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Models.Slas;
using System;
using System.Collections.Generic;
using System.Web;

namespace Mimerex.WebApp.Models.Rights
{
    /// <summary>
    /// Access is declared for the Administrator, SettingsManager and ContactManager roles.
    /// </summary>
    [AccessAuthorize(Roles = "Administrator, SettingsManager, ContactManager")]
    public class RightsGrid : WebGrid
    {
        /// <summary>
        /// Every constructor passes this to the base grid as its profile name.
        /// </summary>
        public const string PROFILE_NAME = "Hd\\PersonSectionRightsListCtrl";

        /// <summary>
        /// RequesterRole, cCheckBoxSelect and TicketReporter have explicit values 19, 20 and 21. A
        /// member added after LicenceType takes 11 and up, and one added after TicketReporter takes
        /// 22 and up, so new members must not collide with the fixed numbers.
        /// </summary>
        public enum ColumnIds
        {
            sIcon,
            sHdSection,
            MainSolver,
            Manager,
            Solver,
            Empty1,
            Empty2,
            strRole,
            Reader,
            ExceptionalSolver,
            LicenceType,
            RequesterRole = 19,
            cCheckBoxSelect = 20,
            TicketReporter = 21
        }

        /// <summary>
        /// Used in person mode. FormatQuery tests this first, so when it has a value iRoleId is
        /// ignored.
        /// </summary>
        public int? iPersonId { get; set; }
        /// <summary>
        /// Used in group mode, and read only when iPersonId is null.
        /// </summary>
        public int? iRoleId { get; set; }

        /// <summary>
        /// Leaves both ids null, so FormatQuery takes the group branch and binds a null roleId.
        /// </summary>
        public RightsGrid() : base(PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            this.DeclareColumns();
            this.LoadState();
        }

        public RightsGrid(int id, bool isPerson) : base(PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            // The id is assigned before DeclareColumns and LoadState run. For example, (7, true)
            // gives iPersonId 7 and leaves iRoleId null.
            if (isPerson)
                this.iPersonId = id;
            else
                this.iRoleId = id;
            this.DeclareColumns();
            this.LoadState();
        }

        public RightsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;
            // Rebuilds the grid from callback data, using the keys that OnInitialSelect writes. An
            // iPersonId key selects person mode; otherwise iRoleId must be present. Either value
            // must parse as an int, or int.Parse throws.
            if (additionalData.ContainsKey("iPersonId"))
                this.iPersonId = int.Parse(additionalData["iPersonId"]);
            else
                this.iRoleId = int.Parse(additionalData["iRoleId"]);
            this.DeclareColumns();
            this.LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override string GetInitialProfileValue()
        {
            return Resources.Localization.Hd_PersonSectionRightsListCtrl;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Person mode wins whenever iPersonId has a value, which matches the branch order in
            // FormatQuery and the key test in the dictionary constructor.
            if (this.iPersonId.HasValue)
                response.AdditionalParameters["iPersonId"] = this.iPersonId.ToString();
            else
                response.AdditionalParameters["iRoleId"] = this.iRoleId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model gives a response built from the grid alone; otherwise the callback
            // model is passed along as well.
            if (model == null)
            {
                return new RightsSelectResponse(this);
            }
            return new RightsSelectResponse(model, this);
        }

        public class RightsSelectResponse : SelectCallbackResponse
        {
            public RightsSelectResponse(RightsGrid grid) : base(grid) { }
            public RightsSelectResponse(CallbackModel model, RightsGrid grid) : base(model, grid) { }

            protected override void FormatQuery()
            {
                // The cast relies on both constructors of this class taking a RightsGrid.
                if (((RightsGrid)this._grid).iPersonId != null)
                {
                    // Part A lists rights set on the person directly, with strRole null. UNION ALL
                    // then adds the rights of every role the person belongs to through
                    // tRolePerson, with strRole holding that role's name, so one section can
                    // appear in several rows. Part B gathers sections reached through vSlaAccess
                    // by a guest person, plus sections with ForceUseSolverLicense = 1. Its UNION
                    // removes duplicates, so each section joins at most once and does not multiply
                    // A's rows. Removed sections are left out of both parts. The 0 or 1 licence
                    // flag is added to a fixed id to pick one of two tString rows, whose mString
                    // becomes LicenceType.
                    this._query = @"SELECT A.*, mString AS LicenceType FROM(
			SELECT 
			hdsr.*, hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, null AS strRole, rr.sRole AS RequesterRole
			FROM tHdSectionRights AS hdsr
			INNER JOIN tHdSection hds ON hds.iHdSectionId=hdsr.liHdSectionRightsHdSectionId 
			LEFT JOIN tRole rr ON rr.iRoleId=hdsr.RequesterRoleId
			WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsPersonId= @personId
			UNION ALL 
			SELECT hdsr.*,hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, ro.sRole AS strRole, rr.sRole AS RequesterRole 
			FROM tHdSectionRights hdsr 
			INNER JOIN tHdSection hds ON hds.iHdSectionId = hdsr.liHdSectionRightsHdSectionId 
			INNER JOIN tRole ro ON ro.iRoleId = hdsr.liHdSectionRightsRoleId  
			LEFT JOIN tRole rr ON rr.iRoleId=hdsr.RequesterRoleId 
			WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsRoleId IN (SELECT DISTINCT liRolePersonRoleId FROM tRolePerson WHERE liRolePersonPersonId = @personId)
			) A LEFT JOIN(
			SELECT SA2.liSlaAccessHdSectionId, 1 AS SolverLicence FROM vSlaAccess SA2 
			LEFT JOIN tPerson P2 ON SA2.liSlaAccessPersonId = P2.iPersonId 
			LEFT JOIN tHdSection S2 ON S2.iHdSectionId = SA2.liSlaAccessHdSectionId 
			WHERE P2.bPersonGuest = 1 AND S2.dHdSectionRemoved is null 
			UNION SELECT iHdSectionId, 1 AS SolverLicence  FROM tHdSection WHERE ForceUseSolverLicense = 1 
			) B ON B.liSlaAccessHdSectionId = A.liHdSectionRightsHdSectionId 
			LEFT JOIN tString TS ON ISNULL(B.SolverLicence, 0) + 69 = TS.iStringId";
                    // The id is bound as an Int32 parameter instead of being written into the SQL
                    // text.
                    _whereParameters.Add("personId", ((RightsGrid)this._grid).iPersonId, System.Data.DbType.Int32, null, null, null, null);
                }
                else
                {
                    // Group mode mirrors the person query: rights set on the group itself, then
                    // rights of groups the group is a member of via tRoleRole. Rights with no
                    // requester role are kept, with an empty RequesterRole, in both modes.
                    this._query = @"SELECT A.*, mString AS LicenceType FROM(
			SELECT hdsr.*, hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, null AS strRole, rr.sRole AS RequesterRole 
			FROM tHdSectionRights AS hdsr 
			INNER JOIN tHdSection hds ON hds.iHdSectionId=hdsr.liHdSectionRightsHdSectionId 
			LEFT JOIN tRole rr ON rr.iRoleId=hdsr.RequesterRoleId 
			WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsRoleId= @roleId
			UNION ALL 
			SELECT hdsr.*, hds.sHdSection, hds.LibraryIconId, hds.TileType, hds.TileColor, hds.TargetHdSectionId, ro.sRole AS strRole, rr.sRole AS RequesterRole 
			FROM tHdSectionRights hdsr 
			INNER JOIN tHdSection hds ON hds.iHdSectionId = hdsr.liHdSectionRightsHdSectionId 
			INNER JOIN tRole ro ON ro.iRoleId = hdsr.liHdSectionRightsRoleId 
			LEFT JOIN tRole rr ON rr.iRoleId=hdsr.RequesterRoleId
			WHERE hds.dHdSectionRemoved IS NULL AND hdsr.liHdSectionRightsRoleId IN (SELECT DISTINCT liRoleRoleRoleId FROM tRoleRole WHERE liRoleRoleMemberRoleId = @roleId)
			) A LEFT JOIN(
			SELECT SA2.liSlaAccessHdSectionId, 1 AS SolverLicence FROM vSlaAccess SA2 
			LEFT JOIN tPerson P2 ON SA2.liSlaAccessPersonId = P2.iPersonId 
			LEFT JOIN tHdSection S2 ON S2.iHdSectionId = SA2.liSlaAccessHdSectionId 
			WHERE P2.bPersonGuest = 1 AND S2.dHdSectionRemoved is null
			UNION SELECT iHdSectionId, 1 AS SolverLicence  FROM tHdSection WHERE ForceUseSolverLicense = 1 
			) B ON B.liSlaAccessHdSectionId = A.liHdSectionRightsHdSectionId 
			LEFT JOIN tString TS ON ISNULL(B.SolverLicence, 0) + 69 = TS.iStringId ";
                    // This is bound the same way as personId. After the parameterless constructor
                    // its value is null.
                    _whereParameters.Add("roleId", ((RightsGrid)this._grid).iRoleId, System.Data.DbType.Int32, null, null, null, null);
                }
            }
        }

        public override string RowClass(IDictionary<string, object> rowData)
        {
            // A row inherited through a role has a non-empty strRole and gets the extra class; a
            // direct right gets an empty string.
            string rowClass = "";
            if (!string.IsNullOrEmpty((string)rowData["strRole"]))
                rowClass += "grid-ticket-closed ";
            return rowClass;
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // rowData is changed in place: TileColor becomes a '#'-prefixed string and
            // LibraryIconId becomes an icon URL. On a later call for another column of the same
            // row, these values no longer parse as int, so they are not converted twice.
            if (rowData["TileColor"] != null)
            {
                if (int.TryParse(rowData["TileColor"]?.ToString(), out int num))
                {
                    rowData["TileColor"] = "#" + ((int?)num).GetTileColorHexaString();
                }
            }
            if (rowData["LibraryIconId"] != null)
            {
                if (int.TryParse(rowData["LibraryIconId"]?.ToString(), out int num))
                {
                    // For example, icon id 12 becomes the Section controller's Icon action with id
                    // 12 and the cached SectionIcons value as maxSize.
                    rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { id = num, maxSize = CacheParams.SectionIcons.Value });

                }
            }

            // Both role columns render as portrait cells that are given only the role name.
            if (dbColumn == "RequesterRole")
            {
                return PortraitModel.GetPortraitCellData(null, rowData["RequesterRole"], null, false);
            }
            if (dbColumn == "strRole")
            {
                return PortraitModel.GetPortraitCellData(null, rowData["strRole"], null, false);
            }
            if (dbColumn == "sHdSection")
            {
                // The string casts on LibraryIconId and TileColor rely on the conversion above,
                // which leaves them as strings or null. A non-null TargetHdSectionId marks a
                // shortcut, a non-empty strRole sets isRemoved, and a null TileType falls back to
                // 1.
                Dictionary<string, object> customParam = new()
                {
                    { "section", new SectionTile
                    {
                        tile = (string)rowData["LibraryIconId"],
                        color = (string)rowData["TileColor"],
                        isShortcut = rowData["TargetHdSectionId"] != null,
                        isRemoved = !string.IsNullOrEmpty((string)rowData["strRole"]),
                        tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : 1,
                        name = (string)rowData["sHdSection"]
                    }
                    }
                };
                return customParam;
            }

            // Every other column uses the base grid's parameters.
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override void DeclareColumns()
        {
            // sHdSection and the two role columns name the cell templates that consume the
            // dictionaries built in CustomViewParameters; the Bit columns name no template.
            AddCheckboxColumn(ColumnIds.cCheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Resources.Localization.Service, ColumnIds.sHdSection, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.MainSolver, ColumnIds.MainSolver, System.Data.SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.ManagerRole, ColumnIds.Manager, System.Data.SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.Solver, ColumnIds.Solver, System.Data.SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.Reader, ColumnIds.Reader, System.Data.SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.ExceptionalSolver, ColumnIds.ExceptionalSolver, System.Data.SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.RequestsReporter, ColumnIds.TicketReporter, System.Data.SqlDbType.Bit, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.ForRequestersFromGroup, ColumnIds.RequesterRole, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.SetInRole, ColumnIds.strRole, System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Resources.Localization.DrawsLicense, ColumnIds.LicenceType, System.Data.SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // CustomViewParameters and RowClass read strRole, LibraryIconId, TileType, TileColor
            // and TargetHdSectionId from rowData under these names.
            AddDataColumn("iHdSectionRightsId", true);
            AddDataColumn("liHdSectionRightsHdSectionId");
            AddDataColumn("liHdSectionRightsPersonId");
            AddDataColumn("liHdSectionRightsRoleId");
            AddDataColumn("strRole");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileType");
            AddDataColumn("TileColor");
            AddDataColumn("TargetHdSectionId");
        }

        public override string DefaultSortExpression()
        {
            // The sort key is the person id column in both person and group mode.
            return "liHdSectionRightsPersonId ASC";
        }

    }
}
