/*
 * Top-level ticket detail model: sets the id as a string, the empty-state icon and text, the
 * detail type, the tab, the tab mode and the name.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Resources;

namespace Mimerex.WebApp.Models.SD.Ticket.Detail
{
    public class TicketDetailModel : DetailBaseModel
    {
        public DetailTabMode TabMode { get; set; }

        public TicketDetailModel(int? id, string tab, DetailTabMode tabMode, string name)
        {
            // A null id gives an empty string, since a null int? converts to "".
            this.Id = id.ToString();
            this.EmptyDetailIconName = "slide_multiple_20_regular";
            this.EmptyDetailText = Localization.ChooseTicketYouWantToWorkWith;
            this.Type = DetailType.Ticket;
            this.Tab = tab;
            this.TabMode = tabMode;
            this.Name = name;
        }
    }
}
