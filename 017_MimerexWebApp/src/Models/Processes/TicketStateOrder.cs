/*
 * Ranks for ticket states, from New at 1 to UnusualSystem at 5000.
 */
namespace Mimerex.WebApp.Models.Processes
{
    public enum TicketStateOrder
    {
        New = 1,
        Resolved = 1000,
        Closed = 2000,
        Unusual = 4000,
        UnusualSystem = 5000,
    }
}
