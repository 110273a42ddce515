/*
 * Polls the mailbox of every section that has one configured and passes each received mail to the
 * message service. For each section, the mail reader provider picks a reader. The reader opens a
 * client, reads the mails, and marks each mail as processed once the message service has handled
 * it. FailedMails lives as long as the task instance and is passed to ReadMails on every run. When
 * processing a mail throws, its count rises under an id chosen by connection type. Errors are
 * caught at three levels (the whole run, each section, each mail), so one bad mail or mailbox does
 * not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Infrastructure;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Tasks.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Tasks;

public class MailboxReaderTask : PeriodicAfterPreviousTask
{
    private readonly IConfiguration configuration;
    private readonly IMailReaderProvider mailReaderProvider;
    private readonly ISectionService sectionService;
    private readonly IMessageService messageService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

    protected override int PeriodSeconds
    {
        get
        {
            // A missing or non-integer SleepSeconds gives 60, so "abc" yields 60. Any value that
            // parses is used as it is, so "30" yields 30 and "0" yields 0.
            if (!int.TryParse(configuration["SleepSeconds"], out int seconds))
                return 60;
            return seconds;
        }
    }

    protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;


    /// <summary>
    /// Counts persist across runs because the dictionary belongs to the task instance, and nothing
    /// in this class removes entries.
    /// </summary>
    public IDictionary<string, int> FailedMails = new Dictionary<string, int>();

    public MailboxReaderTask(ILogger<MailboxReaderTask> logger, IServiceScopeFactory serviceScopeFactory, IActivationKeyService activationKeyService,
        IConfiguration configuration, IMailReaderProvider mailReaderProvider, ISectionService sectionService, IMessageService messageService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService) : base(logger, serviceScopeFactory, activationKeyService)
    {
        this.configuration = configuration;
        this.mailReaderProvider = mailReaderProvider;
        this.sectionService = sectionService;
        this.messageService = messageService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
    }

    protected override bool IsActivatedCore()
    {
        logger.LogDebug("Checking activation.");
        return IsSDActivated();
    }

    public override async Task Action(CancellationToken cancellationToken)
    {
        try
        {
            logger.LogInformation("Getting sections with configured mailbox.");
            var sections = await sectionService.GetAllWithMailboxAsync(cancellationToken);
            foreach (var section in sections)
            {
                // Cancellation is checked only between sections, so a section that has already
                // started is read to the end.
                if (cancellationToken.IsCancellationRequested)
                    break;
                await ProcessSectionAsync(section, cancellationToken);
            }
        }
        catch (Exception ex)
        {
            // The connection string is attached to the exception data with its password hidden
            // before the error is logged.
            ex.Data.Add("Connection String", LogHelper.HidePasswordInConnectionString(DatabaseConfig.GetConnectionString()));
            logger.LogError(ex, "Error in MailboxReaderTask.");
        }
    }

    private async Task ProcessSectionAsync(tHdSection section, CancellationToken cancellationToken)
    {
        try
        {
            logger.LogInformation("Checking mailbox of service: {Service}", section.sHdSection);
            var reader = mailReaderProvider.GetMailReaderForSection(section);
            // The using block disposes the client when the section ends, even if processing
            // throws. A null client means the section is skipped.
            using (var client = await reader.GetClientForSectionAsync(section, cancellationToken))
            {
                if (client != null)
                {
                    // The shared failure counts go to ReadMails with each call. The result pairs
                    // each mail's identifier with its message.
                    var mails = reader?.ReadMails(client, section, FailedMails, cancellationToken);
                    if (mails != null)
                    {
                        foreach (var mail in mails)
                        {
                            // Mails are handled one after another. ProcessMessageAsync catches its
                            // own errors, so a failing mail does not end the loop.
                            await ProcessMessageAsync(section, reader, client, mail.Key, mail.Value, cancellationToken);
                        }
                    }
                }
            }
        }
        catch (Exception exc)
        {
            // Section-level errors go to the tenant diagnostics logger with the section's mode and
            // info attached, not to the task's own logger.
            exc.Data.Add("Mode", LogHelper.GetModeFromSection(section));
            LogHelper.FetchSectionInfoIntoException(section, exc);
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(exc, "Error while reading emails.");
        }
    }

    private async Task ProcessMessageAsync(tHdSection section, IMailReaderService? reader, IEmailClient client, MailIdentifierModel mailIdentifier, MyMailMessageModel myMailMessage, CancellationToken cancellationToken)
    {
        try
        {
            await messageService.ProcessReceivedAsync(myMailMessage, section, cancellationToken);
            // A mail is marked processed only after ProcessReceivedAsync completes. If that call
            // throws, the mark is skipped and the mail's failure count rises instead.
            reader?.UpdateProcessedMail(client, mailIdentifier, section);
        }
        catch (Exception exc)
        {
            exc.Data.Add("Mode", LogHelper.GetModeFromSection(section));
            LogHelper.FetchSectionInfoIntoException(section, exc);
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(exc, "Error while processing email.");
            string mailId = GetMailIdentifier(section, mailIdentifier);
            // A mail's first failure stores 1, and each later failure adds 1 to its entry.
            if (!FailedMails.ContainsKey(mailId))
                FailedMails.Add(mailId, 1);
            else
                FailedMails[mailId]++;
        }
    }

    /// <summary>
    /// The id field depends on the section's connection type: GraphMessageId for Graph API, ImapId
    /// for IMAP, and EwsId.Value for any other type. A null id becomes an empty string, so all
    /// mails without an id share the key "" in FailedMails.
    /// </summary>
    private static string GetMailIdentifier(tHdSection section, MailIdentifierModel mailIdentifier)
    {
        string mailId = string.Empty;
        if (section.MailServerConnectionTypeId == (int)MailServerConnectionType.MailServerConnectionTypeId.MicrosoftGraphApi)
            mailId = mailIdentifier.GraphMessageId?.ToString() ?? string.Empty;
        else if (section.MailServerConnectionTypeId == (int)MailServerConnectionType.MailServerConnectionTypeId.Imap)
            mailId = mailIdentifier.ImapId ?? string.Empty;
        else
            mailId = mailIdentifier.EwsId?.Value ?? string.Empty;

        return mailId;
    }
}
