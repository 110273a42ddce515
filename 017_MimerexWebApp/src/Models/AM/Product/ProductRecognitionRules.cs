using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.AM.Product;

/// <summary>
/// Grid of the recognition rules of one product: its file rules (tblFileImage, ids "F_n") and
/// registry rules (tblRegImage, ids "R_n"), the id form ProductController.ChangeRuleStatus and
/// RemoveRule take.
/// </summary>
public class ProductRecognitionRules : WebGrid
{
    public const string PROFILE_NAME = "Console\\Product_Detail_RecognitionRules";

    public int ProductId { get; set; }

    public ProductRecognitionRules(int productId) : this()
    {
        ProductId = productId;
    }

    public ProductRecognitionRules() : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        DeclareColumns();
        LoadState();
    }

    public ProductRecognitionRules(Dictionary<string, string> additionalData) : this()
    {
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
        response.AdditionalParameters["productId"] = ProductId.ToString();
    }

    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        return model is null
            ? new ProductRecognitionRulesSelectResponse(this)
            : new ProductRecognitionRulesSelectResponse(model, this);
    }

    public override void DeclareColumns()
    {
        AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

        AddDbColumn<ColumnIds>(Resources.Localization.RuleType, ColumnIds.RuleType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Name, ColumnIds.RuleName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Version, ColumnIds.RuleVersion, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Vendor, ColumnIds.Vendor, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.CertifiedBy, ColumnIds.txtCertifiedBy, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Audit, ColumnIds.bolValid, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        AddDataColumn("RuleIds", true);
    }

    public override string DefaultSortExpression()
    {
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

        protected override void FormatQuery()
        {
            _query = @"SELECT R.*
FROM
	(SELECT 'F_' + CAST(intFileImageId AS VARCHAR(16)) RuleIds, 'File' RuleType, txtName RuleName, txtProductVersion RuleVersion,
		txtCompanyName Vendor, txtCertifiedBy, bolValid, lintProductId
	FROM tblFileImage
	UNION ALL
	SELECT 'R_' + CAST(intRegImageId AS VARCHAR(16)) RuleIds, 'Registry' RuleType, txtDisplayName RuleName, txtDisplayVersion RuleVersion,
		txtPublisher Vendor, txtCertifiedBy, bolValid, lintProductId
	FROM tblRegImage) AS R
WHERE R.lintProductId=@productId";

            _whereParameters.Add("productId", ((ProductRecognitionRules)_grid).ProductId, DbType.Int32);
        }
    }

    public enum ColumnIds
    {
        RuleType,
        RuleName,
        RuleVersion,
        Vendor,
        txtCertifiedBy,
        bolValid,
        cCheckBoxSelect
    }
}
