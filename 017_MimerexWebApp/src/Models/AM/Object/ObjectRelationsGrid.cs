/*
 * Builds the relations grid shown in an object's detail. It declares fixed, module-gated and
 * dynamic attribute columns, turns row values into per-cell view parameters and row CSS classes,
 * and routes client callbacks to select or expand responses. The object is identified by NodeId,
 * which OnInitialSelect writes into the callback's additional parameters under "nodeId" and the
 * dictionary constructor reads back. For "select", the nested response loads the base relations
 * query and fills its placeholders from the active view. It then binds the node and locale
 * parameters and wraps the result in a temp-table query whose shape depends on whether the view
 * filters Direct to true.
 */
using Mimerex.API.Common;
using static Mimerex.Global.ModuleInfo;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Models.AM.Object
{
    /// <summary>
    /// Object's Relations grid class for ASSET module within OBJECT detail.
    /// </summary>
    public class ObjectRelationsGrid : WebGrid
    {
        /// <summary>
        /// Profile key passed to the base grid, under which this grid's state is kept.
        /// </summary>
        public const string PROFILE_NAME = @"AM\ObjectRelations";
        public const string COLUMN_PREFIX = "K_"; // prefix for dynamic columns created for object attributes 

        /// <summary>
        /// Column identifiers; their numeric values are what
        /// IsActiveViewFilteredToDirectRelationsOnly compares against column indexes, so Direct
        /// must keep value 10 or that check stops matching.
        /// </summary>
        public enum ColumnIds
        {
            cCheckBoxSelect = 0,
            ObjectType = 1,
            ObjectName = 2,
            RelationType = 3,
            StartObjectName = 4,
            IsAffected = 5,
            Affects = 6,
            ObjectHealth = 7,
            PathInTree = 8,
            StartObjectType = 9,
            Direct = 10,
            RequiredRelationFieldAlertText = 11
        };

        /// <summary>
        /// Object whose relations are listed; it stays 0 when never set, and that 0 is what
        /// FormatQuery then binds as "nodeId".
        /// </summary>
        public int NodeId { get; set; }

        /// <summary>
        /// Chains to the parameterless constructor first, so columns are declared and state loaded
        /// before NodeId is assigned.
        /// </summary>
        public ObjectRelationsGrid(int nodeId) : this()
        {
            this.NodeId = nodeId;

        }
        /// <summary>
        /// DeclareColumns runs before LoadState, so whatever state is loaded finds the full column
        /// set, including the module-gated health column.
        /// </summary>
        public ObjectRelationsGrid() : base(PROFILE_NAME)
        {
            this.ProfileType = GridProfileType.AM;

            this.ViewOptions.AllowRelationsBrowsing = true;
            this.AllowHighlight = true;
            this.AllowClickToUrl = true;

            DeclareColumns();

            LoadState();
        }

        public ObjectRelationsGrid(Dictionary<string, string> additionalData) : this()
        {
            // A missing key leaves NodeId at 0; a null dictionary throws here.
            if (additionalData.ContainsKey("nodeId"))
            {
                // TryParse sets nodeId to 0 when the text is not an integer, so bad input silently
                // yields node 0 rather than an error.
                int.TryParse(additionalData["nodeId"], out int nodeId);
                this.NodeId = nodeId;
            }
        }
        public override bool EmptyInitialSelect()
        {
            return true;
        }
        public override string GetInitialProfileValue()
        {
            return Mimerex.WebApp.Resources.Localization.Asset_ObjectRelations_StateString;
        }

        /// <summary>
        /// The "nodeId" key written here is the same key the dictionary constructor reads, which
        /// lets a grid rebuilt from callback data keep the object id.
        /// </summary>
        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            //Set the assetId to the callback. To be able to process select
            response.AdditionalParameters["nodeId"] = this.NodeId.ToString();

        }

        /// <summary>
        /// If callback has been initiated by the client (Mode=R) then handle this object. Otherwise return new object.
        /// </summary>
        /// <param name="model">callback model</param>
        /// <returns>response callback</returns>
        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // Without a callback model, the response is built from the grid alone.
            if (model == null)
                return new ObjectRelationsSelectResponse(this);

            return new ObjectRelationsSelectResponse(model, this);
        }

        public override async Task<CallbackResponse> HandleCallbackAsync(CallbackModel model)
        {
            CallbackResponse resp = null;
            // Null model and any callback name other than "select" or "expandObjectRelations" both
            // return null, so callers must handle a null response.
            if (model == null)
                return null;

            switch (model.callback)
            {
                case "select":
                    resp = new ObjectRelationsSelectResponse(model, this);
                    await resp.ExecuteAsync();
                    break;
                case "expandObjectRelations":
                    resp = new GetObjectRelationsCallbackResponse(model, this);
                    await resp.ExecuteAsync();
                    break;
                default:
                    break;
            }

            return resp;
        }

        /// <summary>
        /// Create classes for the row.
        /// </summary>
        /// <param name="rowData">Dictionary with all the values of the row. Keys are in this format: column.Name</param>
        /// <returns>Concatenated class names for the row (selector)</returns>
        public override string RowClass(IDictionary<string, object> rowData)
        {
            // Example: NodeId 42, guid "abc", relationParent 7 gives "nodeId-42 guid-abc
            // relation-row-7  " followed by the base classes; the doubled spaces are harmless as
            // class separators. The indexer throws if a key is absent, and DeclareColumns adds all
            // three as data columns.
            var clsNames = String.Concat("nodeId-", rowData["NodeId"]?.ToString());

            // The guid and relation-row classes are added only when the value is non-empty, so
            // top-level rows get just the nodeId class.
            if (!String.IsNullOrEmpty(rowData["guid"]?.ToString()))
                clsNames += " guid-" + rowData["guid"] + " ";

            if (!String.IsNullOrEmpty(rowData["relationParent"]?.ToString()))
                clsNames += " relation-row-" + rowData["relationParent"] + " ";

            clsNames += " " + base.RowClass(rowData);

            return clsNames;
        }


        /// <summary>
        /// Returns additional parameters needed for some of the cells.
        /// </summary>
        /// <param name="dbColumn">Name of the cell</param>
        /// <param name="rowData">List of values this cell is made of (ie. LastName + FirstName for PersonName)</param>
        /// <returns>Key is a name of view's parameter, value is a value of the param</returns>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "ObjectType")
            {
                var kindCust = new Dictionary<string, object>
                {
                        { "text", rowData["ObjectType"] }
                };

                // The icon URL is built only for rows that have a type; the icon id comes from the
                // hidden lintIconId data column.
                if (rowData["ObjectType"] != null)
                    kindCust.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], type = CacheParams.ObjectIcons.Value }));

                kindCust.Add("isGrayedOut", false);

                return kindCust;
            }
            else if (dbColumn == "StartObjectType")
            {
                var kindCust = new Dictionary<string, object>
                {
                        { "text", rowData["StartObjectType"] }
                };

                // Same shape as the ObjectType cell, but the icon id is read from
                // StartObjectTypeIcon.
                if (rowData["StartObjectType"] != null)
                    kindCust.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["StartObjectTypeIcon"], type = CacheParams.ObjectIcons.Value }));

                kindCust.Add("isGrayedOut", false);

                return kindCust;
            }
            else if (dbColumn == "ObjectName")
            {
                // The ObjectName branch relies on NodeId and relationLevel holding values, since
                // both are unboxed to int.
                var RelationsCustom = new Dictionary<string, object>
                {
                        { "type", "Object" },
                        { "name", (string)rowData["ObjectName"] },
                        { "entityId", (int)rowData["NodeId"] },
                        { "browsingEnabled", this.ActiveView.RelationsBrowsing },
                        { "relationsBrowsing", (int?)rowData["showRelationsArrow"] > 0 },
                        { "relationLevel", (int)rowData["relationLevel"] }
                };
                return RelationsCustom;
            }
            else if (dbColumn.StartsWith(COLUMN_PREFIX))
            {
                return new Dictionary<string, object>
                {
                    { "value", rowData[dbColumn] },
                    { "formatWithoutTime", null }
                };
            }
            else if (dbColumn == "ObjectHealth")
            {
                var ObjectHealthCust = new Dictionary<string, object>();
                var icons = new List<Tuple<string, string, string>>();

                // An icon is built only when both the health text and HealthId exist. HealthId is
                // declared only when the health column is, so this branch runs only when AA or
                // ABAM is activated.
                if (!String.IsNullOrEmpty((string)rowData["ObjectHealth"]) &&
                    rowData["HealthId"] != null)
                {
                    var text = new ObjectHealthViewModel((int)rowData["HealthId"], (string)rowData["ObjectHealth"]);
                    icons.Add(new Tuple<string, string, string>(text.IconClass, "", text.Tooltip));
                }
                else
                    icons.Add(new Tuple<string, string, string>(null, null, null));

                ObjectHealthCust.Add("showText", true);

                ObjectHealthCust.Add("icons", icons);

                return ObjectHealthCust;
            }
            else if (dbColumn == "RequiredRelationFieldAlertText")
            {
                var WarningCustom = new Dictionary<string, object>();
                var icons = new List<Tuple<string, string, string>>();

                // Tuple items are icon name, CSS class and text; the alert text doubles as the
                // icon's text.
                if (!String.IsNullOrEmpty((string)rowData["RequiredRelationFieldAlertText"]))
                    icons.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", (string)rowData["RequiredRelationFieldAlertText"]));
                else
                    icons.Add(new Tuple<string, string, string>(null, null, null));

                WarningCustom.Add("showText", true);
                WarningCustom.Add("icons", icons);

                return WarningCustom;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Declare columns in the GRID object in the exact order. Indexes will be auto added.
        /// </summary>
        public override void DeclareColumns()
        {
            // Holds the health column definition so its sort order can be changed after it is
            // created.
            ColumnDefinition defChanged = null;

            AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect,
                ColumnDefinition.EGridListHeaderDataFlag.gccfNoFilter | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignCenter | ColumnDefinition.EGridListHeaderDataFlag.gccfPermanentCheckbox);

            // Declaration order sets on-screen order, which differs from the enum values; this
            // column is 11 in the enum but comes second.
            AddDbColumn<ColumnIds>(Localization.Warning, ColumnIds.RequiredRelationFieldAlertText, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn<ColumnIds>(Localization.ObjectType, ColumnIds.ObjectType, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml",
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn<ColumnIds>(Localization.ObjectName, ColumnIds.ObjectName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/RelationsCell.cshtml",
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables | ColumnDefinition.EGridListHeaderDataFlag.gccfName);

            AddDbColumn<ColumnIds>(Localization.RelationType, ColumnIds.RelationType, SqlDbType.NVarChar, null,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);            

            AddDbColumn<ColumnIds>(Localization.StartObjectName, ColumnIds.StartObjectName, SqlDbType.NVarChar, null,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);            

            AddDbColumn<ColumnIds>(Localization.IsAffected, ColumnIds.IsAffected, SqlDbType.Bit, null,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);            

            AddDbColumn<ColumnIds>(Localization.Affects, ColumnIds.Affects, SqlDbType.Bit, null,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn<ColumnIds>(Localization.Direct, ColumnIds.Direct, SqlDbType.Bit, null,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn<ColumnIds>(Localization.PathInTree, ColumnIds.PathInTree, SqlDbType.NVarChar, null,
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAllowFilterVariables);

            AddDbColumn<ColumnIds>(Localization.StartObjectType, ColumnIds.StartObjectType, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml",
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

            // The health column and its hidden HealthId source appear only when AA or ABAM is
            // activated.
            if (Mimerex.API.Common.Activation.IsModuleActivated(ModuleId.AA) || Mimerex.API.Common.Activation.IsModuleActivated(ModuleId.ABAM))
            {
                defChanged = AddDbColumn<ColumnIds>(Localization.ObjectHealth, ColumnIds.ObjectHealth, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
                flags: ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);

                // Sorting by HealthId orders rows by health id rather than by the health text.
                defChanged.OrderBy = "[HealthId]";
                this.AddDataColumn("HealthId", isVisible: false);
            }

            // RelationId is the row key. The hidden data columns that follow feed RowClass and
            // CustomViewParameters rather than being shown.
            AddDataColumn("RelationId", key: true);
            AddDataColumn("lintIconId");
            AddDataColumn("StartObjectTypeIcon");
            AddDataColumn("NodeId");
            AddDataColumn("lintClassId");
            AddDataColumn("showRelationsArrow");
            AddDataColumn("relationLevel");
            AddDataColumn("relationParent");
            AddDataColumn("guid");
            // The NodeRelationCust custom columns use PrefixNodeRelation, the same prefix
            // ReplaceQueryMarks checks to decide whether to join that table.
            this.AddCustomColumns("NodeRelationCust", PrefixNodeRelation);
            // Attribute columns get the K_ prefix that CustomViewParameters and FormatQuery both
            // rely on.
            AddNodesProperties(COLUMN_PREFIX, false, 5000, true);
        }

         public override string DefaultSortExpression()
        {
            return "ObjectType ASC, ObjectName ASC";
        }

        /// <summary>
        /// Replaces placeholders (special strings) with neccessary values
        /// </summary>
        public string ReplaceQueryMarks(string query)
        {

            // The join to the custom-column table is emitted only when one of its columns is
            // visible; otherwise the placeholder is replaced with an empty string. The join refers
            // to the #t temp table, so the query text must define it.
            query = query.Replace("[$NodeRelationCust_join$]", this.ActiveView.IsAnyCustomColumnVisible(PrefixNodeRelation) ? "LEFT JOIN NodeRelationCust AS CNR WITH (NOLOCK) ON CNR.NodeRelationId = #t.NodeRelationId" : "");


            return query;

        }

        /// <summary>
        /// A view has a filter for "Direct" column with value TRUE
        /// </summary>
        /// <param name="grid">Client's grid object</param>
        /// <returns>TRUE when the filter is present</returns>
        public static bool IsActiveViewFilteredToDirectRelationsOnly(WebGrid grid)
        {
            // Only a filter text of exactly "1" in quotes on column index 10 counts; a "0" filter
            // or no filter gives false.
            return grid.ActiveView.SelectableColumns.Any(c => c.Definition.Index == (int)ColumnIds.Direct && c.Filter == "\"1\"");
        }

        /// <summary>
        /// This class represents "select" callback.
        /// </summary>
        public class ObjectRelationsSelectResponse : SelectCallbackResponse
        {
            public ObjectRelationsSelectResponse(ObjectRelationsGrid grid) : base(grid)
            { }

            public ObjectRelationsSelectResponse(CallbackModel model, ObjectRelationsGrid grid) : base(model, grid)
            { }

            /// <summary>
            /// Order matters: the join placeholder and custom-column placeholder are replaced
            /// before node properties are added, and only then are the parameters bound.
            /// </summary>
            protected override void FormatQuery()
            {
                var nodeId = ((ObjectRelationsGrid)_grid).NodeId;

                _query = ObjectRelationsStaticModel.GetBaseQuery();

                _query = ((ObjectRelationsGrid)_grid).ReplaceQueryMarks(_query);

                _query = _query.Replace("[$SelectCustomColumns$]", SelectCustomColumns());

                AddNodePropertiesToQuery(COLUMN_PREFIX);


                //params
                _whereParameters.Add("localeId", Infrastructure.PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                // The localized warning text is passed as a query parameter, so the query itself
                // can return it as the alert column's value.
                _whereParameters.Add("requiredRelationFieldWarning", Localization.RequiredRelationFieldWarning, DbType.String);
                // parentNodeId is always bound as 0 in the select path.
                _whereParameters.Add("parentNodeId", 0, DbType.Int32);
                _whereParameters.Add("nodeId", nodeId, DbType.Int32);
            }
            protected override void WrapQuery()
            {
                base.WrapQuery();
                // The temp-table wrap goes around the base-wrapped query, and the direct-only flag
                // is taken from the active view's current filter.
                _query = ObjectRelationsStaticModel.WrapQueryWithTempTable(_query, ObjectRelationsGrid.IsActiveViewFilteredToDirectRelationsOnly(_grid));
            }

            protected override void WrapQueryForPossibleValues()
            {
                base.WrapQueryForPossibleValues();
                // The same wrap is applied to the possible-values query so filter value lists are
                // drawn from the same relation rows as the grid.
                _query = ObjectRelationsStaticModel.WrapQueryWithTempTable(_query, ObjectRelationsGrid.IsActiveViewFilteredToDirectRelationsOnly(_grid));
            }
        }
    }

}
