/*
 * Graph-based mail reading: fetches a section's mails keyed by identifier, marks one mail
 * processed, and sets the section's target folder.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    public interface IGraphApiReaderService
    {
        /// <summary>
        /// The caller owns failedMails, a string-to-int dictionary; unlike
        /// IMailReaderService.ReadMails, this variant also needs a subscriptionId.
        /// </summary>
        Task<IDictionary<MailIdentifierModel, MyMailMessageModel>> GetMailsFromGraphInfoAsync(IEmailClient client, tHdSection section, int subscriptionId, IDictionary<string, int> failedMails, CancellationToken cancellationToken);
        void UpdateProcessedMail(IEmailClient client, MailIdentifierModel mailIdentifier, tHdSection section);
        /// <summary>
        /// Unlike the other two methods, this one takes the concrete GraphApiClient instead of
        /// IEmailClient.
        /// </summary>
        void SetTargetFolder(GraphApiClient client, tHdSection section);
    }
}
