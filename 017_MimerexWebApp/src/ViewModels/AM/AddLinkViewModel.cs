/*
 * Carries the id of the object a link is being added to and the URL typed for it; the int
 * constructor presets ObjectId.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.AM.Object;

namespace Mimerex.WebApp.ViewModels.AM
{
    public class AddLinkViewModel
    {
        public AddLinkViewModel()
        {
        }

        public AddLinkViewModel(int objectId)
        {
            ObjectId = objectId;
        }

        public int ObjectId { get; set; }
        
        public string Url { get; set; }       
    }
}
