/*
 * Shows ticket templates in a grid and decides which columns and rows appear. Declaring the
 * columns runs a query, so each ticket or ticket custom field that any template gives a default
 * value becomes its own column. The nested select response builds the row query: it pivots those
 * stored defaults into columns and joins section, SLA, account, impact/urgency text and linked
 * objects. It then filters rows by section roles and the optional section. CustomViewParameters
 * turns raw row values into the data used by the section and object cell views, and
 * OnInitialSelect sends PersonId and SectionId back under the same keys the dictionary constructor
 * reads.
 */
namespace Mimerex.WebApp.Models.TicketTemplates
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using Mimerex.API.Utils;
    using Mimerex.WebApp.Infrastructure;
    using Mimerex.WebApp.Infrastructure.Data;
    using Mimerex.WebApp.Models.Grid;
    using Mimerex.WebApp.Models.Grid.Callbacks;
    using Mimerex.WebApp.Models.Sections;
    using Mimerex.WebApp.Resources;
    using Dapper;
    using HtmlAgilityPack;

    public class TicketTemplatesListGrid : WebGrid
    {
        public const string ProfileName = @"WebApp\TicketTemplateList";

        public int PersonId { get; set; }

        public bool ServiceCatalogueUsed { get; set; }

        public bool SelectAllTemplates { get; set; }

        public int? SectionId { get; set; }

        public TicketTemplatesListGrid(Dictionary<string, string> additionalData)
            : base(ProfileName)
        {
            // Both keys must be present, because the indexer throws on a missing key; PersonId
            // must also parse, while an unparsable SectionId such as "" becomes null.
            PersonId = int.Parse(additionalData["PersonId"]);
            SectionId = int.TryParse(additionalData["SectionId"], out int sectionId) ? sectionId : null;
            // With no section, the role-based WHERE clause in FormatQuery is skipped, so every
            // non-removed template is listed.
            SelectAllTemplates = SectionId == null;
            ShowViews = false;
            AllowHighlight = true;
            DeclareColumns();
        }

        /// <summary>
        /// This constructor leaves PersonId at 0, SectionId null and SelectAllTemplates false, so
        /// FormatQuery still adds the role filter and binds personId as 0.
        /// </summary>
        public TicketTemplatesListGrid()
            : base(ProfileName)
        {
            ShowViews = false;
            AllowHighlight = true;
            DeclareColumns();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// When the default profile has no stored state (null), the localized grid name resource is
        /// used as the initial profile value.
        /// </summary>
        public override string GetInitialProfileValue()
            => LoadDefaultStateFromDefaultProfile() ?? Mimerex.WebApp.Resources.Localization.TicketTemplatesGrid;

        public override void DeclareColumns()
        {
            // The Service and Objects columns name cell views; the values those views need come
            // from CustomViewParameters.
            AddColumn(Localization.TicketTemplateName, "Name", System.Data.SqlDbType.NVarChar, null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddColumn(Localization.TicketTemplateDescription, "Description", System.Data.SqlDbType.NVarChar, null,
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddColumn(Localization.Service, "sHdSection", System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/SectionCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            AddColumn(Localization.Objects, "Objects", System.Data.SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // Hidden data columns keep these values in each row so CustomViewParameters can read
            // them, even though they are not shown.
            AddDataColumn("HdSectionId");
            AddDataColumn("id");
            AddDataColumn("LibraryIconId");
            AddDataColumn("TileColor");
            AddDataColumn("TileType");
            AddDataColumn("lintIconId");

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                // One grid column is declared for every ticket or ticket custom field that some template
                // gives a default value, so the set of columns depends on the data at construction time.
                IEnumerable<dynamic> columns = scope.Connection.Query(@"
			            SELECT DISTINCT iColumnId,sColumn,sTitle 
                        FROM TicketTemplateColumnValue ttcv 
                        JOIN tColumn tc ON ttcv.ColumnId = tc.iColumnId
                        WHERE sTable = 'tHdTicket' OR sTable = 'tHdTicketCust'", new { }, scope.Transaction);
                foreach (dynamic column in columns)
                {
                    // Foreign-key columns are renamed to the display columns the row query
                    // produces through its joins: the SLA id maps to sSla from tSla, the account
                    // id to sAccount, and impact and urgency to their tColumnValue texts.
                    string name = column.sColumn;
                    if (name == "liHdTicketSlaId")
                    {
                        name = "sSla";
                    }
                    else if (name == "RelatedAccountId")
                    {
                        name = "sAccount";
                    }
                    else if (name == "Impact")
                    {
                        name = "ImpactText";
                    }
                    else if (name == "Urgency")
                    {
                        name = "UrgencyText";
                    }

                    string title = column.sTitle;
                    // The subject and description fields get localized titles instead of the
                    // sTitle stored in tColumn.
                    if (name == "sHdTicket")
                    {
                        title = Localization.Subject;
                    }
                    else if (name == "mHdTicketNotice")
                    {
                        title = Localization.Description;
                    }

                    ColumnDefinition col = AddColumn(title, name, System.Data.SqlDbType.NVarChar, null,
                        ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
                    // The index is derived from the database column id, for example iColumnId 12
                    // gives 4108, so each dynamic column's index follows from its tColumn id.
                    col.Index = 4096 + column.iColumnId;
                }
            }
        }

        /// <summary>
        /// TileColor and LibraryIconId are rewritten in rowData itself, before the column check, so
        /// the section cell sees the converted values. A later call on the same row leaves them
        /// unchanged, because "#..." and a URL no longer parse as integers.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (rowData["TileColor"] != null &&
                int.TryParse(rowData["TileColor"]?.ToString(), out int color))
            {
                // The stored integer colour becomes a CSS-style hex string with a leading '#'.
                rowData["TileColor"] = "#" + StringExtensions.GetTileColorHexaString(color);
            }

            if (rowData["LibraryIconId"] != null &&
                int.TryParse(rowData["LibraryIconId"]?.ToString(), out int libraryIconId))
            {
                // The numeric icon id becomes the Section/Icon action URL, with the section icon
                // cache time as a route value.
                rowData["LibraryIconId"] = UrlHelper.DefaultAction("Icon", "Section", new { id = libraryIconId, cacheTime = CacheParams.SectionIcons.Value });
            }

            if (dbColumn == "sHdSection")
            {
                var htmlResult = new Dictionary<string, object>();
                var sectionTile = new SectionTile
                {
                    tile = (string)rowData["LibraryIconId"],
                    color = (string)rowData["TileColor"],
                    isShortcut = false,
                    isRemoved = false,
                    tileType = rowData["TileType"] != null ? (int)rowData["TileType"] : (int)SectionTile.ETileType.gttLibraryOrUploaded,
                    name = (string)rowData["sHdSection"],
                };
                htmlResult.Add("section", sectionTile);
                return htmlResult;
            }
            else if (dbColumn == "Objects")
            {
                var htmlResult = new Dictionary<string, object>();
                // The text is added even when null, but the icon URL is added only when the row
                // has linked objects; the icon id comes from the hidden lintIconId column.
                htmlResult.Add("text", rowData["Objects"]);
                if (rowData["Objects"] != null)
                {
                    htmlResult.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], cacheTime = CacheParams.ObjectIcons.Value }));
                }

                htmlResult.Add("isGrayedOut", false);
                return htmlResult;
            }

            // Any column other than sHdSection and Objects uses the base grid's parameters.
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override string DefaultSortExpression()
            => "Name ASC";

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            response.AdditionalParameters[nameof(PersonId)] = PersonId.ToString();
            // A null SectionId becomes "", which int.TryParse in the dictionary constructor turns
            // back into null.
            response.AdditionalParameters[nameof(SectionId)] = SectionId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model uses the grid-only base constructor; otherwise the callback model is
            // passed on as well.
            return model == null
                ? new TicketTemplatesListSelectResponse(this)
                : new TicketTemplatesListSelectResponse(model, this);
        }

        #region Internal classes

        public class TicketTemplatesListSelectResponse : SelectCallbackResponse
        {
            public bool serviceCatalogueUsed = false;
            public TicketTemplatesListSelectResponse(TicketTemplatesListGrid grid)
                : base(grid)
            {
                // nothing to do
            }

            public TicketTemplatesListSelectResponse(CallbackModel model, TicketTemplatesListGrid grid)
                : base(model, grid)
            {
                // nothing to do
            }

            /// <summary>
            /// The inner SELECT holds the joins and the optional role filter, while the outer
            /// "templates" query applies the RemovedDate and section filters to the aliased result.
            /// The parameters the inner SQL always uses (localeId, yesString, noString) are added
            /// last, whichever branches ran.
            /// </summary>
            protected override void FormatQuery()
            {
                // Each template's column defaults are pivoted into one row, with MAX picking the
                // value per column; bit columns show @yesString when the stored value is -1 and
                // @noString otherwise. The Objects subquery takes the node with the lowest id per
                // template and appends a count suffix: three nodes give "Class Name;...(+2)",
                // while one node gives just "Class Name".
                _query = $@"
					SELECT * FROM (
					SELECT
					tt.*,
					thds.LocalizedSection as sHdSection,
                    thds.LibraryIconId,
                    thds.TileColor,
                    thds.TileType,
					val.*,
					sla.sSla,
					account.sAccount,
					columnValueImpact.mColumnValue as ImpactText,
					columnValueUrgency.mColumnValue as UrgencyText,
                    O.Objects,
                    O.lintIconId
				FROM TicketTemplate tt LEFT JOIN vHdSectionLoc thds ON tt.HdSectionId = thds.iHdSectionId and thds.iHdSectionLocaleId=@localeId
					LEFT JOIN (
						SELECT ttcv.TicketTemplateId,
						CASE WHEN c.Type = 'bit'
						THEN CASE WHEN ttcv.DefaultValue = -1 THEN @yesString ELSE @noString end
						ELSE ttcv.DefaultValue end as DefaultValue,
						c.sColumn
						FROM TicketTemplateColumnValue ttcv
							join tColumn c ON c.iColumnId=ttcv.ColumnId
					) piv pivot
					(
						MAX(DefaultValue)
						FOR sColumn IN ({GetListOfColumns()} )
					) val ON val.TicketTemplateId=tt.id
					LEFT JOIN tSla sla ON sla.iSlaId = val.liHdTicketSlaId
					LEFT JOIN tAccount account ON account.iAccountId = val.RelatedAccountId
					LEFT JOIN tColumnValue columnValueImpact ON columnValueImpact.iColumnValueId = val.Impact
					LEFT JOIN tColumnValue columnValueUrgency ON columnValueUrgency.iColumnValueId = val.Urgency
                    LEFT JOIN (select C.txtClass + ' ' + N.txtName + 
			                (case when TNMIN.cnt < 2 then '' else ';...(+' + CAST(TNMIN.cnt - 1 as nvarchar(8)) + ')' end) as Objects, TTN.TicketTemplateId, N.lintIconId
		                from 
			                (select min(id) id, count(id) cnt from TicketTemplateNode
			                group by TicketTemplateId) TNMIN
		                join TicketTemplateNode TTN on TNMIN.id = TTN.id
		                join tblNode N on TTN.NodeId = N.intNodeId
		                join vClass C on N.lintClassId = C.intClassId) O ON O.TicketTemplateId = tt.id";

                // when SelectAllTemplates - show all routine templates -
                // no need to filter them by routine default sections
                if (!((TicketTemplatesListGrid)_grid).SelectAllTemplates)
                {
                    // Two people are checked here. The current principal must be a manager,
                    // operator or solver of the template's section, and the grid's PersonId must
                    // have SLA access to it. Sections that have a new-ticket URL set are excluded.
                    _query += @"
					WHERE ((tt.HdSectionId IN (SELECT HdSectionId FROM HdSectionManager WHERE PersonId = @currentPersonId))
					OR (tt.HdSectionId IN (SELECT HdSectionId FROM vHdSectionOperator WHERE PersonId = @currentPersonId))
					OR (tt.HdSectionId IN (SELECT HdSectionId FROM HdSectionSolver WHERE PersonId = @currentPersonId)))
					AND (tt.HdSectionId IN(SELECT DISTINCT liSlaAccessHdSectionId FROM vSlaAccess VSA
					LEFT JOIN tHdSection THS ON VSA.liSlaAccessHdSectionId = THS.iHdSectionId
					WHERE VSA.liSlaAccessPersonId = @personId AND THS.sHdSectionNewHdTicketUrl IS NULL)) ";

                    _whereParameters.Add("currentPersonId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                    _whereParameters.Add("personId", ((TicketTemplatesListGrid)_grid).PersonId, DbType.Int32);
                }

                // removed templates should never be selected -> always filter by where removedDate is null
                _query += ") AS templates WHERE templates.RemovedDate IS NULL";

                // The section filter is applied on the outer query, after the role filter, so it
                // can only narrow the rows further.
                if (((TicketTemplatesListGrid)_grid).SectionId != null)
                {
                    _query += " AND templates.HdSectionId = @sectionId";
                    _whereParameters.Add("sectionId", ((TicketTemplatesListGrid)_grid).SectionId, DbType.Int32);
                }

                _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                _whereParameters.Add("yesString", Localization.Yes, DbType.String);
                _whereParameters.Add("noString", Localization.No, DbType.String);
            }

            /// <summary>
            /// Builds the bracketed column list for the PIVOT. The four columns the outer query
            /// joins on (val.liHdTicketSlaId, RelatedAccountId, Impact, Urgency) are always
            /// included, because a column missing from the pivot output would make those references
            /// invalid.
            /// </summary>
            private string GetListOfColumns()
            {
                string result = string.Empty;
                using (ScopeInfo scope = ConnectionScope.Get())
                {
                    IEnumerable<dynamic> columns = scope.Connection.Query(@"
			            SELECT DISTINCT 
			            	sColumn 
			            FROM TicketTemplateColumnValue ttcv LEFT JOIN tColumn tc ON ttcv.ColumnId = tc.iColumnId 
			            WHERE sTable = 'tHdTicket' OR sTable = 'tHdTicketCust' ", new { }, scope.Transaction);
                    foreach (dynamic column in columns)
                    {
                        // Doubling ']' keeps a column name that contains a bracket inside its own
                        // [ ] quoting.
                        string columnName = ((string)column.sColumn)?.Replace("]", "]]");
                        if (result == string.Empty)
                        {
                            result = "[" + columnName + "]";
                        }
                        else
                        {
                            result += ",[" + columnName + "]";
                        }
                    }

                    if (result == string.Empty)
                    {
                        // With no stored defaults the pivot still needs the four joined columns,
                        // so only those are returned.
                        return "[liHdTicketSlaId],[RelatedAccountId],[Impact],[Urgency]";
                    }
                    else
                    {
                        // Matching on the bracketed form avoids adding a column that is already in
                        // the list, for example a query returning only Priority yields
                        // "[Priority],[liHdTicketSlaId],[RelatedAccountId],[Impact],[Urgency]".
                        if (!result.Contains("[liHdTicketSlaId]"))
                        {
                            result += ",[liHdTicketSlaId]";
                        }

                        if (!result.Contains("[RelatedAccountId]"))
                        {
                            result += ",[RelatedAccountId]";
                        }

                        if (!result.Contains("[Impact]"))
                        {
                            result += ",[Impact]";
                        }

                        if (!result.Contains("[Urgency]"))
                        {
                            result += ",[Urgency]";
                        }
                    }
                }

                return result;
            }
        }

        #endregion
    }
}
