/*
 * Carries a licence id, a product grid, a product string and notes for adding products to a
 * software licence; without an id the licence id stays zero.
 */
using Mimerex.WebApp.Models.SWProfiles;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
  public class SoftwareLicenseAddProductsModel
  {
    public SoftwareLicenseAddProductsModel() { }

    public SoftwareLicenseAddProductsModel(int id)
    {
      SoftwareLicenseId = id;
    }

    public int SoftwareLicenseId { get; set; }
    /// <summary>
    /// Each instance gets its own grid, built with the argument false.
    /// </summary>
    public AddProductModel Grid { get; set; } = new AddProductModel(false);
    public string Products { get; set; }
    public string Notes { get; set; }
  }
}
