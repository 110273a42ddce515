/*
 * Per-section mail reading: get a client, read its mails into an identifier-keyed map, then mark
 * each handled mail processed.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IMailReaderService
    {
        /// <summary>
        /// The client is nullable, so it must be checked for null before it goes to ReadMails.
        /// </summary>
        Task<IEmailClient?> GetClientForSectionAsync(tHdSection section, CancellationToken cancellationToken);
        /// <summary>
        /// ReadMails is synchronous even though it accepts a cancellation token.
        /// </summary>
        IDictionary<MailIdentifierModel, MyMailMessageModel> ReadMails(IEmailClient client, tHdSection section, IDictionary<string, int> failedMails, CancellationToken cancellationToken);
        void UpdateProcessedMail(IEmailClient client, MailIdentifierModel mailIdentifier, tHdSection section);
    }
}
