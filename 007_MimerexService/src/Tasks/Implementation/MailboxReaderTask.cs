/*
 * Polls the mail of every section that has a mailbox configured and hands each message to the
 * message service, on a period read from configuration. Action lists the sections.
 * ProcessSectionAsync opens a client through the reader chosen for that section and reads its
 * mails. ProcessMessageAsync processes one message and then marks it processed through the reader.
 * Errors are caught at each of these three levels, so a failing section or message does not stop
 * the ones after it, and failed messages are counted in FailedMails, which is handed back to the
 * reader on later reads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Providers;
using Mimerex.Service.Services;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Exception = System.Exception;

namespace Mimerex.Service.Tasks.Implementation
{
    public class MailboxReaderTask : PeriodicAfterPreviousTask
    {
        /// <summary>
        /// A missing or non-numeric "SleepSeconds" value falls back to 60: "120" gives 120 seconds,
        /// while "abc" or no entry gives 60.
        /// </summary>
        protected override int PeriodSeconds => int.TryParse(configuration["SleepSeconds"], out int x) ? x : 60;

        protected override PeriodicAfterMoment PeriodicAfter => PeriodicAfterMoment.PreviousEnded;

        /// <summary>
        /// Failure counts keyed by the string from GetMailIdentifier. The dictionary lives as long
        /// as this task instance, so counts add up across runs, and it is passed to ReadMails on
        /// every read.
        /// </summary>
        public IDictionary<string, int> FailedMails = new Dictionary<string, int>();

        private readonly IConfiguration configuration;
        private readonly IMailReaderProvider mailReaderProvider;
        private readonly ISectionService sectionService;
        private readonly IMessageService messageService;
        private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;

        public MailboxReaderTask(
            ILogger<MailboxReaderTask> logger,
            IServiceScopeFactory serviceScopeFactory,
            IActivationKeyService activationKeyService,
            IConfiguration configuration,
            IMailReaderProvider mailReaderProvider,
            ISectionService sectionService,
            IMessageService messageService,
            ITenantDiagnosticsLogService tenantDiagnosticsLogService) : base(logger, serviceScopeFactory, activationKeyService)
        {
            this.configuration = configuration;
            this.mailReaderProvider = mailReaderProvider;
            this.sectionService = sectionService;
            this.messageService = messageService;
            this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        }

        public override bool IsActivated()
        {
            logger.LogDebug("Checking activation.");

            return IsSDActivated();
        }

        /// <summary>
        /// Cancellation is checked only between sections; a section already started keeps running
        /// with the same token. A failure while listing sections reaches the catch below, which
        /// attaches the connection string with its password hidden before logging.
        /// </summary>
        public override async Task Action(CancellationToken cancellationToken)
        {
            try
            {
                logger.LogInformation("Getting sections with configured mailbox.");
                var sections = await sectionService.GetAllWithMailboxAsync(cancellationToken);

                foreach (var section in sections)
                {
                    if (cancellationToken.IsCancellationRequested)
                        break;

                    await ProcessSectionAsync(section, cancellationToken);
                }
            }
            catch (Exception e)
            {
                e.Data.Add("Connection String", LogHelper.HidePasswordInConnectionString(Infrastructure.DatabaseConfig.GetConnectionString()));
                logger.LogError(e, "Error in MailboxReaderTask.");
            }
        }

        private async Task ProcessSectionAsync(tHdSection section, CancellationToken cancellationToken)
        {
            try
            {
                logger.LogInformation("Checking mailbox of service: {Service}", section.sHdSection);
                var reader = mailReaderProvider.GetMailReaderForSection(section);
                using IEmailClient client = await reader.GetClientForSectionAsync(section, cancellationToken);
                // A null client skips this section without an error. The using declaration above
                // keeps the client open until this method returns, which is after every message
                // has used it in ProcessMessageAsync.
                if (client == null)
                    return;

                var mailMessages = reader?.ReadMails(client, section, FailedMails, cancellationToken);
                // A null result from ReadMails ends this section quietly.
                if (mailMessages == null)
                    return;

                // Messages are processed one after another, in the order ReadMails yields them,
                // and each is awaited before the next starts.
                foreach (var (mailIdentifier, myMailMessage) in mailMessages)
                {
                    await ProcessMessageAsync(section, reader, client, mailIdentifier, myMailMessage, cancellationToken);
                }
            }
            catch (Exception e)
            {
                // Section details are added to the exception data, so the tenant diagnostics log
                // shows which mailbox failed.
                e.Data.Add("Mode", LogHelper.GetModeFromSection(section));
                LogHelper.FetchSectionInfoIntoException(section, e);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(e, "Error while reading emails.");
            }
        }

        private async Task ProcessMessageAsync(tHdSection section, IMailReaderService reader, IEmailClient client, MailIdentifierModel mailIdentifier, MyMailMessageModel myMailMessage, CancellationToken cancellationToken)
        {
            try
            {
                await messageService.ProcessReceivedAsync(myMailMessage, section, cancellationToken);
                // The mail is marked processed only after ProcessReceivedAsync succeeds. If
                // processing throws, the mail stays unmarked and its failure count grows instead.
                reader?.UpdateProcessedMail(client, mailIdentifier, section);
            }
            catch (Exception e)
            {
                e.Data.Add("Mode", LogHelper.GetModeFromSection(section));
                LogHelper.FetchSectionInfoIntoException(section, e);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(e, "Error while processing email.");

                // The first failure adds the key with a count of 1 and each later failure
                // increments it, so a third failure of the same mail leaves 3.
                string mailIdentifierSerialized = GetMailIdentifier(section, mailIdentifier);
                if (!FailedMails.ContainsKey(mailIdentifierSerialized))
                    FailedMails.Add(mailIdentifierSerialized, 1);
                else
                    FailedMails[mailIdentifierSerialized]++;
            }
        }

        /// <summary>
        /// Chooses the ID that matches the section's connection type: type 2 uses the Graph message
        /// ID, type 4 the IMAP ID, and any other type the EWS ID. A missing ID yields an empty
        /// string, so all such failures share one key.
        /// </summary>
        private static string GetMailIdentifier(tHdSection section, MailIdentifierModel mailIdentifier)
        {
            if (section.MailServerConnectionTypeId == 2)
            {
                return mailIdentifier.GraphMessageId?.ToString() ?? string.Empty;
            }
            if (section.MailServerConnectionTypeId == 4)
            {
                return mailIdentifier.ImapId ?? string.Empty;
            }

            return mailIdentifier.EwsId?.Value ?? string.Empty;
        }
    }
}
