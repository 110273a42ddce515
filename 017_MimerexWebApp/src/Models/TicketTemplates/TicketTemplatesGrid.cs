/*
 * Builds a server-side grid listing ticket templates the current user may see, optionally limited
 * to templates linked to one object (ObjectId). Each constructor declares the columns, including
 * one per template column value found in the database, before calling LoadState, and the
 * dictionary constructor applies ObjectId and ShowRemoved only after that. Select callbacks create
 * a TicketTemplateSelectResponse whose FormatQuery builds a pivoted SQL query from this grid's
 * ObjectId and ShowRemoved. CustomViewParameters turns each row's raw fields into the data the
 * cell views need, and RowClass styles archived rows.
 */
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Models.Database;
using System;
using Mimerex.WebApp.Models.Persons;
using Mimerex.API.Utils;
using Mimerex.WebApp.Models.Sections;
using Mimerex.WebApp.Models.Common;
using Mimerex.WebApp.Models.Tickets;

namespace Mimerex.WebApp.Models.TicketTemplates
{
    public class TicketTemplatesGrid : Grid.WebGrid
    {
        /// <summary>
        /// Profile key every constructor hands to the base grid.
        /// </summary>
        public const string PROFILE_NAME = "Console\\TicketTemplateListCtrl";

        public override bool CountTotalItems => true;

        /// <summary>
        /// When greater than zero, FormatQuery joins TicketTemplateNode and keeps only templates
        /// linked to that node id; zero or less lists all templates the user may see.
        /// </summary>
        public int ObjectId { get; set; }

        #region Constructors, properties

        /// <summary>
        /// Also runs first for the dictionary constructor, so columns and state exist before its
        /// values are applied.
        /// </summary>
        public TicketTemplatesGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();

            LoadState();
        }

        /// <summary>
        /// Unlike the dictionary constructor, ObjectId is set before columns are declared and state
        /// is loaded.
        /// </summary>
        public TicketTemplatesGrid(int objectId) : base(PROFILE_NAME)
        {
            ObjectId = objectId;

            AllowHighlight = true;
            AllowClickToUrl = true;

            DeclareColumns();

            LoadState();
        }

        /// <summary>
        /// Rebuilds the grid from callback data: a missing key keeps the default (ObjectId 0,
        /// ShowRemoved unchanged), while a present but malformed value makes int.Parse or
        /// bool.Parse throw. Example: {"ObjectId":"42","showRemoved":"true"} gives ObjectId 42 with
        /// removed templates shown.
        /// </summary>
        public TicketTemplatesGrid(Dictionary<string, string> additionalData) : this()
        {
            if (additionalData.ContainsKey("ObjectId"))
            {
                ObjectId = int.Parse(additionalData["ObjectId"]);
            }
            if (additionalData.ContainsKey("showRemoved"))
            {
                ShowRemoved = bool.Parse(additionalData["showRemoved"]);
            }
        }
        #endregion

