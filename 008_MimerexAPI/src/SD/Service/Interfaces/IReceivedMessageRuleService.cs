/*
 * Applies received-message rules: move-to-section rules to a new ticket model, and general rules
 * to a ticket with an optional act.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

interface IReceivedMessageRuleService
{
    void ProcessMoveToSectionRules(NewTicketModel newTicketModel);
    void ProcessRules(tHdTicket ticket, tAct act = null);
}
