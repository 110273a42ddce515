/*
 * Builds the asset object list grid: it declares the columns, turns each row's raw values into
 * parameters for the cell views, and assembles the SQL that fills the grid. The nested
 * ObjectsSelectResponse reads the current person's rights once per instance. FormatQuery then
 * writes the main SELECT, which picks its joins and filters from those rights and from the grid's
 * type (child objects, templates, or a ticket's objects). WrapQuery and WrapQueryForPossibleValues
 * then put temp-table setup before that SELECT and drop statements after it. ChildObjectsGrid and
 * ObjectTemplatesGrid reuse this class and change its output only through the type checks made
 * here.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Mimerex.API.Common;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.ObjectTemplates;
using Mimerex.Global;

namespace Mimerex.WebApp.Models.Objects
{
    /// <summary>
    /// Grid of nodes from tblNode; subclasses are told apart by exact runtime type checks in
    /// DeclareColumns and in the nested response.
    /// </summary>
    public class ObjectsGrid : WebGrid
    {
        /// <summary>
        /// Key under which the grid's saved state is stored; passed to the base constructor by the
        /// parameterless and ticket constructors.
        /// </summary>
        public const string PROFILE_NAME = "Console\\CNodeListCtrl_All.State.Objects";
        /// <summary>
        /// Prefix for node property columns; the same value goes to AddNodesProperties,
        /// AddNodePropertiesToQuery and the StartsWith test in CustomViewParameters, so all three
        /// must agree.
        /// </summary>
        const string COLUMN_PREFIX = "K_";

        /// <summary>
        /// Asks the base grid to count all matching rows, not just the current page.
        /// </summary>
        public override bool CountTotalItems => true;
        /// <summary>
        /// When set, ShowTicketRelatedObjects limits the query to nodes linked to this ticket; null
        /// means no ticket filter.
        /// </summary>
        public int? TicketId { get; set; }

        /// <summary>
        /// Declares the columns before LoadState runs, so saved state is loaded onto a grid that
        /// already has its columns.
        /// </summary>
        public ObjectsGrid() : base(PROFILE_NAME)
        {
            this.OptimizeForUnknown = DbProperty.OptimizeGrids;
            this.AllowHighlight = true;

            ProfileType = GridProfileType.AM;

            DeclareColumns();
            LoadState();
        }

        /// <summary>
        /// Runs the full parameterless setup first, then sets the ticket filter.
        /// </summary>
        public ObjectsGrid(int ticketId) : this()
        {
            TicketId = ticketId;
        }

        /// <summary>
        /// Column identifiers; their names match the result column aliases in the query, such as
        /// txtClass, SubNodesCount and RequiredAlertText.
        /// </summary>
        public enum ColumnIds
        {
            txtClass,
            txtName,
            ParentClass,
            ParentName,
            coInventoryNumber,
            coVendor,
            coPurchased,
            coWarranty,
            coInvoiceNumber,
            coSerialNumber,
            coManufacturer,
            coType,
            coTypeMark,
            coBIOSSerialNumber,
            colEvidentiaryNumber,
            dteDetectHwLast,
            dteDetectSwLast,
            coProp_Name,
            coUnused11,
            coUnused12,
            coComputerKind,
            coModel,
            sSwProfile,
            SwAllAllowed,
            cntSwExceptions,
            sDetectSettings,
            coWarrantyUntil,
            txtPath,
            coUnused13,
            coUnused14,
            NodeId,
            SubNodesCount,
            RequiredAlertText,
            CheckBoxSelect,
            Created,
            AssetLabelCreated,
            UniqueId
        }

        /// <summary>
        /// Unlike the other constructors, this one only passes a custom state name to the base: it
        /// declares no columns, loads no state and sets no ProfileType.
        /// </summary>
        public ObjectsGrid(string name) : base(name)
        {
        }

        public ObjectsGrid(Dictionary<string, string> additionalData) : this()
        {
            ProfileType = GridProfileType.AM;

            // A missing key or a value that is not a number leaves TicketId null, so no ticket
            // filter applies. For example "42" gives 42 and "abc" gives null.
            TicketId = additionalData.ContainsKey("ticketId") && int.TryParse(additionalData["ticketId"], out var ticketId) ? ticketId : (int?)null;
        }

        /// <summary>
        /// The first load of the grid returns no rows.
        /// </summary>
        public override bool EmptyInitialSelect() => true;

        public override string GetInitialProfileValue() => Localization.AM_ObjectsTable_StateString;

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Sends the ticket id back to the client. A null TicketId becomes an empty string,
            // because Nullable ToString returns "" when it has no value.
            response.AdditionalParameters["ticketId"] = TicketId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            // A null model picks the constructor without callback data.
            return model != null ? new ObjectsSelectResponse(model, this) : new ObjectsSelectResponse(this);
        }

        public override void DeclareColumns()
        {
            // This is an exact type match, so a class derived from ChildObjectsGrid would not
            // count as a child grid here.
            var isChild = GetType() == typeof(ChildObjectsGrid);
            // Only child grids add gccfFilter to the name, path and parent name columns.
            var flag = isChild ? EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft | EGridListHeaderDataFlag.gccfFilter : EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft;
            // The selection checkbox cannot be filtered.
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            AddDbColumn(Localization.Type, ColumnIds.txtClass, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.NodeName, ColumnIds.txtName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", flag);
            AddDbColumn(Localization.NodePath2, ColumnIds.txtPath, SqlDbType.NVarChar, null, flag);
            AddDbColumn(Localization.Warning, ColumnIds.RequiredAlertText, SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ParentNodeClass, ColumnIds.ParentClass, SqlDbType.NVarChar, viewName: "~/Views/Shared/Grid/Cells/AssetKindCell.cshtml", flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ParentNodeName, ColumnIds.ParentName, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", flag);
            AddDbColumn(Localization.HardwareFromLastDetection, ColumnIds.dteDetectHwLast, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SoftwareFromLastDetection, ColumnIds.dteDetectSwLast, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SoftwareProfile, ColumnIds.sSwProfile, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.AllSWAllowed, ColumnIds.SwAllAllowed, SqlDbType.Bit, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SWExceptions, ColumnIds.cntSwExceptions, SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.ScanProfile, ColumnIds.sDetectSettings, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.SubnodesCount, ColumnIds.SubNodesCount, SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.NodeId, ColumnIds.NodeId, SqlDbType.Int, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.Created, ColumnIds.Created, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.AssetLabelCreated, ColumnIds.AssetLabelCreated, SqlDbType.DateTime, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            AddDbColumn(Localization.UniqueId, ColumnIds.UniqueId, SqlDbType.NVarChar, flags: EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            // These data columns are not shown, but CustomViewParameters reads NodeId,
            // lintParentId, lintIconId and ParentIcon from the row data to build links and icon
            // URLs.
            this.AddDataColumn("NodeId", true, null);
            this.AddDataColumn("lintClassId", false, null);
            this.AddDataColumn("lintParentId", false, null);
            this.AddDataColumn("lintIconId", false, null);
            this.AddDataColumn("ParentIcon", false, null);
            this.AddDataColumn("SubNodesCount", false, null);
            // Adds the node property columns, named with the K_ prefix, together with the
            // child-grid flag.
            this.AddNodesProperties(COLUMN_PREFIX, false, 5000, isChild);
        }

        /// <summary>
        /// Sorts by object name, from Z to A, when no other sort is chosen.
        /// </summary>
        public override string DefaultSortExpression()
        {
            return "txtName DESC";
        }

        /// <summary>
        /// Builds the model passed to each cell view. A column not handled below falls through to
        /// the base implementation.
        /// </summary>
        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // The name cell links to the Object Index action for this row's NodeId.
            if (dbColumn == "txtName")
            {
                return new Dictionary<string, object>
                {
                    { "text", (string)rowData["txtName"] },
                    { "url", UrlHelper.DefaultAction("Index", "Object", new { id = (int)rowData["NodeId"] }) },
                };
            }
            if (dbColumn == "ParentName")
            {
                // A node without a parent gets an empty dictionary, so the link cell has neither
                // text nor URL.
                if (rowData["lintParentId"] != null)
                {                   
                    return new Dictionary<string, object>
                    {
                        { "text", (string)rowData["ParentName"] },
                        { "url", UrlHelper.DefaultAction("Index", "Object", new { id = (int)rowData["lintParentId"] }) },
                    };
                }
                else
                {
                    return new Dictionary<string, object>(); // nothing                   
                }
            }
            // The icon URL is added only when the class text is not null. The icon id is cast to
            // int? so that a null icon id does not throw. The cache parameter v changes the URL
            // when the icons change.
            if (dbColumn == "txtClass")
            {
                Dictionary<string, object> retval = new Dictionary<string, object>();
                retval.Add("text", rowData["txtClass"]);
                if (rowData["txtClass"] != null)
                    retval.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["lintIconId"], v = CacheParams.ObjectIcons.Value }));
                // Class cells are never grayed out in this grid.
                retval.Add("isGrayedOut", false);
                return retval;
            }
            // Works like the txtClass case, but takes its icon from the parent node's ParentIcon
            // column.
            if (dbColumn == "ParentClass")
            {
                Dictionary<string, object> retval = new Dictionary<string, object>();
                retval.Add("text", rowData["ParentClass"]);
                if (rowData["ParentClass"] != null)
                    retval.Add("iconPath", UrlHelper.DefaultAction("Icon", "Object", new { id = (int?)rowData["ParentIcon"], v = CacheParams.ObjectIcons.Value }));
                retval.Add("isGrayedOut", false);
                return retval;
            }
            // Each K_ property column passes its raw value through, with formatWithoutTime set to
            // null.
            if (dbColumn.StartsWith(COLUMN_PREFIX))
            {
                return new Dictionary<string, object>
                {
                    {"value",   rowData[dbColumn] },
                    {"formatWithoutTime", null}
                };
            }
            // Builds a list of icon tuples: icon name, CSS color class, and the alert text.
            if (dbColumn == "RequiredAlertText")
            {
                var retval = new Dictionary<string, object>();

                List<Tuple<string, string, string>> iconsColor = new List<Tuple<string, string, string>>();

                // A null or empty alert still adds one tuple, holding only nulls. The list
                // therefore always has exactly one entry.
                if (!string.IsNullOrEmpty((string)rowData["RequiredAlertText"]))
                {
                    iconsColor.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", (string)rowData["RequiredAlertText"]));
                }
                else
                {
                    iconsColor.Add(new Tuple<string, string, string>(null, null, null));
                }

                retval.Add("showText", true);
                retval.Add("icons", iconsColor);

                return retval;
            }
            return base.CustomViewParameters(dbColumn, rowData);
        }

        /// <summary>
        /// Builds and wraps the SQL for an ObjectsGrid or one of its subclasses.
        /// </summary>
        public class ObjectsSelectResponse : SelectCallbackResponse
        {
            /// <summary>
            /// These rights fields are read from the current person each time an instance is
            /// created, and FormatQuery, GetAdditionalFilters and WrapQueryWithTempTable all use
            /// them.
            /// </summary>
            protected readonly bool usingRights = tPerson.UsingNodeRights();
            protected readonly bool isAmAdmin = PersonPrincipal.CurrentPerson.HaveGlobalRoles(tPerson.GlobalRoles.AssetAdministrators, true);
            protected readonly bool haveAnyAmRole = PersonPrincipal.CurrentPerson.HaveAnyAMRole();
            /// <summary>
            /// The relation alert is shown only when the person has the full asset administrator
            /// global role and the relations module is activated.
            /// </summary>
            protected readonly bool hasRelationViewRights = PersonRights.HaveGlobalRole(PersonPrincipal.CurrentPersonId, PersonRights.GlobalRoles.AssetAdministratorsFull, true) && Activation.IsModuleActivated(ModuleInfo.ModuleId.AssetManagementRelations);

            public ObjectsSelectResponse(ObjectsGrid grid) : base(grid)
            {
            }

            public ObjectsSelectResponse(CallbackModel model, ObjectsGrid grid) : base(model, grid)
            {
            }

            /// <summary>
            /// Writes _query as the main SELECT and adds the parameters it needs. The temp tables
            /// #r and #t that it joins are created later by WrapQueryWithTempTable.
            /// </summary>
            protected override void FormatQuery()
            {
                var usingRestriction = string.Empty;
                var requiredAlertCondition = string.Empty;
                // Becomes false when the query has already been closed off with "where 0=1". The
                // extra filters are then skipped, so a second WHERE never follows it.
                var atLeastOneAmRole = true;

                // When node rights are in use, a person who is not an AM admin sees only the nodes
                // in #r, the temp table of readable nodes.
                if (usingRights)
                {
                    if (!isAmAdmin)
                        usingRestriction = "join #r r on r.id = nc.intNodeId";
                }
                else
                {
                    // When node rights are not in use, a person with no AM role gets a WHERE that
                    // matches no rows.
                    if (!haveAnyAmRole)
                    {
                        usingRestriction = "where 0=1"; // nepouziva prava ale ani nema amrole => nevidi nic
                        atLeastOneAmRole = false;
                    }
                }
                // Both branches supply an sa alias with a secondAlert column, so the
                // RequiredAlertText CASE works either way.
                if (hasRelationViewRights)
                {
                    // Gives one localized alert text to every node that is the start or end of a
                    // relation flagged RequiredRelationFieldAlert. UNION and DISTINCT return each
                    // node only once.
                    requiredAlertCondition = @"
                    LEFT JOIN (
                        SELECT DISTINCT
                            NodeId,
                            sl.String AS secondAlert
                        FROM (
                            SELECT BeginNodeId AS NodeId
                            FROM NodeRelation
                            WHERE RequiredRelationFieldAlert = 1

                            UNION

                            SELECT EndNodeId AS NodeId
                            FROM NodeRelation
                            WHERE RequiredRelationFieldAlert = 1
                        ) nr
                        JOIN StringLoc sl ON sl.StringId = 138 AND sl.LocaleId = @localeId
                    ) sa ON sa.NodeId = nc.intNodeId";
                }
                else
                {
                    // A join on 1 = 0 matches nothing, so secondAlert is always NULL.
                    requiredAlertCondition = @"
                    LEFT JOIN (
                        SELECT NULL AS secondAlert
                    ) sa ON 1 = 0";
                }

                // RequiredAlertText takes the first matching case in this order. An import
                // duplicate alert comes first. Next comes a required property alert, with the
                // relation alert joined by CR LF. Then the property alert on its own, then the
                // relation alert on its own. The first three need IsActive = 1. SwAllAllowed is
                // NULL for classes that are not computers, and SubNodesCount falls back to 0 when
                // a node has no row in #t.
                _query = $@"
SELECT
    nc.intNodeId AS NodeId,
    nc.*,
    (CASE 
        WHEN nc.lintClassId NOT IN (SELECT intClassId FROM tblClass WHERE bComputer = 1) 
        THEN NULL 
        ELSE nc.bSwAllAllowed 
    END) AS SwAllAllowed,
    dhw.dteCreated AS dteDetectHwLast,
    dsw.dteCreated AS dteDetectSwLast,
    prof.sSwProfile,
    c.bComputer,
    prexc.cnt AS cntSwExceptions,
    CASE 
        WHEN c.bComputer != 1 THEN NULL 
        ELSE detp.ProfileName 
    END AS sDetectSettings,
    npc.txtName AS ParentName,
    npc.lintIconId AS ParentIcon,
    cl.LocalizedText AS txtClass,
    clp.LocalizedText AS ParentClass,
    ISNULL(chc.ChildCnt, 0) AS SubNodesCount,   
    CASE
        WHEN nc.ImportDuplicateAlert = 1 AND nc.IsActive = 1 AND impalrt.String IS NOT NULL THEN
            impalrt.String
        WHEN nc.RequiredPropertyAlert = 1 AND nc.IsActive = 1 AND fa.String IS NOT NULL AND sa.secondAlert IS NOT NULL THEN 
            fa.String + CHAR(13) + CHAR(10) + sa.secondAlert
        WHEN nc.RequiredPropertyAlert = 1 AND nc.IsActive = 1 AND fa.String IS NOT NULL THEN 
            fa.String
        WHEN sa.secondAlert IS NOT NULL THEN 
            sa.secondAlert
        ELSE NULL
    END AS RequiredAlertText,
    CASE
        WHEN nc.AssetLabelHtml IS NOT NULL THEN nc.AssetLabelCreatedDate
        ELSE NULL
    END AS AssetLabelCreated
FROM tblNode nc
    {ShowChildObjectsOnly()}
    {ShowTemplatesOnly()}
    {ShowTicketRelatedObjects()}
    JOIN vClassLoc cl ON cl.lintClassId = nc.lintClassId AND cl.ClassLocaleId = @localeId
    LEFT JOIN tblClass c ON c.intClassId = nc.lintClassId
    LEFT JOIN DetectProfile detp ON detp.id = nc.DetectProfileId
    LEFT JOIN tblNode npc ON npc.intNodeId = nc.lintParentId
    LEFT JOIN vClassLoc clp ON clp.lintClassId = npc.lintClassId AND clp.ClassLocaleId = @localeId
    LEFT JOIN (SELECT * FROM vComputerDetectLast WHERE lintDetectKindId = 1) dhw1 ON dhw1.lintComputerNodeId = nc.intNodeId
    LEFT JOIN tblDetect dhw ON dhw.intDetectId = dhw1.lintDetectId
    LEFT JOIN (SELECT * FROM vComputerDetectLast WHERE lintDetectKindId = 2) dsw1 ON dsw1.lintComputerNodeId = nc.intNodeId
    LEFT JOIN tblDetect dsw ON dsw.intDetectId = dsw1.lintDetectId
    LEFT JOIN tSwProfile prof ON prof.iSwProfileId = nc.liSwProfileId AND nc.lintClassId IN (SELECT intClassId FROM tblClass WHERE bComputer = 1)
    LEFT JOIN (SELECT liNodeId, COUNT(*) cnt FROM tNodeProduct GROUP BY liNodeId) prexc ON prexc.liNodeId = nc.intNodeId
    LEFT JOIN #t chc ON chc.id = nc.intNodeId   
    LEFT JOIN StringLoc fa ON fa.StringId = 100 AND fa.LocaleId = @localeId
    LEFT JOIN StringLoc impalrt ON impalrt.StringId = 143 AND impalrt.LocaleId = @localeId
    {requiredAlertCondition}
    {usingRestriction}
    {(atLeastOneAmRole ? GetAdditionalFilters() : "")}";  
                // personId is also used by the temp-table SQL that WrapQueryWithTempTable puts
                // before this query.
                _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                // Added even when TicketId is null. It is only referenced when
                // ShowTicketRelatedObjects adds its join.
                _whereParameters.Add("TicketId", (_grid as ObjectsGrid)?.TicketId, DbType.Int32);

                // Passes the child grid's ObjectId, or null for any other grid.
                AddNodePropertiesToQuery(COLUMN_PREFIX, false, (_grid as ChildObjectsGrid)?.ObjectId);
            }

            /// <summary>
            /// Virtual, so subclasses can change the final filter clause.
            /// </summary>
            protected virtual string GetAdditionalFilters()
            {
                // Hidden nodes are left out only when node rights are not in use, the person is
                // not an AM admin, and the grid is not a templates grid.
                if (!usingRights && !isAmAdmin && !(_grid is ObjectTemplatesGrid))
                {
                    return "where nc.IsHidden = 0";
                }
                return string.Empty;
            }

            /// <summary>
            /// The base wrapping runs first. The temp-table setup is then put around its result, so
            /// the tables exist before the wrapped query uses them.
            /// </summary>
            protected override void WrapQuery()
            {
                base.WrapQuery();
                WrapQueryWithTempTable();
            }

            /// <summary>
            /// Applies the same temp-table setup to the query for possible column values, which
            /// also joins #t and may join #r.
            /// </summary>
            protected override void WrapQueryForPossibleValues()
            {
                base.WrapQueryForPossibleValues();
                WrapQueryWithTempTable();
            }

            private string ShowChildObjectsOnly()
            {
                if (_grid is ChildObjectsGrid)
                    return "join tblNodeParent np on np.lintNodeId=nc.intNodeId and np.lintParentNodeId=@objectId and np.lintNodeId!=np.lintParentNodeId";
                else
                    return string.Empty;
            }

            private string ShowTicketRelatedObjects()
            {
                // Joins only when the grid is an ObjectsGrid with a TicketId; links marked in
                // Removed are left out.
                if ((_grid as ObjectsGrid)?.TicketId.HasValue == true)
                {
                    return "join TicketNode tn on tn.NodeId = nc.intNodeId and tn.TicketId = @TicketId and Removed is null";
                }
                else
                {
                    return string.Empty;
                }
            }

            /// <summary>
            /// Templates grids list template nodes other than class 3; every other grid lists only
            /// non-template nodes.
            /// </summary>
            private string ShowTemplatesOnly()
            {
                if (_grid is ObjectTemplatesGrid)
                    return "inner join tblNode te on te.intNodeId = nc.intNodeId and nc.IsTemplate = 1 and nc.lintClassId <> 3";
                else
                    return "inner join tblNode te on te.intNodeId = nc.intNodeId and nc.IsTemplate = 0";
            }

            /// <summary>
            /// Puts setup SQL before _query and cleanup SQL after it. The checks before each drop
            /// mean a table is dropped only if it exists.
            /// </summary>
            private void WrapQueryWithTempTable()
            {
                // #r holds a node only if every vPersonNodeRight row for the person has bRead = 1:
                // rows with 1 and 0 give min 0, so that node is left out. #t counts children per
                // parent: only children in #r when rights apply and the person is not an admin,
                // and none at all when rights are off and the person has no AM role. #kr is built
                // only for non-admins.
                _query = "--rights " +
                    "\r\n" +
                    (usingRights && !isAmAdmin ?
                    "\r\ncreate table" +
                    "\r\n#r(id int primary key)" +
                    "\r\ninsert" +
                    "\r\n#r" +
                    "\r\nselect r.liNodeId" +
                    "\r\nfrom vPersonNodeRight r" +
                    "\r\nwhere r.bRead in(0, 1) and r.liPersonId = @personId" +
                    "\r\ngroup by r.liPersonId, r.liNodeId" +
                    "\r\nhaving min(r.bRead) = 1" +
                    "\r\n"
                    :
                    "") +
                    "\r\n--subnode count" +
                    "\r\ncreate table #t(id int primary key, ChildCnt int)" +
                    "\r\ninsert #t" +
                    "\r\nselect" +
                    "\r\n" +
                    "\r\n    n.lintParentId," +
                    "\r\n\tcount(1) ChildCnt" +
                    "\r\nfrom tblNode n" +
                    "\r\n\t------ prava ve stromu --------- " +
                    "\r\n\t" + (usingRights ?
                    isAmAdmin ?
                    "where "
                    :
                    "join #r r on r.id = n.intNodeId where "
                    :
                    this.haveAnyAmRole ?
                    "where "
                    :
                    "where 0=1 and "
                    ) + "-------------------------------" +
                    "\r\nn.lintParentId is not null" +
                    "\r\ngroup by n.lintParentId" +
                    (!isAmAdmin ?
                    "\r\n\r\nif object_id('tempdb..#kr') is not null drop table #kr" +
                    "\r\ncreate table #kr (KindId int, ClassId int)" +
                    "\r\ninsert #kr" +
                    "\r\nselect" +
                    "\r\n\tkr.KindId," +
                    "\r\n\tkr.ClassId" +
                    "\r\nfrom tRolePerson rp" +
                    "\r\n\tjoin KindRight kr on kr.RoleId=rp.liRolePersonRoleId and kr.CanRead=1" +
                    "\r\nwhere rp.liRolePersonPersonId=@personId" +
                    "\r\ngroup by kr.KindId, kr.ClassId" +
                    "\r\ncreate clustered index ixa on #kr(KindId,ClassId)\r\n\r\n"
                    :
                    "") +
                    _query +
                " if object_id('tempdb..#t') is not null drop table #t" +
                "                    \r\n" +
                (usingRights && !isAmAdmin ?
                    "\r\nif object_id('tempdb..#r') is not null drop table #r\r\n"
                    :
                    "") +
                (!isAmAdmin ?
                    "if object_id('tempdb..#kr') is not null drop table #kr"
                    :
                    "");
            }

        }

    }
}