        #region Callbacks
        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// Falls back to the localized default state only when the default profile returns null; an
        /// empty string from the profile is kept as is.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            string query = LoadDefaultStateFromDefaultProfile() ?? Resources.Localization.TicketTemplates_DefaultState;
            return query;
        }

        /// <summary>
        /// Sends ObjectId back as "ObjectId", the key the dictionary constructor reads, so later
        /// callbacks keep the object filter.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters["ObjectId"] = ObjectId.ToString();
        }

        /// <summary>
        /// A null model gives the initial-select response, otherwise one bound to the callback
        /// model; both keep this grid so FormatQuery can read ObjectId and ShowRemoved.
        /// </summary>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new TicketTemplateSelectResponse(this);
            }
            else
            {
                return new TicketTemplateSelectResponse(model, this);
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Runs once per column of a row and rewrites TileColor and LibraryIconId inside rowData
        /// before any column branch, so later branches read the converted strings. If the same row
        /// dictionary comes back, TryParse fails on the already converted text, so nothing is
        /// converted twice.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Color of ticket template tile
            if (rowData["TileColor"] != null)
            {
                // A stored integer color becomes a "#"-prefixed hex string; a value that is not an
                // integer is left untouched.
                if (int.TryParse(rowData["TileColor"]?.ToString(), out int colorInt))
                {
                    rowData["TileColor"] = $"#{((int?)colorInt).GetTileColorHexaString()}";
                }
            }

            // Solver
            if (dbColumn == ColumnIds.Solver.ToString())
            {
                // Uses the aliases SolverPersonId, Solver and SolverPortraitHash produced by
                // FormatQuery.
                return PortraitModel.GetPortraitCellData(rowData["SolverPersonId"], rowData["Solver"], rowData["SolverPortraitHash"], DisplayOptions.ShowTiles);
            }

            // SolverGroup
            if (dbColumn == ColumnIds.SolverGroup.ToString())
            {
                // A solver group has no person id or portrait hash, so only the group name is
                // passed.
                return PortraitModel.GetPortraitCellData(null, rowData["SolverGroup"], null, DisplayOptions.ShowTiles, false);
            }

            // Url to icon of template section
            if (rowData["LibraryIconId"] != null)
            {
                if (int.TryParse(rowData["LibraryIconId"]?.ToString(), out int libraryIconId))
                {
                    // Replaces the numeric icon id with a URL to the section icon action, sized by
                    // CacheParams.SectionIcons.
                    rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { id = libraryIconId, size = CacheParams.SectionIcons.Value });
                }
            }

            // Localized section
            if (dbColumn == ColumnIds.LocalizedSection.ToString())
            {
                Dictionary<string, object> ret = new Dictionary<string, object>();
                
                // Tile and color are the strings converted above (null when the row had none); the
                // tile counts as removed when RemovedDate is set, and tileType falls back to 1
                // when the row has no TileType.
                SectionTile section = new SectionTile()
                {
                    tile = (string)rowData["LibraryIconId"],
                    color = (string)rowData["TileColor"],
                    isShortcut = false,
                    isRemoved = rowData["RemovedDate"] != null,
                    tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : 1,
                    name = (string)rowData["LocalizedSection"]
                };
                
                ret.Add("section", section);
                return ret;
            }

            //Objects
            if (dbColumn == ColumnIds.Objects.ToString())
            {
                Dictionary<string, object> ret = new Dictionary<string, object>();
                // Text is added even when null, but an icon path only when the template is linked
                // to at least one object.
                ret.Add("text", rowData["Objects"]);

                if (rowData["Objects"] != null)
                {
                    // Objects comes from the template's lowest-id node link. Example: three linked
                    // nodes give the class and name of that node followed by ";...(+2)", with that
                    // node's icon.
                    ret.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], size = CacheParams.ObjectIcons.Value }));
                }
                // Archived templates are shown greyed out.
                ret.Add("isGrayedOut", rowData["RemovedDate"] != null);
                return ret;
            }

            //Vazba na kartu šablony
            if (dbColumn == ColumnIds.Name.ToString())
            {
                // Gives the Name cell the template name and id it needs to link to the template
                // card.
                return new Dictionary<string, object>
                {
                    { "ticketTemplateName", (string)rowData["Name"] },
                    { "ticketTemplateId", (int)rowData["id"] }
                };
            }
            // All other columns, custom ones included, use the base formatting.
            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Archived rows get the "grid-ticket-closed " class, trailing space included; active rows
        /// get an empty string.
        /// </summary>
        public override string RowClass(IDictionary<string, object> rowData)
        {
            string ret = "";
            if (rowData["RemovedDate"] != null)
            {
                ret += "grid-ticket-closed ";
            }
            return ret;
        }
        #endregion

        #region Column definitions
        //Column ordering
        /// <summary>
        /// Identifikátory sloupců v gridu
        /// </summary>
        public enum ColumnIds
        {
            /// <summary>
            /// Název šablony
            /// </summary>
            Name = 0,
            /// <summary>
            /// Popis
            /// </summary>
            Description,
            /// <summary>
            /// Služba
            /// </summary>
            LocalizedSection,
            /// <summary>
            /// Archivováno
            /// </summary>
            RemovedDate,
            /// <summary>
            /// Datum realizace
            /// </summary>
            NextDate,
            /// <summary>
            /// Realizátor
            /// </summary>
            Solver,
            /// <summary>
            /// Vybrat
            /// </summary>
            CheckBoxSelect,
            /// <summary>
            /// Odd
            /// </summary>
            sEmpty1,
            /// <summary>
            /// Even
            /// </summary>
            sEmpty2,
            /// <summary>
            /// Objekty
            /// </summary>
            Objects,
            /// <summary>
            /// Procesy
            /// </summary>
            Processes,
            /// <summary>
            /// Realizátorská skupina
            /// </summary>
            SolverGroup,
            /// <summary>
            /// Custom fields
            /// </summary>
            CustColsStartIndex = 1000
        }

        /// <summary>
        /// Order of the Add calls here is the declared column order. Each column's enum value ties
        /// it to CustomViewParameters, and the cell view path, when given, chooses the template
        /// that reads the dictionary returned there.
        /// </summary>
        public override void DeclareColumns()
        {
            //tticketemplate & HdSection 
            AddDbColumn<ColumnIds>(Resources.Localization.TicketTemplateName, ColumnIds.Name, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Resources.Localization.TicketTemplateDescription, ColumnIds.Description, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Resources.Localization.Service, ColumnIds.LocalizedSection, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn<ColumnIds>(Resources.Localization.TicketTemplateRemoved, ColumnIds.RemovedDate, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Resources.Localization.Planning, ColumnIds.NextDate, SqlDbType.DateTime, null, ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight);
            AddDbColumn<ColumnIds>(Resources.Localization.Solver, ColumnIds.Solver, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // Only the solver group column also allows filter variables.
            AddDbColumn<ColumnIds>(Resources.Localization.SolverGroup, ColumnIds.SolverGroup, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/PortraitCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);

            //Checkbox - output profile settings
            AddCheckboxColumn<ColumnIds>(ColumnIds.CheckBoxSelect, ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

            //lookup columns
            AddDbColumn<ColumnIds>(Resources.Localization.Objects, ColumnIds.Objects, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            // The Processes column is declared only when SD advanced workflow is activated, even
            // though the query always computes Processes.
            if (ActivationHelper.IsSDAdvancedWorkflowActivated)
            {
                AddDbColumn<ColumnIds>(Resources.Localization.AutomaticRequestCreationInProcesses, ColumnIds.Processes, SqlDbType.NVarChar, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            }

            // Queries the database on every grid construction, because all constructors call
            // DeclareColumns.
            AddCustomColumns();

            //data columns
            AddDataColumn("id", true);
            AddDataColumn("Name");
            AddDataColumn("Description");
            AddDataColumn("HdSectionId");
            AddDataColumn("RemovedDate");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileColor");
            AddDataColumn("TileType");
            AddDataColumn("lintIconId");
            AddDataColumn("SolverPersonId");
            AddDataColumn("SolverPortraitHash");
        }

        /// <summary>
        /// Adds one sortable column for each distinct column that has template values, titled in
        /// the current user's locale and skipped when tColumn.GetById returns null for its id.
        /// </summary>
        protected void AddCustomColumns()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string query = @"
                SELECT DISTINCT tc.iColumnId, tc.sColumn, tc.LocalizedTitle 
                FROM TicketTemplateColumnValue ttcv
                JOIN vColumnLoc tc ON ttcv.ColumnId = tc.iColumnId AND tc.ColumnLocaleId = @iLocaleId";
                // Runs inside the scope's transaction so it shares the ambient connection state.
                IEnumerable<object> result = scope.Connection.Query(query, new
                {
                    iLocaleId = PersonPrincipal.CurrentPerson.LocaleId(),
                }, scope.Transaction);

                foreach (dynamic row in result)
                {
                    int iColumnId = row.iColumnId;

                    tColumn tCol = tColumn.GetById(iColumnId, false);

                    if (tCol != null)
                    {
                        string sName = row.sColumn;
                        string sTitle = row.LocalizedTitle;

                        // Id columns are renamed to the display fields the query joins in:
                        // sla.sSla and account.sAccount.
                        if (sName == "liHdTicketSlaId") { sName = "sSla"; }
                        else if (sName == "RelatedAccountId") { sName = "sAccount"; }

                        // These two take request name and description titles from resources
                        // instead of the localized column title.
                        if (sName == "sHdTicket") { sTitle = Resources.Localization.RequestName; }
                        else if (sName == "mHdTicketNotice") { sTitle = Resources.Localization.RequestDescription; }

                        // Custom column indexes start at CustColsStartIndex so they stay apart
                        // from the fixed ColumnIds. Example: column id 57 gets index 1057.
                        AddColumn(sTitle, sName, tCol.DbType, null, ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, precision: tCol.Precision).Index = (int)ColumnIds.CustColsStartIndex + iColumnId;
                    }
                }
            }
        }

        /// <summary>
        /// Rows sort by template name, ascending, unless saved state says otherwise.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return "Name ASC";
        }
        #endregion

        #region Data select classes

        /// <summary>
        /// Třída pro provedení selectu read záznamů ticket templates
        /// </summary>
        public class TicketTemplateSelectResponse : SelectCallbackResponse
        {
            public TicketTemplateSelectResponse(TicketTemplatesGrid grid) : base(grid) { }

            public TicketTemplateSelectResponse(CallbackModel model, TicketTemplatesGrid grid) : base(model, grid) { }


            protected override void FormatQuery()
            {
                _query = $@"SELECT * FROM (
				    SELECT 
					    tt.*, 
					    thds.LocalizedSection, 
                        thds.LibraryIconId,
                        thds.TileColor,
                        thds.TileType,
					    val.*, 
					    sla.sSla,
					    account.sAccount,
					    solver.sPerson as Solver,
                        solver.iPersonId as SolverPersonId,
                        RSOLVERGROUP.sRole as SolverGroup,
                        solver.PersonPortraitHash as SolverPortraitHash,
                        O.Objects,
                        O.lintIconId,
	                    Processes = RS.TicketType + CASE WHEN RS.ProcessesCount > 1 THEN ' ...' ELSE '' END
					    FROM TicketTemplate tt 
                        ------ pouze navazane na urcity objekt --------- 
						{(((TicketTemplatesGrid)_grid).ObjectId > 0 ? "JOIN TicketTemplateNode TTNo on TTNo.TicketTemplateId = tt.id " : "")} --------------------------------- 
                        LEFT JOIN vHdSectionLoc thds ON tt.HdSectionId = thds.iHdSectionId and thds.iHdSectionLocaleId = @iLocaleId
					    LEFT JOIN ( 
						    SELECT ttcv.TicketTemplateId, 
						    CASE WHEN ttcv.DataType = 'bit' THEN CASE WHEN ttcv.DefaultValue = -1 THEN YesStr.LocalizedString ELSE NoStr.LocalizedString END 
							    ELSE ttcv.LocalizedDefaultValue END as DefaultValue, 
						    c.sColumn
						    FROM vTicketTemplateColumnValueLoc ttcv 
							    JOIN tColumn c ON c.iColumnId=ttcv.ColumnId 
                                LEFT JOIN vStringLoc YesStr ON YesStr.iStringId = 62 and YesStr.StringLocaleId = @iLocaleId
                                LEFT JOIN vStringLoc NoStr ON NoStr.iStringId = 63 and NoStr.StringLocaleId = @iLocaleId
						    WHERE TicketTemplateColumnValueLocaleId = @iLocaleId 
						    ) piv PIVOT 
						    (MAX(DefaultValue) 
						    FOR sColumn IN ({GetListOfColumns()}) 
					    ) val ON val.TicketTemplateId=tt.id 
					    LEFT JOIN tSla sla ON sla.iSlaId = val.liHdTicketSlaId
					    LEFT JOIN tAccount account ON account.iAccountId = val.RelatedAccountId
					    LEFT JOIN tPerson solver ON tt.SolverId = solver.iPersonId
                        LEFT JOIN tRole AS RSOLVERGROUP ON tt.SolverGroupId = RSOLVERGROUP.iRoleId
                        LEFT JOIN (select C.txtClass + ' ' + N.txtName + 
			                        (case when TNMIN.cnt < 2 then '' else ';...(+' + CAST(TNMIN.cnt - 1 as nvarchar(8)) + ')' end) as Objects, TTN.TicketTemplateId, N.lintIconId
		                        from 
			                        (select min(id) id, count(id) cnt from TicketTemplateNode
			                        group by TicketTemplateId) TNMIN
		                        join TicketTemplateNode TTN on TNMIN.id = TTN.id
		                        join tblNode N on TTN.NodeId = N.intNodeId
		                        join vClass C on N.lintClassId = C.intClassId) O ON O.TicketTemplateId = tt.id
                        LEFT JOIN (SELECT RTR.TicketTemplateId, MIN(TT.TicketType) TicketType, COUNT(TT.TicketType) ProcessesCount 
				                FROM TicketType TT
                                JOIN TicketState TS ON TS.TicketTypeId = TT.id
				                JOIN RelatedTicketRule RTR ON TS.id = RTR.TicketStateId
				                GROUP BY RTR.TicketTemplateId) AS RS ON RS.TicketTemplateId = tt.id
					    WHERE
                        ------ pouze navazane na urcity objekt --------- 
						{(((TicketTemplatesGrid)_grid).ObjectId > 0 ? "TTNo.NodeId = @objectId AND " : "")} --------------------------------- 
                        (@isAdmin=1 OR (tt.HdSectionId IN (SELECT HdSectionId FROM HdSectionManager WHERE PersonId = @currentPersonId)) 
					        OR (tt.HdSectionId IN (SELECT HdSectionId FROM vHdSectionOperator WHERE PersonId = @currentPersonId))
                            OR (tt.HdSectionId IN (SELECT HdSectionId FROM HdSectionSolver WHERE PersonId = @currentPersonId)))
                    ) AS templates 
                    WHERE templates.RemovedDate IS NULL OR @showRemoved = 1 ";

                // Parameters bound to the placeholders used in the query text.
                _whereParameters.Add("currentPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                _whereParameters.Add("showRemoved", _grid.ShowRemoved, DbType.Boolean);
                _whereParameters.Add("iLocaleId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                // @objectId appears in the query only when ObjectId is positive, so it is bound
                // only then, keeping the join, the predicate and the parameter together.
                if (((TicketTemplatesGrid)_grid).ObjectId > 0)
                {
                    _whereParameters.Add("objectId", ((TicketTemplatesGrid)_grid).ObjectId, System.Data.DbType.Int32);
                }
                // Sets @isAdmin from HaveGlobalRole with the combined OPERATOR_ADMIN, SD_MANAGER
                // and SU_MANAGER flags.
                _whereParameters.Add("isAdmin", PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId,
                    PersonRights.GlobalRoles.OPERATOR_ADMIN | PersonRights.GlobalRoles.SD_MANAGER | PersonRights.GlobalRoles.SU_MANAGER), DbType.Boolean);
            }

            /// <summary>
            /// Vypíše názvy sloupců se kterými chci pracovat v gridu
            /// </summary>
            protected string GetListOfColumns()
            {
                // Builds the PIVOT column list from distinct column names of tHdTicket and
                // tHdTicketCust that have template values, each bracketed with "]" doubled so the
                // name stays one bracketed identifier.
                string listOfColumns = "";

                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    string query = @"SELECT DISTINCT
			            sColumn
			            FROM TicketTemplateColumnValue ttcv LEFT JOIN tColumn tc ON ttcv.ColumnId = tc.iColumnId
			            WHERE sTable = 'tHdTicket' OR sTable = 'tHdTicketCust'";
                    IEnumerable<object> result = scope.Connection.Query(query);
                    foreach (dynamic row in result)
                    {
                        string columnName = ((string)row.sColumn)?.Replace("]", "]]");
                        if (listOfColumns == "")
                            listOfColumns = "[" + columnName + "]";
                        else
                            listOfColumns += ",[" + columnName + "]";
                    }
                    // The four columns are always there: with no rows the list is exactly those,
                    // which keeps the PIVOT IN list from being empty and lets the query refer to
                    // val.liHdTicketSlaId and val.RelatedAccountId.
                    if (listOfColumns == "")
                    {
                        listOfColumns = "[liHdTicketSlaId],[RelatedAccountId],[Impact],[Urgency]";
                    }
                    else
                    {
                        // Each missing one is appended. Example: rows Impact and sHdTicket give
                        // "[Impact],[sHdTicket],[liHdTicketSlaId],[RelatedAccountId],[Urgency]".
                        if (!listOfColumns.Contains("[liHdTicketSlaId]"))
                        {
                            listOfColumns += ",[liHdTicketSlaId]";
                        }
                        if (!listOfColumns.Contains("[RelatedAccountId]"))
                        {
                            listOfColumns += ",[RelatedAccountId]";
                        }
                        if (!listOfColumns.Contains("[Impact]"))
                        {
                            listOfColumns += ",[Impact]";
                        }
                        if (!listOfColumns.Contains("[Urgency]"))
                        {
                            listOfColumns += ",[Urgency]";
                        }
                    }
                }
                return listOfColumns;
            }
        }
        #endregion Data select classes
    }
}
