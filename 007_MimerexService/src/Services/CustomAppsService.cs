/*
 * Connects mail handling with custom app plugins. It stores an incoming message as raw EML bytes
 * in the received message table and deletes such records by id. It also forwards message-received
 * events to the plugin client and reports whether apps are enabled from a static flag.
 * SaveReceivedMessageAsync serializes the message through a temporary file. It returns the
 * repository-assigned id, which is the same key DeleteReceivedMessageAsync takes.
 */
using Mimerex.Apps;
using Mimerex.API.Common.Model.CustomApps.Requests;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.Service.Services;

/// <summary>
/// Service which is responsible for comunication with plugins.
/// </summary>
internal class CustomAppsService : ServiceBase, ICustomAppsService
{
    private readonly IReceivedMessageRepository receivedMessageRepository;
    private readonly ICustomAppsClientService customAppsClientService;
    public CustomAppsService(ILogger<CustomAppsService> logger, IReceivedMessageRepository receivedMessageRepository, ICustomAppsClientService customAppsClientService) : base(logger)
    {
        this.receivedMessageRepository = receivedMessageRepository;
        this.customAppsClientService = customAppsClientService;
    }

    /// <inheritdoc/>
    public bool AreEnabled()
    {
        logger.LogTrace("");

        return Mimerex.Apps.Apps.AreAppsEnabled;
    }

    /// <inheritdoc/>
    public async Task<int> SaveReceivedMessageAsync(MailMessage message)
    {
        logger.LogTrace("");

        // A GUID name keeps concurrent saves from overwriting each other in the shared temp
        // directory.
        string filename = Path.GetTempPath() + Guid.NewGuid().ToString() + ".eml";

        // Rebex writes the message in its MIME form. Reading the file back gives the exact bytes
        // stored as EmlMail.
        message.Save(filename);

        FileStream fs = File.Open(filename, FileMode.Open);

        var bytes = new byte[fs.Length + 1];

        // Fills the first fs.Length bytes of the buffer. ReadExactly throws EndOfStreamException
        // if the stream delivers fewer.
        fs.ReadExactly(bytes, 0, bytes.Length - 1);

        fs.Close();

        var record = new ReceivedMessage()
        {
            EmlMail = bytes,
            Created = DateTime.UtcNow
        };

        int id = await receivedMessageRepository.CreateAsync(record);

        // The temporary file is removed only after the repository has returned the new id.
        File.Delete(filename);

        return id;
    }

    /// <inheritdoc/>
    public async Task DeleteReceivedMessageAsync(int id, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Id}", id);

        await receivedMessageRepository.DeleteAsync(id, cancellationToken);
    }

    /// <inheritdoc/>
    public bool OnMessageReceived(int personId, int messageId, int sectionId, int ticketId)
    {
        logger.LogTrace("{PersonId}, {MessageId}, {SectionId}, {TicketId}", personId, messageId, sectionId, ticketId);

        var request = new OnMessageReceivedRequest()
        {
            FromPersonId = personId,
            MessageId = messageId,
            SectionId = sectionId,
            TicketId = ticketId
        };

        // The cast throws InvalidCastException if the injected client does not implement
        // ISDCustomAppsClientService. The plugin's boolean answer is returned unchanged.
        return ((ISDCustomAppsClientService)customAppsClientService).IMailMessageAutoAction_OnMessageReceived(request);
    }
}
