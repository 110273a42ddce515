/*
 * Holds property-definition command state: an optional kind id, system and multiselect flags, and
 * which edit and new buttons to show.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class PropertyDefinitionsHelper
    {
        public int? KindId { get; set; }
        public bool System { get; set; }
        public bool Multiselect { get; set; }
        public bool ShowEditProperties { get; set; }
        public bool ShowEditValueList { get; set; }
        public bool ShowNewButton { get; set; }
    }
}
