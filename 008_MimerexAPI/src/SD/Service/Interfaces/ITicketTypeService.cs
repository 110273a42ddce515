/*
 * Declares the ticket-type operations: reading process columns for a type, with an optional
 * culture, and evaluating related-ticket rules for one ticket.
 */
using System.Globalization;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Service.Interfaces;

internal interface ITicketTypeService
{
    IEnumerable<TicketProcessColumnModel> GetColumns(int ticketTypeId, CultureInfo? culture = null);
    void EvaluateRelatedTicketRules(int ticketId, bool forNewStateInsteadOfCurrent = false);
}
