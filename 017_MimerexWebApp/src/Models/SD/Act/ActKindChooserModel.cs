/*
 * Holds the act kind chosen for one or many tickets, with the display name computed from the
 * numeric kind id on every read.
 */
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using static Mimerex.WebApp.Models.Database.tActKind;
using ActKind = Mimerex.API.Common.Model.Database.tActKind.ActKind;

namespace Mimerex.WebApp.Models.SD.Act
{
    public class ActKindChooserModel
    {
        public int TypeId { get; set; }
        public string TypeName => ActKindToString((ActKind)TypeId);
        public bool BulkAction { get; set; }
        public int TicketCount { get; set; }
        public string TicketsTooltip { get; set; }
    }
}
