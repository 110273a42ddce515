/*
 * Lists one product's file and registry recognition rules in a grid built on WebGrid. Each
 * constructor sets the profile type and grid flags, then declares the columns and loads the saved
 * state. On the initial select the grid asks for an empty result and puts ProductId into the
 * response's additional parameters under "productId", the key the callback constructor reads. The
 * select response then builds a query that joins both rule tables with UNION ALL, filtered by that
 * id, with the localized rule-type labels passed as parameters.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.AM.Product;

/// <summary>
/// Grid of a product's recognition rules: its file rules (tblFileImage) and registry rules
/// (tblRegImage). Each row's key RuleIds is "F_" or "R_" and the image id, the form the rule
/// commands and ProductController's rule actions split.
/// </summary>
public class ProductRecognitionRules : WebGrid
{
    /// <summary>
    /// Passed to the base grid by every constructor, so all instances share one saved profile.
    /// </summary>
    public const string PROFILE_NAME = "Console\\Product_Detail_RecognitionRules";

    public int ProductId { get; set; }

    public ProductRecognitionRules(int productId) : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        AllowClickToUrl = true;
        ProductId = productId;
        DeclareColumns();
        LoadState();
    }

    public ProductRecognitionRules() : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        AllowClickToUrl = true;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// Callback constructor: a missing or non-numeric "productId" leaves ProductId at 0, which
    /// matches no rule and gives an empty grid.
    /// </summary>
    public ProductRecognitionRules(Dictionary<string, string> additionalData) : this()
    {
        // This runs after this() has declared the columns and loaded the state, so ProductId is
        // still 0 while LoadState runs; "42" gives 42, while "abc" or a missing key leaves 0.
        if (additionalData.ContainsKey("productId") && int.TryParse(additionalData["productId"], out int productId))
        {
            ProductId = productId;
        }
    }

    public override bool EmptyInitialSelect()
    {
        return true;
    }

    public override string GetInitialProfileValue()
    {
        return Resources.Localization.Asset_ProductRecognitionRules_StateString;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        // The id goes out as text, so a grid built for product 0 sends "0".
        response.AdditionalParameters["productId"] = ProductId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        // Without a callback model the response is built from the grid alone; otherwise it is
        // built from the model as well.
        return model is null
            ? new ProductRecognitionRulesSelectResponse(this)
            : new ProductRecognitionRulesSelectResponse(model, this);
    }

    public override void DeclareColumns()
    {
        AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

        // Each of these ids shares its name with a column alias or column of the query in
        // FormatQuery: RuleType, ProductName, Vendor, ProductVersion, OriginalFileName, Path,
        // bolValid and dteTimeStamp.
        AddDbColumn<ColumnIds>(Resources.Localization.RuleType, ColumnIds.RuleType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.ProductName, ColumnIds.ProductName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Vendor, ColumnIds.Vendor, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.ProductVersion, ColumnIds.ProductVersion, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.OriginalFileName, ColumnIds.OriginalFileName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Path, ColumnIds.Path, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Enabled, ColumnIds.bolValid, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Date, ColumnIds.dteTimeStamp, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        // Hidden key column: the "F_"/"R_" rule id the view sends to the rule commands.
        AddDataColumn("RuleIds", true);
    }

    public override string DefaultSortExpression()
    {
        // RuleIds is compared as text, so every "F_" row sorts before every "R_" row, and "F_10"
        // comes before "F_9".
        return "RuleIds";
    }

    public class ProductRecognitionRulesSelectResponse : SelectCallbackResponse
    {
        public ProductRecognitionRulesSelectResponse(ProductRecognitionRules grid) : base(grid)
        {
        }

        public ProductRecognitionRulesSelectResponse(CallbackModel model, ProductRecognitionRules grid) : base(model, grid)
        {
        }

        /// <summary>
        /// File rules and registry rules of the product, valid or not; a column the other kind
        /// has no counterpart for is null.
        /// </summary>
        protected override void FormatQuery()
        {
            // Both halves of the UNION ALL must keep the same column order. A file rule has no
            // Path and a registry rule has no OriginalFileName, so each fills that column with
            // NULL. A file image id of 7 becomes "F_7", and VARCHAR(16) holds any int with its
            // sign.
            _query = @"SELECT
	'F_' + CAST(FI.intFileImageId AS VARCHAR(16)) RuleIds,
	@fileRuleType RuleType,
	FI.txtProductName ProductName,
	FI.txtCompanyName Vendor,
	FI.txtProductVersion ProductVersion,
	FI.txtOriginalFilename OriginalFileName,
	NULL [Path],
	FI.bolValid,
	FI.dteTimeStamp
FROM tblFileImage AS FI
WHERE FI.lintProductId=@productId
UNION ALL
SELECT
	'R_' + CAST(RI.intRegImageId AS VARCHAR(16)) RuleIds,
	@registryRuleType RuleType,
	RI.txtDisplayName ProductName,
	RI.txtPublisher Vendor,
	RI.txtDisplayVersion ProductVersion,
	NULL OriginalFileName,
	RI.txtPath [Path],
	RI.bolValid,
	RI.dteTimeStamp
FROM tblRegImage AS RI
WHERE RI.lintProductId=@productId";

            // The cast holds because both response constructors take a ProductRecognitionRules
            // grid.
            _whereParameters.Add("productId", ((ProductRecognitionRules)_grid).ProductId, DbType.Int32);
            // The rule-type labels go in as parameters, in the current UI language, rather than as
            // literals in the SQL.
            _whereParameters.Add("fileRuleType", Resources.Localization.File, DbType.String);
            _whereParameters.Add("registryRuleType", Resources.Localization.Registry, DbType.String);
        }
    }

    /// <summary>
    /// cCheckBoxSelect is the only id with no column of the same name in the query.
    /// </summary>
    public enum ColumnIds
    {
        RuleType,
        ProductName,
        Vendor,
        ProductVersion,
        OriginalFileName,
        Path,
        bolValid,
        dteTimeStamp,
        cCheckBoxSelect
    }
}
