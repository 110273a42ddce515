/*
 * Pairs a ticket template column value with its column definition; it has no logic.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
    public class TicketTemplateColumnModel
    {
        public TicketTemplateColumnValue ColumnValue { get; set; }
        public tColumn Column { get; set; }
    }
}
