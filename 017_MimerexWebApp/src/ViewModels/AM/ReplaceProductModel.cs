/*
 * Form model for replacing one product with another. The id constructor looks up the product and
 * fills `ProductName` only when it exists, otherwise leaving it null.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.ViewModels.AM;

public class ReplaceProductModel
{
    public int ProductId { get; set; }

    public string ProductName { get; set; }

    public int NewProductId { get; set; }

    public ReplaceProductModel()
    {
    }

    public ReplaceProductModel(int productId)
    {
        this.ProductId = productId;
        var product = Product.GetById(this.ProductId);
        if (product != null)
        {
            this.ProductName = product.FullName;
        }
    }
}
