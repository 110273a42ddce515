/*
 * Wraps a single localized column view row as ticket process column data.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Model
{
    public class TicketProcessColumnModel
    {
        public vColumnLoc Column { get; set; }
    }
}
