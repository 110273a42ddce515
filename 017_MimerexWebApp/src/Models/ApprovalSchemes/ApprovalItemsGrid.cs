/*
 * Lists the steps of one approval scheme in a grid, reading tApprovalSchemaItem rows for that
 * scheme together with the name of each step's role. The scheme id comes either from the int
 * constructor or is parsed from callback data under the key "approvalSchemeId". OnInitialSelect
 * writes the id back under that same key. ApprovalItemsSelectResponse reads the id from the grid
 * and binds it as the query parameter. The ApprovalItem column is selected as an empty string, so
 * its visible text is built per row in CustomViewParameters from the step's authority fields.
 */
using Mimerex.WebApp.Infrastructure.Attributes;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Dapper;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using static Mimerex.WebApp.Models.Grid.ColumnDefinition;

namespace Mimerex.WebApp.Models.ApprovalSchemes;

[AccessAuthorize(Roles = "Administrator,SettingsManager")]
public class ApprovalItemsGrid : WebGrid
{
    public enum ColumnIds
    {
        ApprovalItem,
        nExpirationHours,
        OnlyRequesterOrHisManager,
        AutoApproveByRequester,
        sApprovalSchemaItemCustomUrl,

        cCheckBoxSelect,
    }

    public const string PROFILE_NAME = "Hd\\ApprovalItemsListCtrl";

    public int ApprovalSchemeId { get; private set; }

    /// <summary>
    /// ApprovalSchemeId is assigned before DeclareColumns and LoadState, so the loaded state
    /// belongs to a grid that already knows its scheme.
    /// </summary>
    public ApprovalItemsGrid(int approvalSchemeId) : base(PROFILE_NAME)
    {
        ApprovalSchemeId = approvalSchemeId;
        AllowHighlight = true;
        AllowClickToUrl = true;
        ShowViews = false;
        DeclareColumns();
        LoadState();
    }

    public ApprovalItemsGrid(Dictionary<string, string> additionalData) : base(PROFILE_NAME)
    {
        // Falls back to 0 when the key is missing or the text is not an integer: "12" gives 12,
        // "abc" or no key gives 0. This constructor does not call LoadState; ApprovalItemsModel
        // calls it afterwards.
        ApprovalSchemeId = additionalData.ContainsKey("approvalSchemeId") ? int.TryParse(additionalData["approvalSchemeId"], out var result) ? result : 0 : 0;
        DeclareColumns();
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Localization.Admin_ApprovalItems_StateString;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // Stores the scheme id under the key the dictionary constructor parses, so a grid rebuilt
        // from callback data can recover it.
        response.AdditionalParameters["approvalSchemeId"] = ApprovalSchemeId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
            return new ApprovalItemsSelectResponse(this);
        else
            return new ApprovalItemsSelectResponse(model, this);
    }

    public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
    {
        // The query returns '' for ApprovalItem, so this replaces the empty value with the step
        // type text from ConvertItemType.
        if(dbColumn == "ApprovalItem")
        {
            return new()
            {
                { "value", ConvertItemType(rowData) }
            };
        }

        return base.CustomViewParameters(dbColumn, rowData);
    }

    /// <summary>
    /// Checks the authority fields in a fixed order, and the first match wins: manager of the user,
    /// then root manager, then requester, then a non-empty sCustom, otherwise the role. For
    /// example, a row with the manager flag false, the root manager flag true and sCustom "x"
    /// yields TopManager. A field that is not a bool, such as a database null, counts as false. A
    /// null Role (no matching tRole row) yields the Group text with empty quotes.
    /// </summary>
    private string ConvertItemType(IDictionary<string, object> rowData)
    {
        var byManagerAuthority = rowData["bApprovalSchemaItemAuthorityManagerOfUser"] as bool? ?? false;
        var byHigherManagerAuthority = rowData["bApprovalSchemaItemAuthorityRootManagerOfUser"] as bool? ?? false;
        var byRequesterAuthority = rowData["AuthorityRequester"] as bool? ?? false;
        var customDefinition = rowData["sCustom"] as string ?? string.Empty;
        var groupName = rowData["Role"] as string ?? string.Empty;

        if (byManagerAuthority)
            return Localization.ImmediateSuperiorOfRequester;
        else if (byHigherManagerAuthority)
            return Localization.TopManager;
        else if (byRequesterAuthority)
            return Localization.Requester;
        else if (!string.IsNullOrEmpty(customDefinition))
            return $"{Localization.Custom} '{customDefinition}'";
        else
            return $"{Localization.Group} '{groupName}'";
    }

    public override void DeclareColumns()
    {
        AddCheckboxColumn(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

        AddDbColumn(Localization.ApprovalItemType, ColumnIds.ApprovalItem, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfNoFilter);
        AddDbColumn(Localization.ExpireAfterHours, ColumnIds.nExpirationHours, SqlDbType.Float, null, EGridListHeaderDataFlag.gccfNoFilter);
        AddDbColumn(Localization.OnlyRequesterOrSupervisorFromGroup, ColumnIds.OnlyRequesterOrHisManager, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfNoFilter);
        AddDbColumn(Localization.ApprovedAutomaticallyByRequester, ColumnIds.AutoApproveByRequester, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfNoFilter);
        AddDbColumn(Localization.CustomFormURL, ColumnIds.sApprovalSchemaItemCustomUrl, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfNoFilter);

        // These hidden data columns carry the raw fields that ConvertItemType reads, along with
        // the ids and order of each row.
        AddDataColumn("iApprovalSchemaItemId", true);
        AddDataColumn("AuthorityRequester");
        AddDataColumn("liApprovalSchemaItemApprovalSchemaId");
        AddDataColumn("iApprovalSchemaItemOrder");
        AddDataColumn("liApprovalSchemaItemAuthorityRoleId");
        AddDataColumn("bApprovalSchemaItemAuthorityManagerOfUser");
        AddDataColumn("bApprovalSchemaItemAuthorityRootManagerOfUser");
        AddDataColumn("sCustom");
        AddDataColumn("Role");
    }

    public override string DefaultSortExpression()
    {
        // Rows appear in the order of the approval steps.
        return "iApprovalSchemaItemOrder ASC";
    }

    public class ApprovalItemsSelectResponse : SelectCallbackResponse
    {
        public ApprovalItemsSelectResponse(ApprovalItemsGrid grid) : base(grid) { }
        public ApprovalItemsSelectResponse(CallbackModel model, ApprovalItemsGrid grid) : base(model, grid) { }

        protected override void FormatQuery()
        {
            // The left join keeps steps that have no role. For those rows Role is null, and
            // ConvertItemType handles that null.
            _query =
@"select TASI.*,TR.sRole as Role, '' as ApprovalItem  from tApprovalSchemaItem TASI
left join tRole TR on TASI.liApprovalSchemaItemAuthorityRoleId = TR.iRoleId
where liApprovalSchemaItemApprovalSchemaId = @ApprovalSchemeId";

            // The cast holds because both constructors of this class take an ApprovalItemsGrid.
            _whereParameters.Add("ApprovalSchemeId", ((ApprovalItemsGrid)_grid).ApprovalSchemeId);
        }
    }
}
