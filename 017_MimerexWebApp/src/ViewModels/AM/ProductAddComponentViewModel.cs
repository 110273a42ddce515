/*
 * Form model for adding components to a product. The id constructor sets the product and creates
 * an empty grid, while the parameterless one leaves `Grid` null.
 */
using Mimerex.WebApp.Models.SWProfiles;

namespace Mimerex.WebApp.ViewModels.AM;

public class ProductAddComponentViewModel
{
    public int ProductId { get; set; }

    public string ComponentIds { get; set; }

    public AddProductModel Grid { get; set; }

    public ProductAddComponentViewModel()
    {
    }

    public ProductAddComponentViewModel(int id)
    {
        this.ProductId = id;
        this.Grid = new AddProductModel();
    }
}
