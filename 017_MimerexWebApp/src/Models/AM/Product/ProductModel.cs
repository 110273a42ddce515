using Mimerex.WebApp.Service.AM;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.AM.Product;

/// <summary>
/// One product as its detail page shows it, read by IProductRepository.GetViewModelById (the
/// column names of its query).
/// </summary>
public partial class ProductModel
{
    public int Id { get; set; }
    public string Name { get; set; }
    public bool Certified { get; set; }
    public double? PricePerUnit { get; set; }
    public bool Valid { get; set; }
    public string Language { get; set; }
    public string Description { get; set; }
    public string Publisher { get; set; }
    public string Status { get; set; }
    public int StatusId { get; set; }
    public bool OperatingSystem { get; set; }
    public string Audit { get; set; }
    public string Licensing { get; set; }

    public ProductModel()
    {
    }

    public ProductModel(int id)
    {
        Id = id;
    }

    /// <summary>
    /// The product with this Id, or null when no product (with a product type) has it.
    /// </summary>
    public ProductModel Load()
    {
        return new ProductService().GetViewModelById(Id);
    }

    /// <summary>
    /// The product's custom columns (table ProductCust), as the product detail's general tab lists them.
    /// </summary>
    public CustomColumns CustomColumns()
    {
        return new CustomColumns(Id, "ProductCust");
    }
}
