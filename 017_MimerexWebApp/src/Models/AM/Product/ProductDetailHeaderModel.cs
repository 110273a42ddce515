/*
 * Builds the header and tab strip of the product detail page. LoadHeader parses the ids, builds a
 * ProductDetailHeaderModel, builds the tabs, and picks the active tab. The objects tab is always
 * present. General and components appear only when Ids is empty, which is the single-product case.
 * Recognition rules also requires an uncertified product and a user who is an AM admin or asset
 * manager. ProductDetailModel is the outer shell: it names the page from a single product lookup.
 */
using Mimerex.API.AM;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Models.AM.Product;

public class ProductHeaderDetailModel : DetailBaseHeaderModel
{
    private IProductService productService;

    public ProductHeaderDetailModel() : base()
    {
        productService = new ProductService();
    }

    public string Ids { get; set; }

    /// <summary>
    /// Ids is set only when more than one id is given, and that is exactly what LoadTabs tests. A
    /// single id sets Id to that id; an empty list makes First throw.
    /// </summary>
    public void LoadHeader(string id, string tab, ProductModel product)
    {
        var ids = id.ToIntList();
        if (ids?.Count > 1)
        {
            Id = 0;
            Ids = id;
        }
        else
        {
            Id = ids.First();
        }

        Header = new ProductDetailHeaderModel(id, product);
        Tabs = LoadTabs();
        SetActiveTab(tab);
    }

    private void SetActiveTab(string tab)
    {
        // A null, empty or unavailable tab falls back to objects. For example, "general" in
        // multi-select is not in Tabs and becomes "objects".
        ActiveTab = !string.IsNullOrEmpty(tab) && Tabs.Any(t => t.Name == tab) ? tab : ProductObjectsTabModel.TabName;
        // Map is used only for its side effect. It sets Active to true on the tab matching
        // ActiveTab and to false on every other tab.
        EnumerableExtensions.Map(Tabs, t =>
        {
            t.Active = t.Name == ActiveTab;
            return true;
        });
    }

    public override List<DetailBaseTabModel> LoadTabs(bool loadCustomTabs = false)
    {
        // Built first, so the objects tab is always the first tab and exists in every case.
        var objectsTab = new DetailBaseTabModel(ProductObjectsTabModel.TabName, Localization.Objects, GetURl(Id, ProductObjectsTabModel.TabName), DetailTabMode.Communication, new TabIcon("phone_laptop_20_regular"));
        var tabs = new List<DetailBaseTabModel>() { objectsTab };

        if (string.IsNullOrEmpty(Ids))
        {
            tabs.Add(new DetailBaseTabModel(ProductGeneralTabModel.TabName, Localization.General, GetURl(Id, ProductGeneralTabModel.TabName), DetailTabMode.Communication, new TabIcon("info_20_regular")));
            // Only the components tab is flagged to show a count.
            tabs.Add(new DetailBaseTabModel(ProductComponentsTabModel.TabName, Localization.PackageComponents, GetURl(Id, ProductComponentsTabModel.TabName), DetailTabMode.Communication, new TabIcon("box_20_regular")) { ShowTabCount = true });

            // The certification check uses Id, which is 0 in multi-select; this branch only runs
            // for a single product.
            if (!Mimerex.API.AM.Product.IsCertifiedByMIMEREX(Id) &&
                (PersonPrincipal.CurrentPerson.IsAMAdmin() || PersonPrincipal.CurrentPerson.IsAssetManager()))
            {
                tabs.Add(new DetailBaseTabModel(ProductRecognitionRulesTabModel.TabName, Localization.RecognitionRules, GetURl(Id, ProductRecognitionRulesTabModel.TabName), DetailTabMode.Communication, new TabIcon("box_multiple_search_20_regular")));
            }
        }

        return tabs;
    }

    /// <summary>
    /// Routes to ProductController.Index with id and tab as route values. In multi-select, the id
    /// is 0.
    /// </summary>
    public string GetURl(int id, string tab) => UrlHelper.Action(nameof(Controllers.AM.ProductController.Index), "Product", new { id, tab });
}

public class ProductDetailHeaderModel : DetailBaseHeaderInfoModel
{
    private IProductService productService;

    public string ProductId { get; set; }
    public string Audit { get; set; }
    public bool Valid { get; set; }
    public string Status { get; set; }
    public int StatusId { get; set; }
    public string Publisher { get; set; }
    public int SelectedCount { get; set; }
    public bool CanModify { get; set; }
    public string MultiselectTooltip { get; set; }

    /// <summary>
    /// With one id, the header fields are copied from product and Url links to that product. With
    /// several ids, only the count and a tooltip are filled. CanModify, Path and the raw id string
    /// are set in every case.
    /// </summary>
    public ProductDetailHeaderModel(string id, ProductModel product)
    {
        productService = new ProductService();
        var ids = id.ToIntList();
        if (ids.Any())
        {
            if (ids?.Count == 1)
            {
                Name = product.Name;
                Audit = product.Audit;
                Valid = product.Valid;
                Status = product.Status;
                StatusId = product.StatusId;
                Publisher = product.Publisher;
                SelectedCount = 1;
                Url = UrlHelper.Action(nameof(Controllers.AM.ProductController.Index), "Product", new { id });
            }
            else
            {
                SelectedCount = ids.Count();
                MultiselectTooltip = GetHTMLTooltip(ids);
            }
        }
        CanModify = Mimerex.API.AM.License.CanUserManageAny();
        Path = "~/Views/AM/Product/Detail/_Header.cshtml";
        ProductId = id;
    }

    /// <summary>
    /// Lists the full names of at most the first 15 products, one per line, and appends "..." when
    /// there are more. For example, 20 ids give 15 lines and then "...". Each name costs one
    /// GetById call.
    /// </summary>
    public string GetHTMLTooltip(List<int> productIds)
    {
        string tooltip = string.Empty;
        foreach (var productId in productIds.Take(15))
        {
            tooltip += Mimerex.API.AM.Product.GetById(productId).FullName;
            tooltip += "\n";
        }

        if (productIds.Count() > 15)
        {
            tooltip += "...";
        }

        return tooltip;
    }
}

public class ProductDetailModel : DetailBaseModel
{
    public int? ObjectIdView { get; set; }
    public ProductDetailModel(string id, string tab, int? objectIdView = null) : base()
    {
        Id = id;
        EmptyDetailIconName = "apps_20_regular";
        EmptyDetailText = Localization.ChooseObjectYouWantToWorkWith;
        Type = DetailType.Product;
        Tab = tab;
        ObjectIdView = objectIdView;

        // Name is set only when the whole id string parses as one int. A missing product then
        // throws KeyNotFoundException naming the id and tab.
        if (int.TryParse(id, out int productId))
        {
            var product = Mimerex.API.AM.Product.GetById(productId) ?? throw new System.Collections.Generic.KeyNotFoundException($"Key for ID {id}, tab {tab} not found");
            Name = $"{product.FullName} - {Localization.Product}";
        }
    }
}
