/*
 * Shows an asset object's properties in a grid: each property with its value, the object it is
 * inherited from, its category, its order and a state icon. The grid gets its node id directly or
 * from the "NodeId" callback entry, declares its columns, and loads saved view state, falling back
 * to a generated default profile when that state fails to parse. Selects go through
 * PropertiesSelectResponse, whose FormatQuery builds one SQL statement that also decides, per row,
 * whether the current person may edit the value and which state applies. BuildPropertiesQuery
 * reuses that SQL outside the grid.
 */
using Dapper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Web;
using Mimerex.API.AM.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Service.AM;
using Mimerex.API.Utils;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM;
using System.Xml.Serialization;
using Newtonsoft.Json.Linq;

namespace Mimerex.WebApp.Models.AM.Object
{
    public class PropertiesGrid : WebGrid
    {
        public const string PROFILE_NAME = "Console\\CEpPropView.State";

        public override bool CountTotalItems => true;
        public int NodeId { get; set; }

        /// <summary>
        /// All three constructors set the same options and call DeclareColumns before LoadState;
        /// they differ only in how NodeId is supplied, and this one leaves it 0.
        /// </summary>
        public PropertiesGrid() : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            ProfileType = GridProfileType.AM;

            this.DeclareColumns();
            this.LoadState();
        }

        public PropertiesGrid(int nodeId) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            
            this.NodeId = nodeId;
            ProfileType = GridProfileType.AM;

