/*
 * Holds an organizations grid created through its parameterless constructor.
 */
namespace Mimerex.WebApp.Models.Organizations
{
  public class OrganizationsModel
  {
    public OrganizationsGrid Grid { get; set; }

    public OrganizationsModel()
    {
      Grid = new OrganizationsGrid();
    }
  }
}
