using Mimerex.Service.Models.Common.Email;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    /// <summary>
    /// Data access for the outgoing support-mail queue in tSupportMail; the sender service takes
    /// one queued ID at a time, then reads its EML and either deletes the row or records a failed
    /// attempt.
    /// </summary>
    public interface IMailSenderRepository
    {
        /// <summary>
        /// Retrieves the first mail ID in the queue, ordered by date for newest messages.
        /// </summary>
        /// <returns>The mail ID of the first mail in the queue, or 0 if no mail is available.</returns>
        Task<int> GetFirstMailIdInQueueAsync(int mailSendMaxAttempts, int mailSendRetryIntervalMinutes, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves the SMTP server credentials from the database for sending emails.
        /// </summary>
        /// <returns>A SendEmailCredentialsModel containing the SMTP server details, or null if no credentials are found.</returns>
        Task<SendEmailCredentialsModel> GetSmptCredentialsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves the count of unsent emails for system notifications.
        /// </summary>
        /// <returns>The number of mail items having sent false.</returns>
        Task<int> GetUnsentMailCountAsync(int mailSendMaxAttempts, CancellationToken cancellationToken);

        /// <summary>
        /// Retrieves the email message content as a byte array from the database for a specified message ID.
        /// </summary>
        /// <param name="messageId">The unique identifier of the email message.</param>
        /// <returns>A byte array containing the EML message data, or null if the message is not found.</returns>
        Task<byte[]> GetEmlFromMailAsync(int messageId, CancellationToken cancellationToken);

        /// <summary>
        /// Deletes an email message from the database based on its unique identifier.
        /// </summary>
        /// <param name="messageId">The unique identifier of the email message to delete.</param>
        /// <remarks>
        /// This method executes a DELETE query on the tSupportMail table and DOES NOT specify what happens with EML. 
        /// Ensure to delete EML file separately before calling this method.
        /// </remarks>
        Task DeleteMailAsync(int messageId, CancellationToken cancellationToken);

        /// <summary>
        /// Updates an unsent email message with an error, last error date and a send attempt count.
        /// </summary>
        /// <param name="messageId">The unique identifier of the email message to update.</param>
        /// <param name="errorMessage">The error message details to store in the database.</param>
        /// <remarks>
        /// This method executes an UPDATE query on the tSupportMail table, setting the Attempt_Count field
        /// to the incremented value from Attempt_Info for the specified ID.
        /// </remarks>
        Task UpdateUnsentMailAsync(int messageId, string errorMessage, CancellationToken cancellationToken);
    }
}
