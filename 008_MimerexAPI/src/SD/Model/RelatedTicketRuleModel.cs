/*
 * Pairs a related-ticket rule with a ticket template in one object, with no logic.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
    public class RelatedTicketRuleModel
    {
        public RelatedTicketRule RelatedTicketRule { get; set; }
        public TicketTemplate TicketTemplate { get; set; }
    }
}
