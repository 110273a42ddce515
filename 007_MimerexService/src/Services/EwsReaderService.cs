/*
 * Reads mail from an Exchange mailbox over EWS for one configured section and applies the
 * section's post-processing rules to each handled message. GetClientForSectionAsync connects and
 * authenticates with either a mailbox password or an Entra ID client secret, and records which
 * mode was used on the client. ReadMails then resolves the optional target folder onto that same
 * client, searches the Inbox, and converts each message through the mail message service.
 * UpdateProcessedMail relies on the login mode and target folder stored on the client, so it must
 * receive the client that ReadMails prepared. The caller's failedMails map carries retry counts
 * between reading runs.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Exceptions;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Identity.Client;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Net;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services;

/// <summary>
/// Settings come from both the section record and application configuration keys
/// (DoCertificateValidation, DontUseSystemProxy, SkipCertRevocationCheck).
/// </summary>
public class EwsReaderService : ServiceBase, IMailReaderService
{
    private readonly IConfiguration configuration;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IMailMessageService mailMessageService;

    public EwsReaderService(ILogger<EwsReaderService> logger, IConfiguration configuration, ITenantDiagnosticsLogService tenantDiagnosticsLogService, IMailMessageService mailMessageService)
        : base(logger)
    {
        this.configuration = configuration;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.mailMessageService = mailMessageService;
    }

    /// <summary>
    /// A mailbox password takes precedence, so a section with both a password and a client secret
    /// uses basic login. Any failure, including having neither value, is logged to the tenant
    /// diagnostics log with section details and yields null instead of an exception, so callers
    /// must check for null.
    /// </summary>
    public async Task<IEmailClient> GetClientForSectionAsync(tHdSection section, CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        try
        {
            // Basic Authentication
            if (!string.IsNullOrEmpty(section.sHdSectionMailboxPassword))
            {
                var client = await LoginWithBasicAuth(section);
                return client;
            }

            // OAUTH2
            else if (!string.IsNullOrEmpty(section.EwsClientSecret))
            {
                var client = await LoginWithOAuthAsync(section, cancellationToken);
                return client;
            }

            throw new Exception("Missing client secret or mailbox password.");
        }
        catch (Exception ex)
        {
            ex.Data.Add("Mode", "EWS");
            LogHelper.FetchSectionInfoIntoException(section, ex);

            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while creating and authenticating the email client.");
        }

        return null;
    }

    /// <summary>
    /// The client must be an EwsClient created by GetClientForSectionAsync; a null or different
    /// client raises ArgumentNullException. An exception from the folder lookup is not caught here
    /// and reaches the caller.
    /// </summary>
    public IDictionary<MailIdentifierModel, MyMailMessageModel> ReadMails(IEmailClient client, tHdSection section, IDictionary<string, int> failedMails, CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        var exchangeClient = client as EwsClient ?? throw new ArgumentNullException(nameof(client));
        logger.LogInformation("Checking new emails using EWS.");

        // Ignore self-signed and wrongly-signed certificates
        if (!configuration.GetValue("DoCertificateValidation", true))
        {
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidation;
        }

        // find user-defined folder to move emails to
        FindTargetFolder(exchangeClient, section);

        return ReadMailsFromExchange(exchangeClient, section, failedMails, cancellationToken);
    }

    /// <summary>
    /// The three actions depend on separate flags and can all apply: mark as read, move when a
    /// target folder was resolved by ReadMails, then delete into Deleted Items.
    /// </summary>
    public void UpdateProcessedMail(IEmailClient client, MailIdentifierModel messageId, tHdSection section)
    {
        logger.LogTrace("");

        var exchangeClient = client as EwsClient ?? throw new ArgumentNullException(nameof(client));

        if (section.bHdSectionMessageMarkRead)
            MarkAsRead(exchangeClient, messageId.EwsId);

        if (exchangeClient.MoveToFolderInfo != null)
            MoveToFolder(exchangeClient, messageId.EwsId);

        if (section.bHdSectionMessageRemove)
            Remove(exchangeClient, messageId.EwsId);
    }

    /// <summary>
    /// Each message fails at most a limited number of times. Trace: the first failure stores 1; the
    /// next run raises it to 2 before retrying, and a second failure makes it 3; later runs skip
    /// the message because the count is above 1. A message that fails for an unsupported encoding
    /// or a missing sender is still passed to UpdateProcessedMail, so the section's flags decide
    /// whether it comes back.
    /// </summary>
    private IDictionary<MailIdentifierModel, MyMailMessageModel> ReadMailsFromExchange(EwsClient client, tHdSection section, IDictionary<string, int> failedMails, CancellationToken cancellationToken)
    {
        var messagesToProcess = new Dictionary<MailIdentifierModel, MyMailMessageModel>();

        // Read MIME messages' summaries from Inbox
        EwsItemCollection coll = GetMails(client, section);

        foreach (EwsMessageInfo emi in coll.Cast<EwsMessageInfo>())
        {
            // Message was already processed and failed, try to process it twice, but only once
            if (failedMails.ContainsKey(emi.Id.Value))
            {
                // The count is raised before the cancellation check, so a run cancelled at this
                // message still uses up its retry.
                if (failedMails[emi.Id.Value] > 1)
                    continue;

                failedMails[emi.Id.Value]++;
            }


            if (cancellationToken.IsCancellationRequested)
                break;

            try
            {
                MailMessage mailMessage = client.GetMailMessage(emi.Id);

                // EWS doesn't support UTF-7 encoded mails
                if (mailMessage.Headers.Any(h => h.Raw.Contains("=?utf-7?", StringComparison.OrdinalIgnoreCase)))
                    throw new UnsupportedEncodingException("Email with UTF-7 encoding is not supported. Subject: " + mailMessage.Subject);

                // A message that fails in the catch below is left out of the result but stays in
                // the mailbox for the next run.
                MyMailMessageModel myMailMessageModel = null;
                MailIdentifierModel messageId = new MailIdentifierModel() { EwsId = emi.Id };

                try
                {
                    // process mail message
                    myMailMessageModel = mailMessageService.Get(mailMessage);
                }
                catch (MissingSenderException)
                {
                    // move mail to processed folder even if the From header is missing
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("Skipping email {Subject} because it doesn't have a sender address.", mailMessage.Subject);
                    UpdateProcessedMail(client, messageId, section);
                    continue;
                }

                // When a message has neither To nor CC recipients, the section's login value is
                // used as the recipient so later processing has at least one address.
                if (!myMailMessageModel.To.Any() && !myMailMessageModel.CC.Any())
                    myMailMessageModel.To.Add(section.sHdSectionMailboxLogin);

                // save mail message with email entry ID
                messagesToProcess.Add(messageId, myMailMessageModel);
            }
            catch (UnsupportedEncodingException ex)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(ex.Message);
                UpdateProcessedMail(client, new MailIdentifierModel() { EwsId = emi.Id }, section);
            }
            catch (Exception ex)
            {
                ex.Data.Add("Mode", "EWS");
                LogHelper.FetchSectionInfoIntoException(section, ex);

                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Exception during processing message");
                if (!failedMails.ContainsKey(emi.Id.Value))
                {
                    failedMails.Add(emi.Id.Value, 1);
                }
                else
                {
                    failedMails[emi.Id.Value]++;
                }
            }
        }

        return messagesToProcess;
    }

    /// <summary>
    /// Searching for read OR unread returns every Inbox message. This lets messages that were
    /// already seen, but not moved or removed, be handled again.
    /// </summary>
    private EwsItemCollection GetMails(EwsClient client, tHdSection section)
    {
        // Search for messages to process
        // Check both read and unread messages to support deleting already seen mails
        EwsSearchParameter readStateParam = section.bHdSectionMessageReadOnlyUnread
            ? EwsSearchParameter.IsRead(false)
            : EwsSearchParameter.Or(EwsSearchParameter.IsRead(false), EwsSearchParameter.IsRead(true));

        EwsItemCollection collItem;
        // With OAuth the client impersonates the login address, so the plain Inbox belongs to that
        // mailbox. Basic login has no impersonation and must name the mailbox explicitly.
        if (client.LoginType == EwsClient.EwsLoginType.Basic)
        {
            // Basic bez impersonation: čti z inboxu konkrétního mailboxu (sekce "šablonová")
            var (_, mailbox) = ParseLogin(section.sHdSectionMailboxLogin);
            if (string.IsNullOrEmpty(mailbox))
                mailbox = GetOnlyMailAddress(section.sHdSectionEmail);

            logger.LogInformation("Getting emails from mailbox \"{Mailbox}\".", mailbox);
            collItem = client.SearchItems(new EwsFolderId(EwsSpecialFolder.Inbox, mailbox), EwsItemFields.Id, readStateParam);
        }
        else
        {
            collItem = client.SearchItems(EwsFolderId.Inbox, EwsItemFields.Id, readStateParam);
        }

        logger.LogInformation("Found {Count} new messages in mailbox \"{Mailbox}\".", collItem.Count, section.sHdSectionMailboxLogin);

        return collItem;
    }


    private static string GetOnlyMailAddress(string inputMail)
    {
        try
        {
            var m = new Rebex.Mime.Headers.MailAddress(inputMail);
            return m.Address;
        }
        catch (Exception)
        {
            return inputMail;
        }
    }

    /// <summary>
    /// Searches the whole folder tree from the root and takes the first folder whose name matches
    /// exactly, including case. The result is stored on the client for UpdateProcessedMail; a
    /// missing folder throws and stops the read.
    /// </summary>
    private static void FindTargetFolder(EwsClient client, tHdSection section)
    {
        if (!string.IsNullOrEmpty(section.sHdSectionMessageFolder))
        {
            IList<EwsFolderInfo> coll = client.GetFolderList(EwsFolderId.Root, EwsTraversalScope.Deep);
            client.MoveToFolderInfo = coll.Where(f => f.Name == section.sHdSectionMessageFolder).FirstOrDefault();
            if (client.MoveToFolderInfo == null)
            {
                throw new Exception(string.Format("Folder '{0}' not found", section.sHdSectionMessageFolder));
            }
        }
    }

    private static void Remove(EwsClient client, EwsItemId id)
    {
        client.DeleteItem(id, EwsDeleteMode.MoveToDeletedItems);
    }

    private static void MoveToFolder(EwsClient client, EwsItemId itemId)
    {
        client.MoveItem(itemId, client.MoveToFolderInfo?.Id);

    }

    private static void MarkAsRead(EwsClient client, EwsItemId messageId)
    {
        EwsMessageMetadata emd = new EwsMessageMetadata();
        emd.IsRead = true;
        client.UpdateItem(messageId, emd);
    }


    /// <summary>
    /// Connects with implicit TLS, sets impersonation to the login address, then logs in with an
    /// app-only access token. LoginType tells GetMails to read the impersonated Inbox.
    /// </summary>
    private async Task<EwsClient> LoginWithOAuthAsync(tHdSection section, CancellationToken cancellationToken)
    {
        var client = new EwsClient();
        RebexHelper.UseSystemProxy(client, section.EwsServerName, configuration.GetValue<bool>("DontUseSystemProxy"));

        RebexHelper.SetupServerCertificateRevocation(client.Settings, configuration.GetValue<bool>("SkipCertRevocationCheck"));

        await client.ConnectAsync(section.EwsServerName, SslMode.Implicit, null);

        client.Settings.Impersonation = new EwsImpersonation { SmtpAddress = section.sHdSectionMailboxLogin };

        var accessToken = await GetAccessTokenStandardAsync(section);
        await client.LoginAsync(accessToken, EwsAuthentication.OAuth20, null);

        client.LoginType = EwsClient.EwsLoginType.OAuthDaemon;

        return client;
    }

    private async Task<EwsClient> LoginWithBasicAuth(tHdSection section)
    {
        var client = new EwsClient();
        RebexHelper.UseSystemProxy(client, section.EwsServerName, configuration.GetValue<bool>("DontUseSystemProxy"));

        RebexHelper.SetupServerCertificateRevocation(client.Settings, configuration.GetValue<bool>("SkipCertRevocationCheck"));

        await client.ConnectAsync(section.EwsServerName);

        var (login, mailbox) = ParseLogin(section.sHdSectionMailboxLogin);
        logger.LogInformation("Login \"{MailboxLogin}\" is parsed as login=\"{Login}\" and mailbox=\"{Mailbox}\"", section.sHdSectionMailboxLogin, login, mailbox);

        await client.LoginAsync(login, section.sHdSectionMailboxPassword);

        client.LoginType = EwsClient.EwsLoginType.Basic;

        return client;
    }


    /// <summary>
    /// Uses the client credentials flow with the section's app ID, tenant and secret. The
    /// ".default" scope requests the application permissions already granted to the app for
    /// Exchange Online. Only MsalUiRequiredException is turned into the generic login failure;
    /// other MSAL exceptions propagate to GetClientForSectionAsync, which logs them.
    /// </summary>
    private async Task<string> GetAccessTokenStandardAsync(tHdSection section)
    {
        var cca = ConfidentialClientApplicationBuilder.Create(section.EwsClientId)
                                                    .WithAuthority(AzureCloudInstance.AzurePublic, section.EwsTenantId, true)
                                                    .WithClientSecret(section.EwsClientSecret)
                                                    .Build();

        var scopes = new[] { "https://outlook.office.com/.default" };

        AuthenticationResult authResult = null;
        try
        {
            authResult = await cca.AcquireTokenForClient(scopes).ExecuteAsync();
        }
        catch (MsalUiRequiredException ex)
        {
            logger.LogInformation("Error acquiring token:\n{Message}", ex.Message);
        }

        if (authResult is null)
            throw new Exception("Microsoft Entra ID login failed.");

        return authResult.AccessToken;
    }

    private static (string login, string mailbox) ParseLogin(string login)
    {
        if (string.IsNullOrEmpty(login))
            return (login, login);

        int newIndex = login.LastIndexOf('\\');
        if (newIndex <= 0 || newIndex == login.Length - 1)
            return (login, null);

        string login2 = login.Substring(0, newIndex);
        string email = login.Substring(newIndex + 1);

        // if part after the last "\" isn't an email (according to @ character), use the entire login
        if (!email.Contains("@"))
            return (login, null);

        return (login2, email);
    }

    private bool CertificateValidation(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        return true;
    }
}
