/*
 * Pairs a licence relation type's display name with its numeric identifier.
 */
namespace Mimerex.WebApp.Models.AM.SoftwareLicenses
{
  public class LicenseRelationTypesModel
  {
    public string RelationName { get; set; }
    public int RelationTypeId { get; set; }
  }
}
