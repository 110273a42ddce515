/*
 * Reads a ticket template's values for every column of the tHdTicket table. The column list is
 * built as a bracket-quoted, comma-separated string and passed to the repository.
 */
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;

namespace Mimerex.WebApp.Service.SD.Ticket
{
    public class TicketTemplateService : ITicketTemplateService
    {
        /// <summary>
        /// The repository is created here rather than injected, and the field is public, so callers
        /// can replace it.
        /// </summary>
        public ITicketTemplateRepository ticketTemplateRepository = new TicketTemplateRepository();

        public object GetTicketTemplateColumns(int ticketTemplateId)
        {
            string columnsToSelect = "";
            var columns = ticketTemplateRepository.GetColumnNamesForTable("tHdTicket");
            foreach (var column in columns)
            {
                // Commas go only between names. Columns A and B give "[A],[B]"; no columns give an
                // empty string.
                if (columnsToSelect == "")
                {
                    columnsToSelect += ("[" + column + "]");
                }
                else
                {
                    columnsToSelect += (",[" + column + "]");
                }
            }

            return ticketTemplateRepository.GetTicketTemplateColumns(ticketTemplateId, columnsToSelect);
        }
    }
}
