/*
 * Lists the related-ticket rules for a state id and creates a ticket from one rule for a given
 * main ticket.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

interface IRelatedTicketRuleService
{
    public void CreateTicket(RelatedTicketRuleModel model, tHdTicket mainTicket);
    public IEnumerable<RelatedTicketRuleModel> GetRelatedTicketRules(int stateId);
}