            this.DeclareColumns();
            this.LoadState();
        }
        /// <summary>
        /// A missing "NodeId" key leaves NodeId at 0; a non-numeric value makes int.Parse throw
        /// FormatException.
        /// </summary>
        public PropertiesGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
        {
            AllowHighlight = true;
            AllowClickToUrl = true;
            
            if (additionalData.ContainsKey("NodeId"))
            {
                this.NodeId = int.Parse(additionalData["NodeId"]);
            }
            ProfileType = GridProfileType.AM;

            this.DeclareColumns();
            this.LoadState();
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        /// <summary>
        /// The default profile holds an all-properties view, a filtered custom view and one view
        /// per property category, wrapped in a GridCtrl state with the basic tree selected.
        /// </summary>
        public override string GetInitialProfileValue()
        {
            // ColumnId numbers are the ColumnIds values, so State (7) comes first and column 0,
            // the property name, sorts ascending.
            string sViewAll = "<View View=/q" + Resources.Localization.AllKinds +
                                "/q ViewTemplateId=/q-1/q>" +
                                "<Column ColumnId=/q7/q Visible=/q1/q Width=/q28/q//>" +
                                "<Column ColumnId=/q0/q Visible=/q1/q Width=/q200/q SortOrder=/q1/q SortAsc=/q1/q //>" +
                                "<Column ColumnId=/q1/q Visible=/q1/q Width=/q250/q//>" +
                                "<Column ColumnId=/q2/q Visible=/q1/q Width=/q136/q//>" +
                                "<Column ColumnId=/q3/q Visible=/q1/q Width=/q134/q//>" +
                                "<Column ColumnId=/q6/q Visible=/q1/q Width=/q248/q//>" +
                                "<Column ColumnId=/q4/q Visible=/q1/q Width=/q100/q//>" +
                                "<Column ColumnId=/q5/q Visible=/q1/q Width=/q100/q//>" +
                                "<//View>";

            // Same columns as the all-kinds view, but the view is marked Filter=1, column 2
            // (NodeName) carries a Filter attribute, and NodeName and Inheritable are narrower.
            string sViewAllWithFilter = "<View View=/q" + Resources.Localization.Custom +
                                "/q ViewTemplateId=/q-1/q " +
                                "Filter=/q1/q>" +
                                "<Column ColumnId=/q7/q Visible=/q1/q Width=/q28/q//>" +
                                "<Column ColumnId=/q0/q Visible=/q1/q Width=/q200/q SortOrder=/q1/q SortAsc=/q1/q //>" +
                                "<Column ColumnId=/q1/q Visible=/q1/q Width=/q250/q//>" +
                                "<Column ColumnId=/q2/q Filter=/q&quot/;&quot/;/q Visible=/q1/q Width=/q100/q//>" +
                                "<Column ColumnId=/q3/q Visible=/q1/q Width=/q100/q//>" +
                                "<Column ColumnId=/q6/q Visible=/q1/q Width=/q248/q//>" +
                                "<Column ColumnId=/q4/q Visible=/q1/q Width=/q100/q//>" +
                                "<Column ColumnId=/q5/q Visible=/q1/q Width=/q100/q//>" +
                                "<//View>";

            // If GetCategoryViews returns empty, the profile holds only the two fixed views.
            return "#cpp:<State>" +
                    "<GridCtrl " +
                    "TreeVisible=/q0/q " +
                    "TreeWidth=/q0,19667/q " +
                    "AutoRefresh=/q0/q " +
                    "AutoRefreshPeriod=/q30/q " +
                    "FindFlags=/q1/q" +
                        ">" +
                        "<Tree Tree=/qBasic tree/q TreeTemplateId=/q0/q Selected=/q1/q//>" +
                        $"{sViewAll}" +
                        $"{sViewAllWithFilter}" +
                        $"{GetCategoryViews()}" +
                        "" +
                        "<//GridCtrl>" +
                        "" +
                        "<//State>;";
        }

        /// <summary>
        /// Returns one filtered view per distinct category name, or an empty string if the database
        /// call throws.
        /// </summary>
        private string GetCategoryViews()
        {
            try
            {
                using (var scope = ConnectionScope.Get())
                {
                    // Category holds comma-separated names, so a kind with "Hardware, Network"
                    // contributes "Hardware" and "Network" after the split and TRIM; each name
                    // appears once, in sorted order.
                    var sqlT = @"
                WITH ViewNames AS
                (
                    SELECT DISTINCT word
                    FROM tblKind k
                    CROSS APPLY dbo.tfSplitString(k.Category, ',')
                )
                SELECT DISTINCT TRIM(word) AS DistinctViewNames
                FROM ViewNames
                ORDER BY DistinctViewNames
                ";
                    var res = scope.Connection.Query<string>(sqlT, new { personId = PersonPrincipal.CurrentPersonId }, scope.Transaction);
                    // Each name is XML-escaped, and '/' is also replaced so the name cannot form
                    // the '/'-based sequences such as /q used in this profile text; e.g. "R&D"
                    // becomes "R&amp;D". The escaped name is then set as the Filter on column 6,
                    // Category.
                    return string.Join("", res.Select(vn => vn.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;").Replace("/", "&#47;")).Select(viewName => $"<View View=/q{viewName}/q ViewTemplateId=/q-1/q Filter=/q1/q><Column ColumnId=/q7/q Visible=/q1/q Width=/q28/q//><Column ColumnId=/q0/q Visible=/q1/q Width=/q200/q SortOrder=/q1/q SortAsc=/q1/q //><Column ColumnId=/q1/q Visible=/q1/q Width=/q200/q//><Column ColumnId=/q2/q Visible=/q1/q Width=/q100/q//><Column ColumnId=/q3/q Visible=/q1/q Width=/q100/q//><Column ColumnId=/q6/q Visible=/q1/q Width=/q248/q Filter=/q{viewName}/q//><Column ColumnId=/q4/q Visible=/q1/q Width=/q100/q//><Column ColumnId=/q5/q Visible=/q1/q Width=/q100/q//><//View>"));
                }
            }
            catch (Exception) { }
            return string.Empty;
        }

        public override void OnInitialSelect(SelectCallbackResponse response)
        {
            // Sends NodeId with the first select under the same key the dictionary constructor
            // reads.
            response.AdditionalParameters["NodeId"] = this.NodeId.ToString();
        }

        public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
        {
            if (model == null)
            {
                return new PropertiesSelectResponse(this);
            }

            return new PropertiesSelectResponse(model, this);
        }

        #region Custom Cell Formatting

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            // Only the State column gets custom parameters. The branches are tested in order and
            // add at most one icon, so an inherited row shows the link icon even if it is also
            // required, detected or from AD.
            if (dbColumn == "State")
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                List<Tuple<string, string, string>> icons = new();

                if (Convert.ToInt32(rowData["ParentNodeId"]) > 0)
                {
                    // Each tuple holds the icon name, the CSS class and the row's localized State
                    // text.
                    icons.Add(new Tuple<string, string, string>("link_20_regular", "object__detail__grid-icon", Convert.ToString(rowData["State"])));
                }
                else if (Convert.ToInt32(rowData["ParentNodeId"]) == 0 && 
                    !Convert.ToBoolean(rowData["IsInSystemObject"]) &&
                        Convert.ToBoolean(rowData["RequiredProp"]) && 
                            string.IsNullOrEmpty(Convert.ToString(rowData["StringValue"])))
                {
                    // A non-inherited value that is not in a system object, is required and is
                    // empty gets the red icon.
                    icons.Add(new Tuple<string, string, string>("important_20_filled", "fabric-icon__red", Convert.ToString(rowData["State"])));
                }
                else if (Convert.ToBoolean(rowData["Detected"]) || Convert.ToBoolean(rowData["FromAD"]))
                {
                    icons.Add(new Tuple<string, string, string>("lock_closed_20_regular", "object__detail__grid-icon", Convert.ToString(rowData["State"])));
                }

                // maxImagesCount matches the single possible icon; a row that matches no branch
                // passes an empty list.
                parameters.Add("maxImagesCount", 1);
                parameters.Add("icons", icons);
                return parameters;
            }

            return base.CustomViewParameters(dbColumn, rowData);
        }

        #endregion

        #region Columns & Data: Declaration

        /// <summary>
        /// These numeric values are the column indexes used in the profile XML: State is 7, and
        /// Category is 6, the column every category view filters on.
        /// </summary>
        public enum ColumnIds
        {
            LocalizedName,
            StringValue,
            NodeName,
            Inheritable,
            Empty1,
            iOrder,
            Category,
            State,
            UsedInName
        }

        public override void DeclareColumns()
        {
            ColumnDefinition col = null;

            col = this.AddColumn(Resources.Localization.State, "State", SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml",
                ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft);
            col.Index = (int)ColumnIds.State;
            // Sorting on State orders rows by the numeric StateOrder from the query, not by the
            // localized text.
            col.OrderBy = "[StateOrder]";
            // Flags is assigned, not combined, so the final flags are exactly sortable plus hidden
            // in compact mode.
            col.Flags = ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfDontDisplayInCompactMode;

            this.AddDbColumn<ColumnIds>(Resources.Localization.Property, ColumnIds.LocalizedName, SqlDbType.NVarChar);
            this.AddDbColumn<ColumnIds>(Resources.Localization.Value, ColumnIds.StringValue, SqlDbType.NVarChar, @"~/Views/Shared/Grid/Cells/NodePropertyValue.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfEditValue);
            this.AddDbColumn<ColumnIds>(Resources.Localization.Object, ColumnIds.NodeName, SqlDbType.NVarChar);
            this.AddDbColumn<ColumnIds>(Resources.Localization.Inherit, ColumnIds.Inheritable, SqlDbType.Bit);
            this.AddDbColumn<ColumnIds>(Resources.Localization.Caterogy, ColumnIds.Category, SqlDbType.NVarChar);
            this.AddDbColumn<ColumnIds>(Resources.Localization.Order2, ColumnIds.iOrder, SqlDbType.Int);
            this.AddDbColumn<ColumnIds>(Resources.Localization.UsedInName, ColumnIds.UsedInName, SqlDbType.Bit, null);

            // These columns are fetched but not shown; CustomViewParameters reads ParentNodeId,
            // IsInSystemObject, RequiredProp, Detected and FromAD from each row.
            this.AddDataColumn("KindId", true, null, false);
            this.AddDataColumn("NodeId", false, null, false);
            this.AddDataColumn("iOrder", false, null, false);
            this.AddDataColumn("ParentNodeId", false, null, false);
            this.AddDataColumn("FromAD", false, null, false);
            this.AddDataColumn("Detected", false, null, false);
            this.AddDataColumn("CanModify", false, null, false);
            this.AddDataColumn("KindDataTypeId", false, null, false);
            this.AddDataColumn("Computer", false, null, false);
            this.AddDataColumn("KindCode", false, null, false);
            this.AddDataColumn("SelectOnly", false, null, false);
            this.AddDataColumn("Unique", false, null, false);
            this.AddDataColumn("GlobalScope", false, null, false);
            this.AddDataColumn("ValueKindId", false, null, false);
            this.AddDataColumn("Name", false, null, false);
            this.AddDataColumn("StateOrder", false, null, false);
            this.AddDataColumn("RequiredProp", false, null, false);
            this.AddDataColumn("MandatoryForAll", false, null, false);
            this.AddDataColumn("IsInSystemObject", false, null, false);
            this.AddDataColumn("ColumnName", false, null, false);
            this.AddDataColumn("NodeIdValue", false, null, false);
            this.AddDataColumn("UsedInName", false, null, false);
            this.AddDataColumn("Precision", false, null, false);
        }

        public override string DefaultSortExpression()
        {
            // By default rows follow the kind's intOrder, which the query returns as iOrder.
            return $"[iOrder] ASC";
        }
        
        /// <summary>
        /// Runs FormatQuery on a fresh response for this grid's NodeId and returns the raw
        /// statement with its parameters, so callers can run the property query themselves.
        /// </summary>
        public (string, DynamicParameters) BuildPropertiesQuery()
        {
            var sr = new PropertiesSelectResponse(this);
            sr.BuildQueryWithoutGridWrapping();

            return (sr._query, sr._whereParameters);
        }

        public override XmlNode GetStateNode(string stateString)
        {
            var validatedStateString = ValidateStateStringOrSetDefault(stateString);
            return base.GetStateNode(validatedStateString);
        }

        /// <summary>
        /// Reads the whole string with an XmlReader that prohibits DTDs and has no resolver. Any
        /// exception, including a null string passed to StringReader or a DTD in the text, swaps in
        /// the default profile converted by GetStateString.
        /// </summary>
        private string ValidateStateStringOrSetDefault(string stateString)
        {
            try
            {
                using (StringReader reader = new StringReader(stateString))
                {
                    XmlReaderSettings settings = new()
                    {
                        DtdProcessing = DtdProcessing.Prohibit,
                        XmlResolver = null
                    };

                    var xmlR = XmlReader.Create(reader, settings);
                    // Reading to the end is what detects malformed XML; nothing read is kept.
                    while (xmlR.Read()) { }
                }
            }
            catch (Exception)
            {
                stateString = GetStateString(GetInitialProfileValue());
                return stateString;
            }

            return stateString;
        }

        #endregion

        /// <summary>
        /// FormatQuery fills _query and _whereParameters, which the base response or
        /// BuildPropertiesQuery then use.
        /// </summary>
        public class PropertiesSelectResponse : SelectCallbackResponse
        {
            private readonly PropertyService propertyService = DIContainerAccessor.Get<PropertyService>();

            public PropertiesSelectResponse(PropertiesGrid grid) : base(grid) { }
            public PropertiesSelectResponse(CallbackModel model, PropertiesGrid grid) : base(model, grid) { }

            internal void BuildQueryWithoutGridWrapping()
            {
                // FormatQuery adds to _whereParameters, so it must exist first.
                _whereParameters = new DynamicParameters();
                FormatQuery();
            }

            protected override void FormatQuery()
            {
                int objectId = ((PropertiesGrid)_grid).NodeId;

                bool isAmAdmin = PersonPrincipal.CurrentPerson.IsAMAdmin();

                // For admins the || returns before CheckForUser, so no rights lookup runs.
                bool isInObjectRightsTable = isAmAdmin || API.AM.ObjectRight.CheckForUser(PersonPrincipal.CurrentPersonId, objectId, API.AM.Model.ObjectRight.Right.Read);
                bool isOnObjectRightsRestricted = API.AM.ObjectRight.Enabled();

                // The CanModify case is kept in two parts so that it can be extended or replaced
                // whole. A value is editable only with a vPropertyFromAD row where bCanModify = 1,
                // no scanner lockout, and no inheritance; without that row the comparison is null
                // and the result is 0.
                string canModifyFirstPartCase = "case when (pd.bCanModify=1 and sl.ClassId is null and p.InheritedFromNodeId is null)";
                string canModifyLastPartCase = " then 1 else 0 end";

                if (!isAmAdmin)
                {
                    // When object rights are switched on and the person cannot read this object,
                    // the expression becomes "cast(0 as bit)", so nothing is editable.
                    if (isOnObjectRightsRestricted && !isInObjectRightsTable)
                    {
                        canModifyFirstPartCase = "0";
                        canModifyLastPartCase = string.Empty;
                    }
                    else
                    {
                        // In the other case, a non-admin also needs a KindRight row, through one
                        // of their roles, with CanModify = 1 for this kind and either no class or
                        // the object's class, checked against the object's own non-inherited
                        // values.
                        canModifyFirstPartCase +=
                            @" and exists(
                            SELECT TP.NodeId
                            FROM vNodeProperty AS TP
                            INNER JOIN tblKind AS TK ON TK.intKindId=TP.KindId
                            join tblNode n on n.intNodeId=TP.NodeId
                            join (
                                select
                                    kr.KindId,
                                    kr.ClassId,
                                    CanModify
                                from KindRight kr 
                                    join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
                                group by kr.KindId,kr.ClassId, CanModify
                                ) kr on kr.KindId=TK.intKindId and (kr.ClassId is null or kr.ClassId=n.lintClassId)
                            WHERE TP.InheritedFromNodeId IS NULL AND TP.NodeId=@objectId AND kr.CanModify = 1 AND TP.KindId = pd.KindId)";
                    }
                }

                // GetPropertiesTable yields SQL for a derived table of NodeId, PropName and
                // TextValue. It is embedded twice: as the main source and in the lockout join,
                // where a locking kind with a non-empty value on the same node and class locks the
                // kind. For PersonResponsibleForAsset, the value shown is the responsible person's
                // node name, with its id returned as NodeIdValue.
                string propTable = propertyService.GetPropertiesTable(objectId, true);
                // StateOrder is 3 for inherited values; 0 for an empty value of a kind required
                // for all classes or for the node's class; 2 for non-modifiable or scanner-locked
                // values; else 1. The outer select turns it into State text from StringLoc, using
                // id 0 for StateOrder 1 and for 0 on a hidden node. For non-admins the last join
                // drops kinds none of their roles may read, and distinct collapses rows repeated
                // by several matching rights. UsedInName is 1 when the class's name template
                // contains Prefix + ColumnName + Suffix.
                _query = $@"select *,
    (select String from StringLoc where StringId = (case when (StateOrder = 0 and IsInSystemObject != 1) then 95
                                                         when StateOrder = 2 then 94
                                                         when StateOrder = 3 then 93
                                                         else 0
                                                    end) and LocaleId = @localeId) State
    from (
        select distinct
            @objectId NodeId,
            k.intKindId KindId,
            k.txtName [Name],	
            kl.LocalizedName,	
            p.Inheritable,
            p.InheritedFromNodeId ParentNodeId,
            k.intOrder [iOrder],
            k.KindDataTypeId,
            k.bolGlobalScope GlobalScope,
            k.intKindCode KindCode,
            k.bSelectOnly SelectOnly,
            k.bolUnique [Unique],
            k.lintValueKindId ValueKindId, 
            ISNULL(nVal.txtName, pk.TextValue) [StringValue],
            np.txtName NodeName,
            case when pd.bCanModify=0 then 1 else 0 end FromAD,
            n.lintClassId ClassId,
            cast(case when sl.ClassId is not null then 1 else 0 end as bit) Detected,
            tc.bComputer Computer,
            cast({canModifyFirstPartCase}{canModifyLastPartCase} as bit) CanModify,
            k.Category [Category],
            k.[Precision],
            case 
                when p.InheritedFromNodeId > 0 then 3
                when p.InheritedFromNodeId is null and (k.RequiredForAllClasses = 1 or rck.KindId is not null) and (ISNULL(nVal.txtName, pk.TextValue) is null) then 0
                when (pd.bCanModify=0) or (sl.ClassId is not null) then 2
                else 1
            end StateOrder,
            cast(case when (n.IsDiscarded = 0 and (k.RequiredForAllClasses = 1 or rck.KindId is not null)) then 1 else 0 end as bit) RequiredProp,
            k.RequiredForAllClasses MandatoryForAll,
            cast(case when rck.KindId is not null then 1 else 0 end as bit) Mandatory,
            n.IsHidden as IsInSystemObject,
            k.ColumnName,
            nVal.intNodeId as NodeIdValue,
            cast(CASE WHEN CHARINDEX('{ObjectTemplateNameVariable.Prefix}' + k.ColumnName + '{ObjectTemplateNameVariable.Suffix}', tc.ObjectNameTemplate) > 0 THEN 1 else 0 end as bit) as UsedInName
        from ({propTable}) pk
		join tblKind k on k.ColumnName = pk.PropName
		join vNodeProperty p on p.NodeId = pk.NodeId and p.KindId = k.intKindId
        join vKindLoc kl on kl.intKindId=k.intKindId and KindLocaleId = @localeId
        join tblNode n on n.intNodeId=pk.NodeId
		join NodeCust nc on nc.NodeId = n.intNodeId
        left join tblNode np on np.intNodeId=p.InheritedFromNodeId
        left join vPropertyFromAD pd on pd.intNodeId=pk.NodeId and pd.KindId=p.KindId
        left join (
            select
                spl.ClassId,
                spl.LockedKindId,
                p.NodeId
            from ScannerPropertyLockout spl
				join tblKind splk on splk.intKindId = spl.LockingKindId
                join ({propTable}
				) p on p.PropName=splk.ColumnName and isnull(p.TextValue,'')!=''
        ) sl on sl.ClassId=n.lintClassId and sl.LockedKindId=k.intKindId and sl.NodeId=n.intNodeId
        left join tString ts ON ts.iStringId = 59
        left join tblClass tc ON tc.intClassId = n.lintClassId
        left join tblNode nVal on nVal.intNodeId = nc.PersonResponsibleForAsset and PropName = 'PersonResponsibleForAsset'
        left join RequiredClassKind rck on rck.KindId = k.intKindId and rck.ClassId = n.lintClassId
        {(isAmAdmin ? string.Empty : @"join (
                select
                    kr.KindId,
                    kr.ClassId
                from KindRight kr 
                    join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
                group by kr.KindId,kr.ClassId, kr.CanRead
                having max(kr.CanRead)=1
            ) kr on kr.KindId=k.intKindId and (kr.ClassId is null or kr.ClassId=n.lintClassId)
        ")}
    
        where pk.NodeId=@objectId
    ) tbl";

                // @personId is used only by the non-admin rights fragments; @localeId selects both
                // the localized kind names and the State text.
                _whereParameters.Add("personId", PersonPrincipal.CurrentPersonId, DbType.Int32);
                _whereParameters.Add("objectId", objectId, DbType.Int32);
                _whereParameters.Add("localeId", PersonPrincipal.CurrentPerson.LocaleId(), DbType.Int32);
            }
        }
    }
}
