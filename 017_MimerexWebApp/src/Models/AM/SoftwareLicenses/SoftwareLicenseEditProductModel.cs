/*
 * Builds the edit view of one product on a software licence and fills its notes at construction.
 * The licence is loaded by id. If the product is the licence's primary product, its notes come
 * from the licence's own product notes. Otherwise they come from the description of the linked
 * product that the licence service returns.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
  // The namespace Mimerex.WebApp.Models.License would hide the licence facade otherwise.
  using License = Mimerex.API.AM.License;

  public class SoftwareLicenseEditProductModel
  {
    public SoftwareLicenseEditProductModel() { }

    public SoftwareLicenseEditProductModel(int licenseId, int productId, ISoftwareLicenseService licenseService)
    {
      SoftwareLicenseId = licenseId;
      ProductId = productId;

      var license = License.GetById(licenseId);
      IsPrimaryProduct = license.lintProductId == productId;

      if (IsPrimaryProduct)
        Notes = license.ProductNotes;
      else
        Notes = licenseService.GetLinkedProduct(licenseId, productId)?.Desc;
    }

    public int SoftwareLicenseId { get; set; }
    public int ProductId { get; set; }
    public string Notes { get; set; }
    public bool IsPrimaryProduct { get; set; }
  }
}
