/*
 * Sends queued emails stored as EML data in a repository, through either Microsoft Graph or SMTP,
 * chosen by SendEmailMethodTypeId on the sending model. RunAll loads that model and branches to
 * RunGraphApiAsync or RunSmtpAsync, which gather credentials and hand off to
 * PrepareCommonDataAndSendsync. That method drains the queue one message id at a time, reloading
 * configuration every MaxEmailsPerRun messages. Each message is loaded and its recipients
 * rewritten by GetMessageAsync, then sent and deleted on success or recorded as unsent on failure.
 * Instance fields hold the timestamps used to throttle repeated diagnostic warnings between runs.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Service.Exceptions;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Providers.Interfaces;
using Mimerex.Service.Repository.Interfaces;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Rebex.Mail;
using Rebex.Mime.Headers;
using Rebex.Net;


namespace Mimerex.Service.Services;

public class MailSenderService : ServiceBase, IMailSenderService
{
    /// <summary>
    /// Fallback port, used only when smtpClient?.Port yields null.
    /// </summary>
    private const int SmtpPortNumber = 25;
    /// <summary>
    /// After this many processed messages the sending configuration is reloaded, so settings
    /// changed mid-drain are picked up without waiting for the next run.
    /// </summary>
    private const int MaxEmailsPerRun = 100;
    private readonly IDateTimeProvider dateTimeProvider;

    private readonly IMailSenderRepository mailSenderRepository;
    private readonly IConfiguration configuration;
    private readonly IPropertyService propertyService;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IGraphApiClientService graphApiClientService;
    private readonly ISmtpService smtpService;
    
    /// <summary>
    /// Shared by all three configuration warnings: a warning is written only when the current hour
    /// differs from this value, so once one fires none repeats until the hour changes. Starting one
    /// hour back makes the first check log; at hour 0 it starts at -1, which matches no hour.
    /// </summary>
    private int LastUnsetSmtpLogEntryHour = DateTime.Now.Hour - 1;
    /// <summary>
    /// Starting a day back makes the first run eligible to log the unsent-count warning.
    /// </summary>
    private DateTime LastUnsentEmailsLogEntry = DateTime.Now.AddDays(-1);

    public MailSenderService(ILogger<MailSenderService> logger, 
        IDateTimeProvider dateTimeProvider, 
        IMailSenderRepository mailSenderRepository,
        IConfiguration configuration,
        IPropertyService propertyService,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IGraphApiClientService graphApiClientService,
        ISmtpService smtpService) 
        : base(logger)
    {
        this.dateTimeProvider = dateTimeProvider;
        this.mailSenderRepository = mailSenderRepository;
        this.configuration = configuration;
        this.propertyService = propertyService;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.graphApiClientService = graphApiClientService;
        this.smtpService = smtpService;
    }

    public async Task RunAll(CancellationToken cancellationToken)
    {
        // A null model means outbound email is not configured; nothing is sent and at most one
        // warning per hour is logged.
        var asem = smtpService.GetMimerexSendingEmailsModel();

        if (asem == null)
        {
            if (!dateTimeProvider.Now.Hour.Equals(LastUnsetSmtpLogEntryHour))
            {
                LastUnsetSmtpLogEntryHour = dateTimeProvider.Now.Hour;
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("Outbound email configuration not set or some of the required values are missing.");
            }
            return;
        }

        // Method 1 goes to Graph; every other value takes the SMTP path, where 2 and 3 pick the
        // connection and login style.
        if (asem.SendEmailMethodTypeId == 1)
        {
            await RunGraphApiAsync(asem, cancellationToken);
        }
        else
        {
            await RunSmtpAsync(asem, cancellationToken);
        }
    }

    private async Task RunGraphApiAsync(MimerexSendingEmailsModel asem, CancellationToken cancellationToken)
    {
        SendEmailCredentialsModel? secm;
        try
        {
            // Failures loading credentials are logged and rethrown, so they reach the caller of
            // RunAll instead of being swallowed.
            secm = await mailSenderRepository.GetSmptCredentialsAsync(cancellationToken);
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during getting Microsoft Graph API configuration for sending emails.");
            throw;
        }

        // Graph needs all four credential fields; a null or incomplete record skips sending and
        // falls back to the throttled warning.
        if (secm != null && !MissingAnyRequiredFields(secm))
        {
            await PrepareCommonDataAndSendsync(asem, secm, cancellationToken);
        }
        else if (!dateTimeProvider.Now.Hour.Equals(LastUnsetSmtpLogEntryHour))
        {
            LastUnsetSmtpLogEntryHour = dateTimeProvider.Now.Hour;
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("Microsoft Graph API not set for sending emails or there was an error during fetching configuration.");
        }
    }

    private async Task RunSmtpAsync(MimerexSendingEmailsModel asem, CancellationToken cancellationToken)
    {
        // Stays null when the SMTP model uses default credentials; SmtpSendFromDbAsync then logs
        // in with SmtpAuthentication.Auto and never reads it.
        SendEmailCredentialsModel? secm = null;

        if (asem.SmtpClient != null)
        {
            if (!asem.SmtpClient.UseDefaultCredentials)
            {
                try
                {
                    secm = await mailSenderRepository.GetSmptCredentialsAsync(cancellationToken);
                }
                catch (Exception ex)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during getting SMTP credentials.");
                    throw;
                }
            }

            await PrepareCommonDataAndSendsync(asem, secm, cancellationToken);
        }
        else if (!dateTimeProvider.Now.Hour.Equals(LastUnsetSmtpLogEntryHour))
        {
            LastUnsetSmtpLogEntryHour = dateTimeProvider.Now.Hour;
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("SMTP not set for sending emails or there was an error during fetching SMTP data.");
        }
    }

    private async Task PrepareCommonDataAndSendsync(MimerexSendingEmailsModel asem, SendEmailCredentialsModel? secm, CancellationToken cancellationToken)
    {
        var mailSendMaxAttempts = propertyService.MailSendMaxAttempts;
        var mailSendRetryIntervalMinutes = propertyService.MailSendRetryIntervalMinutes;

        var processedCount = 0;
        int messageId;

        // The loop ends only when the repository returns an id of zero or less, so a message
        // marked as unsent must stop being returned by this query, through the attempt limit or
        // retry interval, for the loop to advance.
        while ((messageId = await mailSenderRepository.GetFirstMailIdInQueueAsync(mailSendMaxAttempts, mailSendRetryIntervalMinutes, cancellationToken)) > 0)
        {
            // The send methods record their own send failures; this catch covers errors outside
            // their inner try blocks, such as loading or parsing the EML data or a failing
            // UpdateUnsentMailAsync call.
            try
            {
                // The method is read from asem on every pass, so a refresh below can switch
                // between Graph and SMTP in the middle of a drain.
                if (asem.SendEmailMethodTypeId == 1)
                    await GraphApiSendFromDbAsync(messageId, secm, cancellationToken);
                else
                    await SmtpSendFromDbAsync(messageId, asem, secm, cancellationToken);
            }
            catch (Exception ex)
            {
                await mailSenderRepository.UpdateUnsentMailAsync(messageId, ex.Message, cancellationToken);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error during processing an email (id {MessageId}).", messageId);
            }

            if (++processedCount >= MaxEmailsPerRun)
            {
                // A null refreshed model, meaning configuration was removed or Graph credentials
                // became incomplete, stops the drain; remaining messages wait for a later run.
                var (refreshedAsem, refreshedSecm) = await RefreshSendingConfigAsync(cancellationToken);
                if (refreshedAsem == null)
                    break;

                asem = refreshedAsem;
                secm = refreshedSecm;
                processedCount = 0;
            }
        }

        // Compares only the day of the month. The timestamp moves only when the count is above
        // zero, so while the queue has no failed mail, the count is queried on every run.
        if (dateTimeProvider.Now.Day != LastUnsentEmailsLogEntry.Day)
        {
            var unableToSendCount = await mailSenderRepository.GetUnsentMailCountAsync(mailSendMaxAttempts, cancellationToken);

            if (unableToSendCount > 0)
            {
                LastUnsentEmailsLogEntry = dateTimeProvider.Now;
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("The email queue currently contains {UnableToSendCount} emails that could not have been sent.", unableToSendCount);
            }
        }
    }

    private async Task GraphApiSendFromDbAsync(int messageId, SendEmailCredentialsModel? secm, CancellationToken cancellationToken)
    {
        logger.LogTrace("Sending queued email (id {MessageId})", messageId);
        
        var msg = await GetMessageAsync(messageId, cancellationToken);

        try
        {
            // A new client is created for each message and disposed once it has been sent.
            using var client = await graphApiClientService.GetAsync(secm.ClientId, secm.TenantId, secm.ClientSecret, secm.LoginEmail, cancellationToken);
            await client.SendMessageAsync(msg);
            await mailSenderRepository.DeleteMailAsync(messageId, cancellationToken);
            logger.LogTrace("Message {MessageId} sent.", messageId);
        }
        catch (GraphException gex)
        {
            // For a 403 send-as denial, the mailbox and the From address are attached to the
            // exception data so the warning shows which identity was refused.
            if (gex.ProtocolCode == "403" && gex.Message.Contains("ErrorSendAsDenied", StringComparison.OrdinalIgnoreCase))
            {
                gex.Data["From mailbox"] = secm.LoginEmail;
                gex.Data["Send as"] = msg.From;
            }
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(gex, "Failed to send message via Microsoft Graph API. Subject={Subject}, To={To}, Cc={CC}, Bcc={Bcc}, MsgID={MessageId}", msg.Subject, msg.To, msg.CC, msg.Bcc, messageId);
            // The message stays queued, but with the error text recorded, so it becomes subject to
            // the attempt limit and retry interval.
            await mailSenderRepository.UpdateUnsentMailAsync(messageId, gex.Message, cancellationToken);
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(ex, "Failed to send message via Microsoft Graph API. Subject={Subject}, To={To}, Cc={CC}, Bcc={Bcc}, MsgID={MessageId}", msg.Subject, msg.To, msg.CC, msg.Bcc, messageId);
            await mailSenderRepository.UpdateUnsentMailAsync(messageId, ex.Message, cancellationToken);
        }
    }

    private async Task SmtpSendFromDbAsync(int messageId, MimerexSendingEmailsModel asem, SendEmailCredentialsModel? scredentials, CancellationToken cancellationToken)
    {
        logger.LogTrace("Sending queued email (id {MessageId})", messageId);
        
        var smtpClient = asem.SmtpClient;

        var msg = await GetMessageAsync(messageId, cancellationToken);

        try
        {
            using var client = new Smtp();

            // GetValue<bool> returns false when the key is missing, so the system proxy is used
            // and revocation checks run unless configuration says otherwise.
            client.UseSystemProxy(smtpClient?.Host ?? string.Empty, configuration.GetValue<bool>("DontUseSystemProxy"));
            client.Settings.SetupServerCertificateRevocation(configuration.GetValue<bool>("SkipCertRevocationCheck"));

            // Method 2 always connects with explicit TLS, whatever EnableSsl says.
            if ((smtpClient?.EnableSsl ?? false) || asem.SendEmailMethodTypeId == 2)
            {
                client.Connect(smtpClient?.Host, smtpClient?.Port ?? SmtpPortNumber, SslMode.Explicit);
            }
            else
            {
                client.Connect(smtpClient?.Host, smtpClient?.Port ?? SmtpPortNumber);
            }

            // Login order: default credentials win; then OAuth for method 2 when credentials
            // exist; then login and password for method 3 only when LoginEmail is set. Any other
            // case sends without logging in.
            if (smtpClient?.UseDefaultCredentials ?? false)
            {
                client.Login(SmtpAuthentication.Auto);
            }
            else if (asem.SendEmailMethodTypeId == 2 && scredentials != null)
            {        
                    await client.LoginAsync(scredentials.LoginEmail, GetApplicationTokenForSmtp(scredentials), SmtpAuthentication.OAuth20, null);
            }
            else if (asem.SendEmailMethodTypeId == 3)
            {
                if (!string.IsNullOrEmpty(scredentials?.LoginEmail))
                {
                    client.Login(scredentials.LoginEmail, scredentials.Password);
                }
            }

            // Rebex has agressive STARTTLS capability that we need to turn off
            client.EnabledExtensions &= ~SmtpExtensions.StartTLS;
            // Enhanced status codes are disabled together with STARTTLS before sending.
            client.EnabledExtensions &= ~SmtpExtensions.EnhancedStatusCodes;

            await SmtpSendAsync(client, msg, messageId);
        }
        catch (SmtpAllRecipientsRejectedException arrEx)
        {
            // No warning here because SmtpSendAsync already logged the rejection with the original
            // recipient lists.
            await mailSenderRepository.UpdateUnsentMailAsync(messageId, arrEx.Message, cancellationToken);
            return;
        }
        catch (Exception ex)
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(ex, "Failed to send message via SMTP. Subject={Subject}, To={To}, Cc={CC}, Bcc={Bcc}, MsgID={MessageId}", msg.Subject, msg.To, msg.CC, msg.Bcc, messageId);
            await mailSenderRepository.UpdateUnsentMailAsync(messageId, ex.Message, cancellationToken);
            return;
        }

        // Deletion happens only after SmtpSendAsync returns normally, so a message is never
        // removed from the queue after a failed send.
        await mailSenderRepository.DeleteMailAsync(messageId, cancellationToken);
        logger.LogTrace("Message {MessageId} sent.", messageId);
    }

    private async Task<MailMessage> GetMessageAsync(int messageId, CancellationToken cancellationToken)
    {
        byte[] emailData = await mailSenderRepository.GetEmlFromMailAsync(messageId, cancellationToken);
        var msg = new MailMessage();
        msg.Load(emailData);

        // Only the first CC and first To entries are checked; a placeholder address containing
        // "Undisclosed" there is dropped, and later matches are kept.
        if (msg.CC.Count > 0 && msg.CC[0].Address.Contains("Undisclosed"))
        {
            msg.CC.RemoveAt(0);
        }

        if (msg.To.Count > 0 && msg.To[0].Address.Contains("Undisclosed"))
        {
            msg.To.RemoveAt(0);
        }

        var easf = msg.From.FirstOrDefault();
        // A missing, blank or placeholder sender is replaced by the standard sender address; if
        // that property is blank, the original From is left unchanged.
        if (easf == null || string.IsNullOrWhiteSpace(easf.Address) || easf.Address.Contains("Undisclosed"))
        {
            if (!string.IsNullOrWhiteSpace(propertyService.MimerexStandardSenderAddress))
            {
                msg.From.Clear();
                msg.From.Add(new MailAddress(propertyService.MimerexStandardSenderAddress));

                tenantDiagnosticsLogService.GetDiagnosticsLogger().Info("Email message '{Subject}' had no sender address set. Using standard sender address: {StandardSenderAddress}", msg.Subject, propertyService.MimerexStandardSenderAddress);
            }
        }

        // Each X-Receiver header value becomes an address; an unparsable value throws here, and
        // the message is then recorded as unsent by the caller.
        var copies = msg.Headers
            .GetAllHeaders("X-Receiver")
            .Select(x => new MailAddress(x.Value.ToString()))
            .ToArray();

        var all = new List<MailAddress>();
        all.AddRange(msg.To);
        all.AddRange(msg.CC);

        // Left anti-join, case-insensitive: X-Receiver addresses with no match in To or CC.
        // Example: headers a@x and b@x with To containing B@x give only a@x.
        var except = copies
            .GroupJoin(all,
                Item1 => Item1.Address.ToLower(),
                Item2 => Item2.Address.ToLower(),
                (Item1, ps) => new { Item1, ps })
            .SelectMany(a => a.ps.DefaultIfEmpty(), (a, p) => new { a, p })
            .Where(a => a.p == null)
            .Select(a => a.a.Item1)
            .ToArray();

        // as it was very easy to get around the X-Receiver hack and add every person as a CC,
        // we always add them as Bcc, and remove duplicates in the case they were added as a CC.
        msg.Bcc.AddRange(except);

        // Removing the header keeps the Bcc list from appearing in the sent message.
        msg.Headers.Remove("X-Receiver");
        return msg;
    }

    private async Task SmtpSendAsync(Smtp client, MailMessage msg, int messageId)
    {
        // With maxRetries at 1, a message is sent at most twice: the first rejection removes the
        // refused addresses and retries, and a second rejection brings retryCounter to 2, which is
        // above 1, so the exception is rethrown.
        var retryCounter = 0;
        var maxRetries = 1;
        bool allRecipientsRejected = false;
        List<MailAddress> rejectedRecipients = [];

        while (retryCounter <= maxRetries)
        {
            try
            {
                await client.SendAsync(msg, null);
            }
            catch (SmtpException sex)
            {
                var rejectedRecipientsArr = sex.GetRejectedRecipients();

                // SMTP errors that name no rejected recipients are rethrown at once, with no
                // retry.
                if (rejectedRecipientsArr is null || rejectedRecipientsArr.Length == 0)
                {
                    throw;
                }

                retryCounter++;

                // Captured before removal so the warnings list the recipients as they were before
                // this attempt.
                var toBefore = string.Join(", ", msg.To);
                var ccBefore = string.Join(", ", msg.CC);
                var bccBefore = string.Join(", ", msg.Bcc);
                
                foreach (var badAddr in rejectedRecipientsArr)
                {
                    // Accumulates across attempts, so the second warning names the recipients
                    // rejected in both rounds.
                    rejectedRecipients.Add(badAddr.Address);

                    RemoveRecipientByEmail(msg.To, badAddr.Address);
                    RemoveRecipientByEmail(msg.CC, badAddr.Address);
                    RemoveRecipientByEmail(msg.Bcc, badAddr.Address);
                }

                // When every recipient has been removed, the method logs and raises the dedicated
                // exception, which the caller records without a second warning.
                if (msg.To.Count == 0 && msg.CC.Count == 0 && msg.Bcc.Count == 0)
                {
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(sex, "Failed to send message, all recipients rejected. Subject={Subject}, To={To}, Cc={CC}, Bcc={Bcc}, MsgID={MessageId}, Rejected recipients={rejectedRecipients}", msg.Subject, toBefore, ccBefore, bccBefore, messageId, string.Join(", ", rejectedRecipients));
                    allRecipientsRejected = true;
                    break;
                }

                if (retryCounter > maxRetries)
                {
                    throw;
                }

                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(sex, "Failed to send message, one or more recipients rejected. Message will be send again without these recipients. Subject={Subject}, To={To}, Cc={CC}, Bcc={Bcc}, MsgID={MessageId}, Rejected recipients={rejectedRecipients}", msg.Subject, toBefore, ccBefore, bccBefore, messageId, string.Join(", ", rejectedRecipients));
                continue;
            }

            // Reached only after a successful send.
            return;
        }

        if (allRecipientsRejected)
        {
            throw new Exceptions.SmtpAllRecipientsRejectedException("All recipients rejected.");
        }
    }

    private void RemoveRecipientByEmail(MailAddressCollection collection, string email)
    {
        // Removes only the first case-insensitive match; the caller runs it on To, CC and Bcc, so
        // one address is removed once from each list.
        for (int i = 0; i < collection.Count; i++)
        {
            if (collection[i].Address.Equals(email, StringComparison.OrdinalIgnoreCase))
            {
                collection.RemoveAt(i);
                return;
            }
        }
    }

    private string GetApplicationTokenForSmtp(SendEmailCredentialsModel scredentials)
    {
        // Uses the client-credentials flow against the public Azure cloud and the Exchange Online
        // default scope; the result is passed as the OAuth 2.0 SMTP password.
        if (scredentials == null) 
            throw new Exception("SMTP credentials not set.");

        var app = Microsoft.Identity.Client.ConfidentialClientApplicationBuilder.Create(scredentials?.ClientId)
            .WithAuthority(Microsoft.Identity.Client.AzureCloudInstance.AzurePublic, scredentials?.TenantId)
            .WithClientSecret(scredentials?.ClientSecret)
            .Build();

        string[] scopes = new string[] { "https://outlook.office365.com/.default" };

        Microsoft.Identity.Client.AuthenticationResult? result = null;

        try
        {
            result = app.AcquireTokenForClient(scopes)
                                   .ExecuteAsync().Result;
        }
        catch (Microsoft.Identity.Client.MsalUiRequiredException ex)
        {
            // Only this exception type is absorbed; it leaves result null, which turns into the
            // generic login failure below. Other token errors propagate.
            this.logger.LogInformation("Error acquiring token:\n{Message}", ex.Message);
        }

        if (result == null)
        {
            throw new Exception("OAuth login to Smtp server failed.");
        }
        return result.AccessToken;
    }

    private async Task<(MimerexSendingEmailsModel? asem, SendEmailCredentialsModel?)> RefreshSendingConfigAsync(CancellationToken cancellationToken)
    {
        logger.LogTrace("Refreshing sending configuration.");

        var refreshedAsem = smtpService.GetMimerexSendingEmailsModel();
        if (refreshedAsem == null)
        {
            return (null, null);
        }

        logger.LogTrace("{SendEmailMethodTypeId}", refreshedAsem.SendEmailMethodTypeId);

        // Graph credentials are validated for completeness just as in RunGraphApiAsync; any gap
        // stops the drain.
        if (refreshedAsem.SendEmailMethodTypeId == 1)
        {
            var secm = await mailSenderRepository.GetSmptCredentialsAsync(cancellationToken);
            if (secm == null || MissingAnyRequiredFields(secm))
            {
                logger.LogTrace("Graph API credentials missing or incomplete.");
                return (null, null);
            }
            return (refreshedAsem, secm);
        }

        if (refreshedAsem.SmtpClient?.UseDefaultCredentials ?? false)
        {
            logger.LogTrace("Using default SMTP credentials.");
            return (refreshedAsem, null);
        }

        logger.LogTrace("Fetching SMTP credentials.");
        // Non-default SMTP credentials are returned without a completeness check and may be null,
        // matching RunSmtpAsync.
        return (refreshedAsem, await mailSenderRepository.GetSmptCredentialsAsync(cancellationToken));
    }

    private static bool MissingAnyRequiredFields(SendEmailCredentialsModel secm)
    {
        // True if any of the four fields is null or empty; all four must be present for Graph and
        // for the refresh check on method 1.
        return string.IsNullOrEmpty(secm.LoginEmail) || string.IsNullOrEmpty(secm.ClientSecret) || string.IsNullOrEmpty(secm.TenantId) || string.IsNullOrEmpty(secm.ClientId);
    }
}
