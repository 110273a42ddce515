/*
 * Model for the related-tickets tab: after the base loads the object info, it selects the
 * related-tickets partial view and a tickets grid for that object.
 */
using Mimerex.WebApp.Models.Tickets;

namespace Mimerex.WebApp.Models.AM.Object.Detail
{
    public class ObjectDetailRelatedTicketsTabModel : ObjectDetailBaseTabModel
    {
        public const string TabName = "relatedTickets";
        public RelatedTicketsGrid Grid { get; set; }

        public ObjectDetailRelatedTicketsTabModel(int objectId) : base(objectId)
        {
            Path = "~/Views/AM/Object/Detail/_RelatedTickets.cshtml";
            Grid = new RelatedTicketsGrid(objectId);
        }
    }
}
