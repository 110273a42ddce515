using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Models.AM.Product;

public partial class ProductModel
{
    /// <summary>
    /// The product's custom columns (table ProductCust), as the product detail's general tab lists them.
    /// </summary>
    public CustomColumns CustomColumns()
    {
        return new CustomColumns(Id, "ProductCust");
    }
}
