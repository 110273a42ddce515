using System.Net;
using System.Net.Security;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Service.Exceptions;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Azure.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Rebex.Mail;
using Rebex.Net;

namespace Mimerex.Service.Services;

/// <summary>
///     Async implementation of mail reader service for reading emails using Microsoft Graph API.
/// </summary>
public class GraphApiReaderService : ServiceBase, IMailReaderService, IGraphApiReaderService
{
    /// <summary>
    ///     The default Microsoft Graph API scope URL used when acquiring access tokens.
    /// </summary>
    public const string GraphApiScopeUrl = "https://graph.microsoft.com/.default";

    private readonly IGraphApiClientService graphApiClientService;
    private readonly IConfiguration configuration;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IGraphMailInfoService graphMailInfoService;
    private readonly IMailMessageService mailMessageService;

    /// <summary>
    ///     Initializes the <see cref="GraphApiReaderService" />.
    /// </summary>
    /// <param name="logger">Logger.</param>
    /// <param name="configuration">Configuration.</param>
    /// <param name="graphApiClientService">Graph API client service.</param>
    /// <param name="tenantDiagnosticsLogService">Diagnostics logger service.</param>
    public GraphApiReaderService(ILogger<GraphApiReaderService> logger, IConfiguration configuration, IGraphApiClientService graphApiClientService, ITenantDiagnosticsLogService tenantDiagnosticsLogService, IGraphMailInfoService graphMailInfoService, IMailMessageService mailMessageService) : base(logger)
    {
        this.graphApiClientService = graphApiClientService;
        this.configuration = configuration;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.graphMailInfoService = graphMailInfoService;
        this.mailMessageService = mailMessageService;
    }

    /// <summary>
    ///     Gets mail client using Microsoft Graph API.
    /// </summary>
    /// <param name="section">Section containing configuration of the processed mailbox.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    /// <returns></returns>
    public async Task<IEmailClient> GetClientForSectionAsync(tHdSection section, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Section}", section.sHdSection);
        try
        {
            // All four values must be non-empty before any token request is made.
            if (MissingAnyRequiredFields(section))
            {
                throw new Exception("Missing one or more required values for Microsoft Graph API (logging email, client secret, tenant ID, application (client) ID).");
            }

            return await LoginWithOAuthAsync(section, cancellationToken);
        }
        catch (Exception exc)
        {
            // Errors are tagged and logged but not rethrown.
            exc.Data.Add("Mode", "Graph API");
            LogHelper.FetchSectionInfoIntoException(section, exc);

            // Tenant-specific log and global log
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(exc, "Error while creating and authenticating the Graph API email client.");
        }

