/*
 * Solver summary holding an info string and counts of total and overdue tickets.
 */
using System.Web;

namespace Mimerex.WebApp.Models.SD.Ticket
{
    public class SolverAvailabilityBaseInfoModel
    {
        public string SolverInfo { get; set; }
        public int TicketsTotal { get; set; }
        public int TicketsOverdue { get; set; }
    }
}
