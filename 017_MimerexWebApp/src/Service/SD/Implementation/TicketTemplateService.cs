/*
 * Builds a bracketed, comma-separated list of the tHdTicket column names and passes it with the
 * template id to the repository, returning whatever the repository returns for that template's
 * columns.
 */
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Implementation;

namespace Mimerex.WebApp.Service.SD.Implementation
{
    using System.Collections.Generic;
    using Mimerex.WebApp.Models.Detail;
    using Models;
    using Models.Database;
    using Models.SD;
    using Models.SD.Ticket;
    using Mimerex.API.Common;
    using Infrastructure;
    using static Models.ColumnsControl;
    using Resources;
    using ViewModels;
    using ViewModels.AM;
    using ViewModels.SD;
    using ViewModels.SD.Ticket;

    public class TicketTemplateService : ITicketTemplateService
    {
        public ITicketTemplateRepository ticketTemplateRepository = new TicketTemplateRepository();

        public object GetTicketTemplateColumns(int ticketTemplateId)
        {
            string columns = "";
            IEnumerable<string> columnNames = ticketTemplateRepository.GetColumnNamesForTable("tHdTicket");

            foreach (var columnName in columnNames)
            {
                // The first name gets no leading comma. For example, names A and B give "[A],[B]",
                // and no names give an empty string.
                if (columns == "")
                {
                    columns += "[" + columnName + "]";
                }
                else
                {
                    columns += ",[" + columnName + "]";
                }
            }
            return ticketTemplateRepository.GetTicketTemplateColumns(ticketTemplateId, columns);
        }
    }
}
