
/*
 * Extends SharedView with one extra string, the owner's person name.
 */
namespace Mimerex.API.Common.Model.Database
{
    public class SharedViewExtended : SharedView
    {
        public string OwnerPersonName { get; set; }
    }
}
