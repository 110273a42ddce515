/*
 * Contract for named app code called on a received mail message. It gets the connection,
 * transaction, section, ticket and sender ids, and returns a bool.
 */
using Mimerex.API.Common.Model.CustomApps;
using Microsoft.Data.SqlClient;
using Rebex.Mail;

namespace Mimerex.Apps.API
{
    public interface IMailMessageAutoAction : ICustomWS
    {
        string Name { get; set; }

        // on message received
        bool OnMessageReceived(SqlConnection con, SqlTransaction trans, MailMessage message, int sectionId, int ticketId, int fromPersonId);
    }
}
