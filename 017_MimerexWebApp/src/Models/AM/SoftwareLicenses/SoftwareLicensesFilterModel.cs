/*
 * Holds the optional object and product ids used to filter software licences; either may be null.
 */
namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
  public class SoftwareLicensesFilterModel
  {
    public SoftwareLicensesFilterModel(int? objectId, int? productId)
    {
      ObjectId = objectId;
      ProductId = productId;
    }

    public int? ProductId { get; set; }
    public int? ObjectId { get; set; }
  }
}
