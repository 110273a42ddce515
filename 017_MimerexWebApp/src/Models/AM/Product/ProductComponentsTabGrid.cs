/*
 * Describes the grid that lists the component products of one product package. Every constructor
 * sets the AM profile type, enables highlighting and click-to-URL, declares the columns, and then
 * loads the saved state. When a select callback arrives, GetSelectCallbackResponse creates the
 * nested response. Its FormatQuery reads ProductId back from the grid and binds it as @productId.
 * OnInitialSelect writes ProductId into the response under "productId", which is the same key the
 * dictionary constructor reads. That constructor rebuilds a grid with the same ProductId from the
 * additional data.
 */
using Mimerex.WebApp.Models.Grid;
using Mimerex.WebApp.Models.Grid.Callbacks;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using System;
using System.Collections.Generic;
using System.Data;

namespace Mimerex.WebApp.Models.AM.Product;

public class ProductComponentsTabGrid : WebGrid
{
    /// <summary>
    /// Profile key that each constructor passes to the base WebGrid.
    /// </summary>
    public const string PROFILE_NAME = "Console\\Product_Detail_Components";

    public int ProductId { get; set; }

    /// <summary>
    /// ProductId is assigned before DeclareColumns and LoadState, so it is already set when the
    /// grid's state loads.
    /// </summary>
    public ProductComponentsTabGrid(int productId) : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        AllowClickToUrl = true;
        ProductId = productId;
        DeclareColumns();
        LoadState();
    }

    public ProductComponentsTabGrid() : base(PROFILE_NAME)
    {
        ProfileType = GridProfileType.AM;
        AllowHighlight = true;
        AllowClickToUrl = true;
        DeclareColumns();
        LoadState();
    }

    /// <summary>
    /// Chaining to this() runs the full setup first; only ProductId is changed afterwards. For
    /// example, "42" gives ProductId 42, while "abc" or a missing key leaves it 0. A null
    /// dictionary throws on ContainsKey.
    /// </summary>
    public ProductComponentsTabGrid(Dictionary<string, string> additionalData) : this()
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
        return Resources.Localization.Asset_ProductComponents_StateString;
    }

    /// <summary>
    /// The key and string form match what the dictionary constructor parses with int.TryParse.
    /// </summary>
    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["productId"] = ProductId.ToString();
    }

    /// <summary>
    /// A null model selects the grid-only base constructor. Otherwise the callback model is passed
    /// on together with this grid.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        return model is null
            ? new ProductDetailObjectsTabSelectResponse(this)
            : new ProductDetailObjectsTabSelectResponse(model, this);
    }

    public override void DeclareColumns()
    {
        // The selection checkbox has no filter, is centred, and is flagged permanent. It has no
        // query column.
        AddCheckboxColumn<ColumnIds>(ColumnIds.cCheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);

        // Each ColumnIds member names the result column it shows. All these columns are sortable
        // and left aligned; bolValid is typed Bit, and the two date columns are typed DateTime.
        AddDbColumn<ColumnIds>(Resources.Localization.Product, ColumnIds.txtProductName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Language, ColumnIds.Language, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Type, ColumnIds.ProductType, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Vendor, ColumnIds.CompanyName, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.CertifiedBy, ColumnIds.txtCertifiedBy, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.Audit, ColumnIds.bolValid, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.AlternativeApprovedSoftware, ColumnIds.AlternateApprovedProduct, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.ProductStatus, ColumnIds.ProductState, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.ApprovedVersion, ColumnIds.SupportedVersion, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.ProductStatusUpdatedBy, ColumnIds.ModifiedPerson, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.ProductStatusUpdated, ColumnIds.ProductStateModifiedDate, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
        AddDbColumn<ColumnIds>(Resources.Localization.WillBeRetired, ColumnIds.ProductRejectedFrom, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);

        // intProductId comes through P.* and is also the key joined to
        // tblProductPack.lintProductId.
        AddDataColumn("intProductId", true);
    }

    public override string DefaultSortExpression()
    {
        return "ProductId DESC";
    }

    public class ProductDetailObjectsTabSelectResponse : SelectCallbackResponse
    {
        public ProductDetailObjectsTabSelectResponse(ProductComponentsTabGrid grid) : base(grid)
        {
        }

        public ProductDetailObjectsTabSelectResponse(CallbackModel model, ProductComponentsTabGrid grid) : base(model, grid)
        {
        }

        protected override void FormatQuery()
        {
            _query = @"SELECT 
	P.*
FROM 
	(SELECT
		P_P.*,
		P_PT.txtProductType ProductType,	
		P_C.txtName CompanyName,
		P_L.txtLang [Language],
		ps.ProductState ProductState,
		tP.sPerson ModifiedPerson
	FROM vProduct AS P_P
		join SamType st on st.id=P_P.SamTypeId
		join ProductState ps on ps.id=P_P.ProductStateId
		INNER JOIN (SELECT intProductTypeId,txtProductType FROM vProductType) AS P_PT ON P_PT.intProductTypeId=P_P.lintProductTypeId
		LEFT JOIN tblCompany AS P_C ON P_C.intCompanyId=P_P.lintProducerCompanyId
		LEFT JOIN (SELECT intNameLangId,txtLang FROM vLang) AS P_L ON P_L.intNameLangId=P_P.lintLangId
		left join tPerson tP on tP.iPersonId = P_P.ProductStateModifiedPersonId
) AS P
	INNER JOIN tblProductPack AS PP ON PP.lintProductId=P.intProductId
WHERE PP.bolValid=1
	AND PP.lintProductPackId=@productId";

            // The grid is cast back to ProductComponentsTabGrid to read ProductId. The value is
            // passed as an Int32 parameter and is not inserted into the SQL text.
            _whereParameters.Add("productId", ((ProductComponentsTabGrid)_grid).ProductId, DbType.Int32);
        }
    }

    /// <summary>
    /// ProductType, CompanyName, Language, ProductState and ModifiedPerson match aliases in the
    /// query. The other data members must be columns that reach the result through P_P.*.
    /// cCheckBoxSelect is used only for the checkbox column.
    /// </summary>
    public enum ColumnIds
    {
        txtProductName,
        Language,
        ProductType,
        CompanyName,
        txtCertifiedBy,
        bolValid,
        AlternateApprovedProduct,
        ProductState,
        SupportedVersion,
        ModifiedPerson,
        ProductStateModifiedDate,
        ProductRejectedFrom,
        cCheckBoxSelect
    }
}
