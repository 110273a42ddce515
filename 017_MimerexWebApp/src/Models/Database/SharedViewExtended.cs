using Mimerex.API.DatabaseTables;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// SharedView with an extra OwnerPersonName for the owning person.
    /// </summary>
    public class SharedViewExtended : SharedView
    {
        public string OwnerPersonName { get; set; }
    }
}
