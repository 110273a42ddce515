/*
 * Connects incoming mail with custom apps. It saves a received message as raw EML bytes in the
 * repository, deletes stored messages by id, and forwards a message-received event to the custom
 * apps client, returning the client's answer. AreEnabled only reports a static flag and does not
 * consult the repository or the client.
 */
using System.IO;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Service;
using Rebex.Mail;
using Mimerex.Service.Repository;

namespace Mimerex.Service.Services.Implementation
{
    internal class CustomAppsService : ServiceBase, ICustomAppsService
    {
        private readonly IReceivedMessageRepository  receivedMessageRepository;
        private readonly ICustomAppsClientService    customAppsClientService;

        public CustomAppsService(
            ILogger<CustomAppsService> logger, 
            IReceivedMessageRepository receivedMessageRepository, 
            ICustomAppsClientService customAppsClientService
        ) : base(logger)
        {
            this.receivedMessageRepository = receivedMessageRepository;
            this.customAppsClientService = customAppsClientService;
        }

        public bool AreEnabled()
        {
            logger.LogTrace("");
            return Mimerex.Apps.Apps.AreAppsEnabled;
        }

        public async Task<int> SaveReceivedMessageAsync(MailMessage message)
        {
            logger.LogTrace("");
            // A GUID file name keeps concurrent saves from overwriting each other in the shared
            // temp folder.
            string file = Path.GetTempPath() + Guid.NewGuid().ToString() + ".eml";
            // The message is written to the temp file and then read back as bytes, because the
            // stored record holds the raw file content.
            message.Save(file);

            var fs = File.Open(file, FileMode.Open);
            var emlFile = new byte[fs.Length + 1];
            fs.Read(emlFile, 0, emlFile.Length);
            fs.Close();
            var receivedMessage = new ReceivedMessage()
            {
                EmlMail = emlFile,
                Created = DateTime.UtcNow
            };
            var id = await receivedMessageRepository.CreateAsync(receivedMessage);
            // The temp file is removed only after CreateAsync returns. The returned id is the new
            // record's key for later DeleteReceivedMessageAsync calls.
            File.Delete(file);
            return id;
        }

        public async Task DeleteReceivedMessageAsync(int id, CancellationToken cancellationToken)
        {
            logger.LogTrace("{Id}", id);
            await receivedMessageRepository.DeleteAsync(id, cancellationToken);
        }

        public bool OnMessageReceived(int personId, int messageId, int sectionId, int ticketId)
        {
            logger.LogTrace("{PersonId}, {MessageId}, {SectionId}, {TicketId}", personId, messageId, sectionId, ticketId);

            OnMessageReceivedRequest request = new OnMessageReceivedRequest { FromPersonId = personId, MessageId = messageId, SectionId = sectionId, TicketId = ticketId };
            // The boolean comes straight from the custom apps client; this method adds no logic of
            // its own.
            return customAppsClientService.IMailMessageAutoAction_OnMessageReceived(request);
        }
    }
}
