/*
 * Holds a view-state string with the id of the selected object. The two-argument constructor sets
 * both, and the parameterless one leaves them null and 0.
 */
using Newtonsoft.Json;

namespace Mimerex.WebApp.Models.Objects
{
    public class ObjectSessionModel
    {
        public string ViewStateString { get; set; }
        public int SelectedObjectId { get; set; }

        public ObjectSessionModel()
        {
        }

        public ObjectSessionModel(string viewStateString, int selectedObjectId)
        {
            ViewStateString = viewStateString;
            SelectedObjectId = selectedObjectId;
        }
    }
}
