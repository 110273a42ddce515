/*
 * Contract for named app code called when a ticket is created or changed. It gets the caller's
 * connection and transaction plus the ticket id and person id.
 */
using Microsoft.Data.SqlClient;
using Rebex.Mail;

namespace Mimerex.Apps.API
{
    public interface ITicketAutoAction : ICustomWS
    {
        string Name { get; set; }

        // on ticket created
        void OnTicketCreated(SqlConnection con, SqlTransaction trans, int ticketId, int personId);

        // on ticket changed
        void OnTicketChanged(SqlConnection con, SqlTransaction trans, int ticketId, int personId, string properties);
    }
}
