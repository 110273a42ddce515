/*
 * Builds the content of the product detail page. LoadDetail parses the ids string; a single id
 * loads that product's ProductModel, while several ids set Id to 0 and load no product. A
 * ProductHeaderDetailModel then picks the active tab, and LoadTabDetail maps that tab name to one
 * of four tab models. Each tab model sets the partial view Path and, where it has one, builds its
 * grid. The objects tab can also add a view that filters the grid to the children of one object.
 */
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Grid;
using System;
using System.Linq;
using System.Net;

namespace Mimerex.WebApp.Models.AM.Product;

public class ProductDetailContentModel : DetailBaseContentModel
{
    public string? Ids { get; set; }

    public int? ObjectIdView { get; set; }
    public int? FilteredOrganizationId { get; set; }
    public string? FilteredCostCenter { get; set; }

    public ProductModel Product { get; set; }

    /// <summary>
    /// ActiveTab must be assigned from the header before LoadTabDetail runs, because LoadTabDetail
    /// switches on it. In multi-select, Product stays unset and is passed to the header as such.
    /// </summary>
    public void LoadDetail(string? ids, string tab, int? filteredOrganizationId = null, string? filteredCostCenter = null, int? objectIdView = null)
    {
        var intIds = ids!.ToIntList();
        // A null list makes this comparison false, so control takes the else branch. An empty or
        // null list then makes First throw.
        if (intIds?.Count > 1)
        {
            Id = 0;
        }
        else
        {
            Id = intIds!.First();
            Product = new ProductModel(Id).Load();
        }

        Ids = ids;
        ObjectIdView = objectIdView;
        FilteredOrganizationId = filteredOrganizationId;
        FilteredCostCenter = filteredCostCenter;
        var headerModel = new ProductHeaderDetailModel();
        headerModel.LoadHeader(ids!, tab, Product);
        ActiveTab = headerModel.ActiveTab;
        TabDetail = LoadTabDetail();
    }

    /// <summary>
    /// The header only offers general, components and recognition rules when a single product is
    /// selected. A multi-select request for those tabs falls back to objects, which is the only tab
    /// here that receives Ids. Any other name yields HTTP 400.
    /// </summary>
    public override DetailBaseTabDetailModel LoadTabDetail()
    {
        switch (ActiveTab)
        {
            case ProductGeneralTabModel.TabName: return new ProductGeneralTabModel(Product);
            case ProductObjectsTabModel.TabName: return new ProductObjectsTabModel(Id, Ids!, FilteredOrganizationId, FilteredCostCenter, ObjectIdView);
            case ProductComponentsTabModel.TabName: return new ProductComponentsTabModel(Id);
            case ProductRecognitionRulesTabModel.TabName: return new ProductRecognitionRulesTabModel(Id);
            default: throw new CustomHttpException(HttpStatusCode.BadRequest);
        }
    }
}

public class ProductObjectsTabModel : DetailBaseTabDetailModel
{
    public const string TabName = "objects";

    public ProductDetailObjectsTabGrid Grid { get; set; }
    public int ProductId { get; set; }
    public bool IsCertifiedByMIMEREX { get; set; }
    public bool CanModify { get; set; }


    public ProductObjectsTabModel(int id, string productIds, int? filteredOrganizationId = null, string? filteredCostCenter = null, int? objectIdView = null)
    {
        ProductId = id;

        // Whether the current person may modify licenses; this is not checked per product.
        CanModify = PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses();

        Path = "~/Views/AM/Product/Detail/_Objects.cshtml";
        Grid = new ProductDetailObjectsTabGrid(productIds, filteredOrganizationId, filteredCostCenter);
        IsCertifiedByMIMEREX = Mimerex.API.AM.Product.IsCertifiedByMIMEREX(id);

        // When objectIdView is given, an extra view is appended and made active. It filters the
        // txtPath column to the children of that object.
        if (objectIdView != null)
        {
            // Index equals the current view count, so the new view sorts last. A fresh Guid and
            // Changed = true mark it as a new, modified view, and its name ends with "*".
            var view = new View(Grid, $"#cpp:{Grid.StateString}");
            view.Index = Grid.Views.Count();
            var node = Mimerex.API.AM.Object.GetById(PersonPrincipal.CurrentPersonId, (int)objectIdView);
            view.ViewId = Guid.NewGuid();
            view.Changed = true;
            view.Name = $"{node.txtName} - {Resources.Localization.ChildObjects}*";
            // The "/" separator is used only when the node has a path. For path "A/B" and name
            // "PC", the filter is "A/B/PC*" or "/A/B/PC*". For an empty path, both alternatives
            // become "PC*".
            var childPath = string.IsNullOrEmpty(node.txtPath) ? string.Empty : "/";
            var childFilter = $"\"{node.txtPath}{childPath}{node.txtName}*\" or \"{childPath}{node.txtPath}{childPath}{node.txtName}*\"";
            // If txtPath is already a visible column, its filter is replaced. Otherwise the column
            // is added with the filter.
            var pathColumn = view.VisibleColumns.FirstOrDefault(x => x.Definition.DisplayDbColumn == "txtPath");
            if (pathColumn is null)
            {
                view.AddColumn("txtPath", Grid, childFilter);
            }
            else
            {
                pathColumn.Filter = childFilter;
            }
            Grid.ActiveView = view;
            Grid.Views.Add(view);
        }
    }
}

public class ProductRecognitionRulesTabModel : DetailBaseTabDetailModel
{
    public const string TabName = "recognitionrules";

    public int ProductId { get; set; }
    public bool IsCertifiedByMIMEREX { get; set; }
    public bool CanModify { get; set; }

    public ProductRecognitionRules Grid { get; set; }

    public ProductRecognitionRulesTabModel(int productId)
    {
        ProductId = productId;
        // Certification and modify rights are computed here for the recognition rules view to use;
        // the grid is built from the same productId.
        IsCertifiedByMIMEREX = Mimerex.API.AM.Product.IsCertifiedByMIMEREX(productId);
        CanModify = PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses();
        Path = "~/Views/AM/Product/Detail/_RecognitionRules.cshtml";
        Grid = new ProductRecognitionRules(productId);
    }
}

public class ProductGeneralTabModel : DetailBaseTabDetailModel
{
    public const string TabName = "general";

    public ProductModel Product { get; set; }
    public ProductGeneralTabModel(ProductModel product)
    {
        Path = "~/Views/AM/Product/Detail/_General.cshtml";
        Product = product;
    }
}

public class ProductComponentsTabModel : DetailBaseTabDetailModel
{
    public const string TabName = "components";

    public ProductComponentsTabGrid Grid { get; set; }
    public int ProductId { get; set; }
    public bool CanModify { get; set; }
    public bool IsCertifiedByMIMEREX { get; set; }

    public ProductComponentsTabModel(int productId)
    {
        ProductId = productId;
        IsCertifiedByMIMEREX = Mimerex.API.AM.Product.IsCertifiedByMIMEREX(productId);
        CanModify = PersonPrincipal.CurrentPerson.UserCanModifyAnyLicenses();
        Path = "~/Views/AM/Product/Detail/_Components.cshtml";
        // Id is passed as the package id, so the grid lists the components of this product.
        Grid = new ProductComponentsTabGrid(productId);
    }
}
