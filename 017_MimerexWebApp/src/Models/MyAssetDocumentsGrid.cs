/*
 * Shows, for one asset node, a grid of documents where the signed-in user's node is the sender or
 * the receiver. The constructors fix the profile and the columns. OnInitialSelect stores nodeId in
 * the response so that the dictionary constructor can rebuild the grid on later callbacks.
 * GetSelectCallbackResponse creates a MyAssetDocumentsSelectResponse, whose FormatQuery builds the
 * SQL. CustomViewParameters turns each row's hidden data columns into cell view values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;

namespace Mimerex.WebApp.Models;

public class MyAssetDocumentsGrid : WebGrid
{
    public const string PROFILE_NAME = "WebApp\\MyAssetDocumentsGrid";

    public int NodeId
    {
        get;
        set;
    }

    /// <summary>
    /// Only this constructor loads the default state; the dictionary constructor does not.
    /// </summary>
    public MyAssetDocumentsGrid(int nodeId) : this(PROFILE_NAME)
    {
        NodeId = nodeId;

        LoadDefaultState();
    }

    /// <summary>
    /// A missing or non-integer "nodeId" leaves NodeId at 0, and the query then filters on node 0.
    /// </summary>
    public MyAssetDocumentsGrid(Dictionary<string, string> additionalData) : this(PROFILE_NAME)
    {
        if (additionalData.ContainsKey("nodeId"))
        {
            if(int.TryParse(additionalData["nodeId"], out var nodeId))
                NodeId = nodeId;
        }
    }

    /// <summary>
    /// Runs before the body of either public constructor, so the columns exist before NodeId is set
    /// or the state is loaded.
    /// </summary>
    protected MyAssetDocumentsGrid(string name) : base(name)
    {
        ProfileType = GridProfileType.AM;
        ShowViews = false;
        DeclareColumns();
    }

    public override string GetInitialProfileValue()
    {
        return Resources.Localization.MyAssetDocumentsGrid_DefaultState;
    }

    public enum ColumnIds
    {
        Published,
        Document,
        AssignmentDirection,
        EntrustedAssetForUse
    }

    public override void DeclareColumns()
    {
        AddDbColumn(Resources.Localization.Published, ColumnIds.Published, SqlDbType.DateTime, "~/Views/Shared/Grid/Cells/DateTimeCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignRight, false, false);
        
        AddDbColumn(Resources.Localization.Document, ColumnIds.Document, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable, false, false);

        AddDbColumn(Resources.Localization.AssignmentDirection, ColumnIds.AssignmentDirection, SqlDbType.NVarChar,"~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", ColumnDefinition.EGridListHeaderDataFlag.gccfSortable | ColumnDefinition.EGridListHeaderDataFlag.gccfAlignLeft, false, false);
        
        // These hidden columns are read by CustomViewParameters and by the default sort, so their
        // names must match the aliases in the query.
        AddDataColumn("Id");
        AddDataColumn("AMDocumentId", true);
        AddDataColumn("SummaryProtocol"); 
        AddDataColumn("lintSrcNodeId"); 
        AddDataColumn("lintDestNodeId"); 
        AddDataColumn("Url"); 
    }

    /// <summary>
    /// Sorts newest first; AMDocumentId breaks ties between documents published at the same moment.
    /// </summary>
    public override string DefaultSortExpression()
    {
        return "Published DESC, AMDocumentId DESC";
    }

    /// <summary>
    /// "nodeId" is the key the dictionary constructor reads back.
    /// </summary>
    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["nodeId"] = NodeId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model) {
        if(model == null)
            return new MyAssetDocumentsSelectResponse(this);

        return new MyAssetDocumentsSelectResponse(model, this);
    }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string,object> rowData)
    {
        if (dbColumn == "Published")
        {
            return new Dictionary<string, object> { { "value", rowData[dbColumn]}, { "formatWithoutTime", null } }; 
        }

        // A null Url falls back to the Document Get action. For example, Id 42 gives
        // DefaultAction("Get/42", "Document"), opened in the same tab. A non-empty Url opens in a
        // new tab, while an empty Url is used as it is and does not open a new tab.
        if (dbColumn == "Document")
        {
            var title = (string)rowData["Document"];
            var id = (int)rowData["Id"];
            var url = (string)rowData["Url"];

            return new Dictionary<string, object> { { "text", title }, { "url", url ?? UrlHelper.DefaultAction($"Get/{id}", "Document") }, { "hiddenLink", false }, { "openNewTab", !string.IsNullOrEmpty(url) } };
        }

        // Picks one label per row, in this order of priority: summary protocol first, then
        // "received" when the destination is the user's node, then "given" when the source is. A
        // row that matches none of these gets an empty icon list and no customText. Each tuple
        // holds the icon name, the CSS class and the text.
        if (dbColumn == "AssignmentDirection")
        {
            var dictionaryToReturn = new Dictionary<string, object>();
            var icons = new List<System.Tuple<string, string, string>>();
            
            if (Convert.ToBoolean(rowData["SummaryProtocol"]))
            {
                icons.Add(new System.Tuple<string, string, string>(null, null, Resources.Localization.Summary));
                dictionaryToReturn.Add("customText", Resources.Localization.Summary);
            }
            else if (Convert.ToInt32(rowData["lintDestNodeId"]) == PersonPrincipal.Current.UserNodeId)
            {
                icons.Add(new System.Tuple<string, string, string>("person_arrow_left_20_regular", "fabric-icon__black", Resources.Localization.Received2));
                dictionaryToReturn.Add("customText", Resources.Localization.Received2);
            }
            else if (Convert.ToInt32(rowData["lintSrcNodeId"]) == PersonPrincipal.Current.UserNodeId)
            {
                icons.Add(new System.Tuple<string, string, string>("person_arrow_right_20_regular", "fabric-icon__grey", Resources.Localization.Given));
                dictionaryToReturn.Add("customText", Resources.Localization.Given);
            }

            dictionaryToReturn.Add("icons", icons);
            return dictionaryToReturn;
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public class MyAssetDocumentsSelectResponse : SelectCallbackResponse
    {
        public MyAssetDocumentsSelectResponse(MyAssetDocumentsGrid grid) : base(grid) { }
        public MyAssetDocumentsSelectResponse(CallbackModel model, MyAssetDocumentsGrid grid) : base(model, grid) { }

        /// <summary>
        /// Lists undeleted documents of kind 2 where the user's node is the source or the
        /// destination and a non-removed NodeDocument link ties the document to the grid's node.
        /// The WHERE test on ND.lintNodeId drops the rows that the left join leaves unmatched.
        /// AssignmentDirection comes back empty and is filled in by CustomViewParameters.
        /// </summary>
        protected override void FormatQuery()
        {
            _query = "select D.iDocumentId as Id,\r\n                            wd.id as AMDocumentId,\r\n                            IssuedDate as Published,\r\n\t                        D.sDocument as Document,\r\n                            '' AssignmentDirection,\r\n                            SummaryProtocol,\r\n                            lintSrcNodeId,\r\n                            lintDestNodeId,\r\n                            D.Url as Url\r\nfrom wDocument wd\r\nleft join NodeDocument ND on ND.AMDocumentId = wd.id and RemovedDate is null\r\njoin tDocument D on D.AMDocumentId = wd.id\r\nwhere dteRemoved is null and lintDocumentKindId = 2 and (lintDestNodeId = @userNodeId or lintSrcNodeId = @userNodeId) and ND.lintNodeId = @nodeId ";
            _whereParameters.Add("userNodeId", PersonPrincipal.Current.LocalIdentity.UserNodeId, DbType.Int32);
            _whereParameters.Add("nodeId", ((MyAssetDocumentsGrid)_grid).NodeId, DbType.Int32);
        }
    }
}