        // Null signals that the client could not be created or authenticated, so callers must
        // check for it before reading.
        return null;
    }

    /// <summary>
    ///     Logs in using OAuth authentication method.
    /// </summary>
    /// <param name="section">Section containing configuration of the processed mailbox.</param>
    /// <param name="cancellationToken">>The token to monitor for cancellation requests.</param>
    private async Task<GraphApiClient> LoginWithOAuthAsync(tHdSection section, CancellationToken cancellationToken)
    {
        return await graphApiClientService.GetAsync(
            section.EwsClientId, 
            section.EwsTenantId,
            section.EwsClientSecret,
            section.sHdSectionMailboxLogin,
            cancellationToken);
    }

    /// <summary>
    ///     Determines if any required section values are missing.
    /// </summary>
    /// <param name="section">Section containing the configuration.</param>
    /// <returns><see langword="true" /> if any required field is empty; <see langword="false" /> otherwise.</returns>
    private static bool MissingAnyRequiredFields(tHdSection section)
    {
        return string.IsNullOrEmpty(section.sHdSectionMailboxLogin) || 
               string.IsNullOrEmpty(section.EwsClientSecret) || 
               string.IsNullOrEmpty(section.EwsTenantId) || 
               string.IsNullOrEmpty(section.EwsClientId);
    }

    /// <summary>
    ///     Reads emails using Microsoft Graph API based on the provided credentials.<br />
    ///     <b>Note: Please be aware that this method sets
    ///     <see cref="ServicePointManager.ServerCertificateValidationCallback" /> property in case the <i>appsettings</i>
    ///     attribute
    ///     <i>DoCertificateValidation</i> is set to <i>false</i></b>.
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="section">Contains the configuration for each processed mailbox.</param>
    /// <param name="failedMails">A dictionary of message IDs to the number of times it was attempted to process.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    public IDictionary<MailIdentifierModel, MyMailMessageModel> ReadMails(IEmailClient client, tHdSection section, IDictionary<string, int> failedMails, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Section} {FailedMails}", section.sHdSection, failedMails.Count);
        // A client that is not a GraphApiClient is reported as a null argument too.
        var graphApiClient = client as GraphApiClient ?? throw new ArgumentNullException(nameof(client));
        logger.LogInformation("Checking new emails using Microsoft Graph API.");

        var validateCertificate = configuration.GetValue("DoCertificateValidation", false);
        if (!validateCertificate)
        {
            // This assigns a process-wide static callback. It affects every connection that
            // ServicePointManager governs in the process, not only this mailbox. It is only
            // assigned when DoCertificateValidation is false or absent, because the default is
            // false.
            ServicePointManager.ServerCertificateValidationCallback = CertificateValidation;
        }

        SetTargetFolder(graphApiClient, section);

        return ReadMailsFromGraphApi(graphApiClient, section, failedMails, cancellationToken);
    }

    /// <summary>
    ///     Update processed mail through Microsoft Graph API.
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="mailIdentifier">Contains different types of identifiers.</param>
    /// <param name="section">Contains the configuration for each processed mailbox.</param>
    public void UpdateProcessedMail(IEmailClient client, MailIdentifierModel mailIdentifier, tHdSection section)
    {
        logger.LogTrace("");
        // Without a Graph message ID there is nothing to update, so the call is silently a no-op.
        if (mailIdentifier?.GraphMessageId is null)
        {
            return;
        }

        var graphApiClient = client as GraphApiClient ?? throw new ArgumentNullException(nameof(client));

        // The steps run in order: mark read, then move, then delete. Each runs independently when
        // its setting is on, so a mail can be both moved and deleted.
        if (section.bHdSectionMessageMarkRead)
        {
            MarkAsRead(section, mailIdentifier.GraphMessageId);
        }

        // The move target is whatever SetTargetFolder left on this client.
        if (graphApiClient.MoveToFolderInfo is not null)
        {
            MoveToFolder(graphApiClient, mailIdentifier.GraphMessageId);
        }

        if (section.bHdSectionMessageRemove)
        {
            Remove(graphApiClient, mailIdentifier.GraphMessageId);
        }
    }

    public async Task<IDictionary<MailIdentifierModel, MyMailMessageModel>> GetMailsFromGraphInfoAsync(IEmailClient client, tHdSection section, int subscriptionId, IDictionary<string, int> failedMails, CancellationToken cancellationToken)
    {
        logger.LogTrace("{SubscriptionId} {Section} {FailedMails}", subscriptionId, section.sHdSection, failedMails.Count);
        // Duplicate stored entries for the same MessageId are collapsed, so each message is
        // fetched once and the dictionary keys stay unique. A null result counts the same as an
        // empty one.
        var mailInfos = (await graphMailInfoService.GetUnprocessedByGraphSubscriptionIdAsync(subscriptionId, cancellationToken))?.DistinctBy(e => e.MessageId);
        if (mailInfos is null || !mailInfos.Any())
        {
            return new Dictionary<MailIdentifierModel, MyMailMessageModel>();
        }

        IDictionary<MailIdentifierModel, MyMailMessageModel> messages = new Dictionary<MailIdentifierModel, MyMailMessageModel>();

        var graphApiClient = client as GraphApiClient ?? throw new ArgumentNullException(nameof(client));

        foreach (var mailInfo in mailInfos)
        {
            // Cancellation stops between messages only. Messages already converted are still
            // returned.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            try
            {
                var mailMessage = await graphApiClient.GetMailMessageAsync(mailInfo.MessageId);
                // Any raw header carrying a UTF-7 encoded word rejects the whole message. The
                // handler below then treats it as processed, so it is not fetched again.
                if (mailMessage.Headers.Any(h => h.Raw.Contains("=?utf-7?", StringComparison.OrdinalIgnoreCase)))
                {
                    // "=?utf-7?" is a string that indicates a UTF-7 encoding
                    throw new UnsupportedEncodingException("Email with UTF-7 encoding is not supported. Subject: " + mailMessage.Subject);
                }

                MyMailMessageModel myMailMessage = null;
                var mailIdentifier = new MailIdentifierModel() {GraphMessageId = mailInfo.MessageId};

                try
                {
                    myMailMessage = mailMessageService.Get(mailMessage);
                }
                catch (MissingSenderException)
                {
                    // Mails without a sender cannot create a case. Therefore, they will be skipped.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("Skipping email {Subject} because it doesn't have a sender address.", mailMessage.Subject);
                    // The stored info is deleted before the mailbox update. A senderless mail
                    // therefore leaves the queue even if the update fails afterwards.
                    await graphMailInfoService.DeleteByMessageIdAsync(mailInfo.MessageId, cancellationToken);
                    UpdateProcessedMail(client, mailIdentifier, section);
                    continue;
                }

                // When a message has no To and no CC, the mailbox login is added as the recipient
                // so that later handling always has one address.
                if (!myMailMessage.To.Any() && !myMailMessage.CC.Any())
                {
                    myMailMessage.To.Add(section.sHdSectionMailboxLogin);
                }

                // This is reached only when conversion succeeded. A null result from the converter
                // would fail on the recipient check above and land in the general error handler.
                messages.Add(mailIdentifier, myMailMessage);
            }
            catch (UnsupportedEncodingException exc)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(exc.Message);
                graphMailInfoService.DeleteByMessageIdAsync(mailInfo.MessageId, cancellationToken).GetAwaiter().GetResult();
                UpdateProcessedMail(client, new MailIdentifierModel() {GraphMessageId = mailInfo.MessageId}, section);
            }
            catch(Exception e)
            {
                // A 404 whose message contains ErrorItemNotFound means the mail is gone, so its
                // stored info is dropped instead of being retried. Every other exception is stored
                // as error data so the message can be picked up again.
                if (e is GraphException graphException && graphException.ProtocolCode == "404" && graphException.Message.Contains("ErrorItemNotFound", StringComparison.OrdinalIgnoreCase))
                {
                    // Message doesn't exist anymore, remove from GraphMailInfo.
                    await graphMailInfoService.DeleteByMessageIdAsync(mailInfo.MessageId, cancellationToken);
                }
                else
                {
                    // Some transient error, mark it as failed.
                    await graphMailInfoService.InsertOrUpdateMailErrorDataAsync(mailInfo.MessageId, e.Message, cancellationToken);
                }

                // Section-specific log and global log
                e.Data.Add("Mode", "Graph API");
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(e, "Exception during processing message");

                // Failure should be counted
                if (!failedMails.ContainsKey(mailInfo.MessageId))
                {
                    failedMails.Add(mailInfo.MessageId, 1);
                }
                else
                {
                    failedMails[mailInfo.MessageId]++;
                }
            }
        }

        return messages;
    }

    /// <summary>
    ///     Reads emails using mailbox credentials from API call input parameters.
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="section">Contains the configuration for each processed mailbox.</param>
    /// <param name="failedMails">A dictionary of message IDs to the number of times it was attempted to process.</param>
    /// <param name="cancellationToken">The token to monitor for cancellation requests.</param>
    private IDictionary<MailIdentifierModel, MyMailMessageModel> ReadMailsFromGraphApi(GraphApiClient client, tHdSection section, IDictionary<string, int> failedMails, CancellationToken cancellationToken)
    {
        logger.LogTrace("{Section} {FailedMails}", section.sHdSection, failedMails.Count);
        var messages = new Dictionary<MailIdentifierModel, MyMailMessageModel>();

        // Gets only unread messages if that flag is set in configuration
        var newEmails = GetMails(client, section);
        foreach (GraphMessageInfo messageInfo in newEmails.Cast<GraphMessageInfo>())
        {
            // A message is skipped once it has failed more than once, so it gets two attempts. For
            // example, a count of 1 still retries and a count of 2 skips. The check runs before
            // cancellation so that skipped IDs cost nothing.
            if (failedMails.ContainsKey(messageInfo.Id.ToString()) && failedMails[messageInfo.Id.ToString()] > 1)
            {
                continue;
            }

            // The cancellation check comes after the failure skip, and each message already
            // processed stays in the result.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            try
            {
                var mailMessage = client.GetMailMessage(messageInfo.Id);
                if (mailMessage.Headers.Any(h => h.Raw.Contains("=?utf-7?", StringComparison.OrdinalIgnoreCase)))
                {
                    // "=?utf-7?" is a string that indicates a UTF-7 encoding
                    throw new UnsupportedEncodingException("Email with UTF-7 encoding is not supported. Subject: " + mailMessage.Subject);
                }

                MyMailMessageModel myMailMessage = null;
                var mailIdentifier = new MailIdentifierModel { GraphMessageId = messageInfo.Id };

                try
                {
                    myMailMessage = mailMessageService.Get(mailMessage);
                }
                catch (MissingSenderException)
                {
                    // Mails without a sender cannot create a case. Therefore, they will be skipped.
                    tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn("Skipping email {Subject} because it doesn't have a sender address.", mailMessage.Subject);
                    // The blocking wait keeps this synchronous reader in step: the stored info is
                    // removed before the mailbox update runs.
                    graphMailInfoService.DeleteByMessageIdAsync(mailIdentifier.GraphMessageId, cancellationToken).GetAwaiter().GetResult();
                    UpdateProcessedMail(client, mailIdentifier, section);
                    continue;
                }

                if (!myMailMessage.To.Any() && !myMailMessage.CC.Any())
                {
                    // If the To and CC fields are empty the mailbox address will be the receiver, because it won't to create a new case
                    myMailMessage.To.Add(section.sHdSectionMailboxLogin);
                }

                messages.Add(mailIdentifier, myMailMessage);
            }
            catch (UnsupportedEncodingException exc)
            {
                // Section-specific log and global log
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(exc.Message);
                graphMailInfoService.DeleteByMessageIdAsync(messageInfo.Id.ToString(), cancellationToken).GetAwaiter().GetResult();
                UpdateProcessedMail(client, new MailIdentifierModel {GraphMessageId = messageInfo.Id}, section);
            }
            catch (Exception exc)
            {
                // Failures are keyed by the string form of the message ID. That matches the key
                // the skip check above looks up.
                var messageId = messageInfo.Id.ToString();
                graphMailInfoService.InsertOrUpdateMailErrorDataAsync(messageId, exc.Message, cancellationToken).GetAwaiter().GetResult();
                
                // Section-specific log and global log
                exc.Data.Add("Mode", "Graph API");
                LogHelper.FetchSectionInfoIntoException(section, exc);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(exc, "Exception during processing message");

                // Failure should be counted
                if (!failedMails.TryGetValue(messageId, out var value))
                {
                    failedMails.Add(messageId, 1);
                }
                else
                {
                    failedMails[messageId] = ++value;
                }
            }
        }

        return messages;
    }

    /// <summary>
    ///     Gets email messages from inbox. Optionally, only unread messages.
    ///     <p>
    ///         <b>
    ///             <i>Please note:</i>
    ///             if enabled in section configuration, maximimum number of loaded messages is 100.
    ///         </b>
    ///     </p>
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="section">Contains the configuration for each processed mailbox.</param>
    /// <returns></returns>
    private GraphMessageCollection GetMails(GraphApiClient client, tHdSection section)
    {
        // Only the first page is requested: offset 0 with at most 100 messages. Anything beyond
        // that waits for a later run.
        var messageView = new GraphPageView(0, 100);

        // Load messages from inbox. Maximum number of loaded messages is 100.
        GraphMessageCollection loadedMessages;
        // With the unread-only flag, messages already marked read are never returned. Without it,
        // every inbox message is returned again on each run unless it was moved or deleted.
        if (section.bHdSectionMessageReadOnlyUnread)
        {
            loadedMessages = client.Search(GraphFolderId.Inbox, messageView, GraphMessageSearchParameter.IsRead(false));
        }
        else
        {
            loadedMessages = client.Search(GraphFolderId.Inbox, messageView);
        }

        logger.LogInformation("Found {Count} new messages in mailbox \"{Mailbox}\".", loadedMessages?.Count ?? 0, section.sHdSectionMailboxLogin);

        // A null search result becomes an empty collection, so callers can always enumerate it.
        return loadedMessages ?? new GraphMessageCollection();
    }

    /// <summary>
    ///     Form unique id based on mailbox login and target folder.
    /// </summary>
    /// <param name="section">Contains the configuration for each processed mailbox.</param>
    /// <returns>Returns forme string that will be used as id for caching a folder.</returns>
    private static string GetTargetFolderIdCacheId(tHdSection section)
    {
        // For example, mailbox "a@b" and folder "Done" give
        // "GraphMailReaderTargetFolderId_a@b_Done".
        return "GraphMailReaderTargetFolderId_" + section.sHdSectionMailboxLogin + "_" + section.sHdSectionMessageFolder;
    }

    /// <summary>
    ///     Sets target folder found by <see cref="FindFolderRecursive"/> and caches the Id.
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="section">Contains the configuration for each processed mailbox.</param>
    /// <exception cref="ArgumentNullException">The client is null.</exception>
    /// <exception cref="Exception">Folder settings not found.</exception>
    public void SetTargetFolder(GraphApiClient client, tHdSection section)
    {
        // With no folder configured the client's move target is left as it is, and processed mails
        // are not moved by this call.
        if (string.IsNullOrEmpty(section.sHdSectionMessageFolder))
        {
            return;
        }

        ArgumentNullException.ThrowIfNull(client, nameof(client));

        var cacheId = GetTargetFolderIdCacheId(section);
        // A cached folder ID is trusted only if the folder can still be loaded. On any failure the
        // entry is evicted and the full search runs again.
        if (CacheUtil.TryGetFromCache(cacheId, out string cachedTargetFolderId))
        {
            try
            {
                client.MoveToFolderInfo = client.GetFolderInfo(new GraphFolderId(cachedTargetFolderId));
                return;
            }
            catch (Exception)
            {
                CacheUtil.RemoveItem(cacheId);
            }
        }

        var folderInfo = FindFolderRecursive(client, null, section.sHdSectionMessageFolder);

        if (folderInfo is null)
        {
            // A configured folder that cannot be found aborts reading for this section instead of
            // leaving mails unmoved.
            throw new Exception($"Folder '{section.sHdSectionMessageFolder}' not found");
        }

        // The resolved ID is cached for 5 hours, keyed per mailbox and folder name.
        CacheUtil.UpdateOrCreateItem(cacheId, folderInfo.Id.ToString(), TimeSpan.FromHours(5));
        client.MoveToFolderInfo = folderInfo;
    }

    /// <summary>
    ///     Recursively searches for folder with specified name. It starts in the folder with specified <paramref name="folderId"/> and searches in its subfolders.
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="folderId">The folder in which it starts searching.</param>
    /// <param name="folderName">Name of the folder that should be identified.</param>
    private static GraphFolderInfo FindFolderRecursive(GraphApiClient client, GraphFolderId folderId, string folderName)
    {
        // A null folder ID lists the top-level folders. The search is depth-first and returns the
        // first exact, case-sensitive name match, so duplicate names resolve to whichever is met
        // first.
        GraphFolderCollection folderCollection = folderId is null ? client.GetFolderList(null) : client.GetFolderList(folderId, null);
        GraphFolderInfo searchedFolder = folderCollection.FirstOrDefault(f => f.Name == folderName);
        if (searchedFolder is not null)
        {
            return searchedFolder;
        }

        // Only folders reporting children are descended into, which saves one list call per leaf
        // folder.
        foreach (var folder in folderCollection.Where(f => f.ChildFolderCount > 0))
        {
            var result = FindFolderRecursive(client, folder.Id, folderName);
            if (result is not null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    ///     Deletes the mail message with the specified <paramref name="messageId" />.
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="messageId">The email message identifier.</param>
    private static void Remove(GraphApiClient client, GraphMessageId messageId)
    {
        client.DeleteMessage(messageId);
    }

    /// <summary>
    ///     Moves the mail message with the specified <paramref name="messageId" /> to the preset folder.
    /// </summary>
    /// <param name="client">The configured email client to use.</param>
    /// <param name="messageId">The email message identifier.</param>
    private static void MoveToFolder(GraphApiClient client, GraphMessageId messageId)
    {
        client.MoveMessage(messageId, client.MoveToFolderInfo?.Id);
    }

    /// <summary>
    ///     Marks the mail message with the specified <paramref name="messageId" /> as read.
    /// </summary>
    /// <param name="section">Section containing configuration of the processed mailbox.</param>
    /// <param name="messageId">The email message identifier.</param>
    private static void MarkAsRead(tHdSection section, GraphMessageId messageId)
    {
        // Marking as read goes through the Microsoft Graph SDK with its own client-secret
        // credential, not through the Rebex client. So it needs the section's tenant ID, client ID
        // and secret, and it builds a new credential and client on every call.
        var credential = new ClientSecretCredential(section.EwsTenantId, section.EwsClientId, section.EwsClientSecret);
        var scopes = new[] { $"{GraphApiScopeUrl}" };
        using var graphClient = new GraphServiceClient(credential, scopes);

        // The message ID is used as a string key under the mailbox login user. The patch changes
        // only IsRead and blocks until it completes.
        graphClient.Users[section.sHdSectionMailboxLogin].Messages[messageId.ToString()].PatchAsync(new Message { IsRead = true }).GetAwaiter().GetResult();
    }

    // The following method applies the default .NET validation result of SSL certificates
    private static bool CertificateValidation(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
        System.Security.Cryptography.X509Certificates.X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        // A certificate is accepted only when there are no policy errors. Any name mismatch, chain
        // error or unavailable certificate rejects it.
        return sslPolicyErrors == SslPolicyErrors.None;
    }
}
