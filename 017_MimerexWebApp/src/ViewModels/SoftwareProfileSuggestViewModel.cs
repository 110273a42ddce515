/*
 * A plain data holder for a software profile suggestion: its id, name, description and icon.
 */
using Mimerex.WebApp.Service.AM.Interfaces;

namespace Mimerex.WebApp.ViewModels
{
    public class SoftwareProfileSuggestViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        public SoftwareProfileSuggestViewModel()
        {
        }
    }
}
