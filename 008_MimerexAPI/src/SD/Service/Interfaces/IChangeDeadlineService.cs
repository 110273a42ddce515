/*
 * Declares deadline changes by ticket id or by a loaded tHdTicket. Both overloads return an int
 * and take a nullable deadline, so the signature allows passing null.
 */
using System;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces
{
    public interface IChangeDeadlineService
    {
        int Change(int ticketId, DateTime? newDeadline, HtmlTextModel message, CostModel cost, Ticket.ChangeDeadlineFlags flags);
        int Change(tHdTicket ticket, DateTime? newDeadline, HtmlTextModel message, CostModel cost, Ticket.ChangeDeadlineFlags flags);
    }
}
