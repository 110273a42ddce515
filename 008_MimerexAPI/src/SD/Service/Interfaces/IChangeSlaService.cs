/*
 * Declares a single SLA change for a ticket, taking a cost model and a reason value.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

interface IChangeSlaService
{
    void Change(int ticketId, int newSlaId, CostModel cost, Ticket.ChangeSlaReason reason);
}
