/*
 * Backs an Outlook add-in by mapping mail to service tickets: it finds ticket ids from free text
 * or from an internet message id plus creation time, checks whether a mailbox message is already
 * recorded in a ticket, builds a ticket detail model, and reads recipients and headers of messages
 * through Microsoft Graph. Every Graph call goes through a client built by
 * CreateGraphApiClientAsync from a delegated token, and Graph failures in the public methods are
 * passed to ProcessGraphApiEx, which logs them and rethrows them as OutlookAddinException. Message
 * ids are trimmed and cut to 254 characters by TruncateString254 before any ticket lookup.
 */
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using Mimerex.Context.DB;
using Mimerex.Hd;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure.Auth;
using Mimerex.RestApi.Models;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Repositories.Addins.Interfaces;
using Mimerex.RestApi.Repositories.SD.Interfaces;
using Mimerex.RestApi.Resources;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.Common;
using Mimerex.RestApi.Services.Common.Interfaces;
using Mimerex.RestApi.Services.SD.Interfaces;
using Mimerex.Global;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Blobs;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Graph;
using Microsoft.Graph.Models.ODataErrors;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Kiota.Abstractions;
using MimeKit;
using Newtonsoft.Json;
using NLog;
using LogLevel = NLog.LogLevel;
using System.Threading;

namespace Mimerex.RestApi.Services.Addins
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
        /// <summary>
        /// Supplies the scope whose legacy connection and transaction are handed to the ticket text
        /// lookup.
        /// </summary>
        private readonly IDbContext dbContext;
        private readonly IOutlookAddinRepository outlookAddinRepository;
        private readonly ITicketTypeRepository ticketTypeRepository;
        private readonly IPersonService personService;
        /// <summary>
        /// Source of the Graph access token; an empty result stops any Graph client from being
        /// built.
        /// </summary>
        private readonly IDelegatedTokenService delegatedTokenService;
        private readonly ITicketRepository ticketRepository;

        public OutlookAddinService(
            IDbContext dbContext,
            IOutlookAddinRepository outlookAddinRepository,
            ITicketTypeRepository ticketTypeRepository,
            IPersonService personService,
            IDelegatedTokenService delegatedTokenService,
            ITicketRepository ticketRepository)
        {
            this.dbContext = dbContext;
            this.outlookAddinRepository = outlookAddinRepository;
            this.ticketTypeRepository = ticketTypeRepository;
            this.personService = personService;
            this.delegatedTokenService = delegatedTokenService;
            this.ticketRepository = ticketRepository;
        }

        /// <summary>
        /// Blank text throws before any database work. Cancellation is checked only once, before
        /// the scope opens, so the lookup itself cannot be cancelled.
        /// </summary>
        public async Task<int> GetTicketIdFromTextAsync(string text, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(text))
                throw new ArgumentException(Localization.UnableToFindMatchingRequest);

            cancellationToken.ThrowIfCancellationRequested();

            // The scope is disposed only after the awaited lookup finishes, so its connection and
            // transaction stay valid while the worker thread uses them.
            using (var scope = dbContext.GetScope())
            {
                // Task.Run moves the synchronous legacy lookup off the calling thread.
                int ticketId = await Task.Run(() => HdTicket.FindTicket(text, scope.LegacyConnection, scope.LegacyTransaction));
                return ticketId;
            }
        }

        /// <summary>
        /// Retrieves the ticket Id based on the 'InternetMessageId' and 'DateTimeCreated' fields.
        /// The 'InternetMessageId' is not truly unique, but the combination of both fields can be considered as such.
        /// Multiple tickets can have the same 'InternetMessageId' (the same recipients).
        /// For the add-in's logic, the important part is to find the most recently created ticket, hence the 'DateTimeCreated' part of the condition.
        /// </summary>
        /// <param name="internetMessageId">Internet message identifier.</param>
        /// <param name="dateTimeCreated">Date time created of item from which the InternetMessageId was parsed.</param>
        public async Task<int> GetIdFromInternetMessageIdAsync(string internetMessageId, string dateTimeCreated, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(internetMessageId))
                throw new ArgumentException(Localization.UnableToFindMatchingRequest);

            // A null or unparsable date falls back to the current local time. A string without an
            // offset parses with unspecified kind, which ToUniversalTime treats as local time
            // before the repository query.
            if (!DateTime.TryParse(dateTimeCreated, out DateTime parsedDate))
            {
                parsedDate = DateTime.Now;
            }

            // The id is truncated the same way as in MessageExistsInTicketAsync, so both lookups
            // compare values of the same form.
            int id = await ticketRepository.GetIdFromInternetMessageIdAsync(TruncateString254(internetMessageId), parsedDate.ToUniversalTime(), cancellationToken);
            return id;
        }

        /// <summary>
        /// Tries a sequence of checks and stops at the first match: the given internet message id,
        /// then the Graph message's own id, a system sender address, the Message-ID header and
        /// finally the X-Mimerex-MessageId header. A message Graph cannot return counts as present.
        /// Cancellation by the caller is logged and returns the current result, and Graph errors
        /// end as OutlookAddinException.
        /// </summary>
        public async Task<bool> MessageExistsInTicketAsync(int ticketId, string messageId, string internetMessageId, CancellationToken cancellationToken)
        {
            bool exists = false;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // The database-only check runs first, so Graph is contacted only when it finds
                // nothing.
                if (!string.IsNullOrWhiteSpace(internetMessageId))
                {
                    exists = await CheckForMessageInTicketAsync(ticketId, TruncateString254(internetMessageId), cancellationToken).ConfigureAwait(false);
                }

                if (!exists)
                {
                    // Get email's body together with internet message headers and compare it to internetMessageId
                    var graphClient = await CreateGraphApiClientAsync().ConfigureAwait(false);
                    Message? message = null;
                    // Allows up to five attempts with three-second pauses for ServiceException or
                    // ErrorItemNotFound. For example, five ErrorItemNotFound errors in a row bring
                    // the count from 5 to 0 after about 15 seconds, leaving message null.
                    // ErrorInvalidMailboxItemId stops at once, and any other OData error reaches
                    // the outer catch.
                    int retryCount = 5;

                    do
                    {
                        try
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            message = await graphClient.Me.Messages[messageId].GetAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                            break;
                        }
                        catch (ServiceException)
                        {
                            retryCount--;
                            await Task.Delay(TimeSpan.FromSeconds(3), cancellationToken).ConfigureAwait(false);
                        }
                        catch (ODataError ex)
                        {
                            if (ex.Error?.Code == "ErrorItemNotFound")
                            {
                                retryCount--;
                                await Task.Delay(TimeSpan.FromSeconds(3), cancellationToken).ConfigureAwait(false);
                            }
                            else if (ex.Error?.Code == "ErrorInvalidMailboxItemId")
                            {
                                retryCount = 0;
                                Logger.Log(NLog.LogLevel.Error, ex);
                            }
                            else throw;
                        }
                    } while (retryCount > 0);

                    // Also reached when retries ran out or the item id was invalid; every one of
                    // these cases yields true.
                    if (message == null) // Email was deleted from inbox
                        return true;

                    // Only when the caller supplied no id; the id Graph returns is then checked
                    // against the ticket.
                    if (string.IsNullOrWhiteSpace(internetMessageId))
                    {
                        internetMessageId = TruncateString254(message.InternetMessageId);

                        if (!string.IsNullOrWhiteSpace(internetMessageId))
                            exists = await CheckForMessageInTicketAsync(ticketId, internetMessageId, cancellationToken).ConfigureAwait(false);
                    }

                    // A system address entry that contains the sender's address anywhere counts as
                    // a match. The message is then treated as already in the ticket, whatever the
                    // earlier checks returned.
                    string? senderAddress = message.Sender?.EmailAddress?.Address;
                    IEnumerable<string?> systemMailAddresses = await outlookAddinRepository.GetSystemMailAddressListAsync().ConfigureAwait(false);
                    foreach (string? mail in systemMailAddresses)
                    {
                        if (senderAddress != null && mail != null && mail.Contains(senderAddress))
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        // This second request selects only the headers, and it replaces the
                        // message fetched earlier.
                        message = await graphClient.Me.Messages[messageId].GetAsync(requestConfiguration =>
                        {
                            // GraphAPI does not list headers by default
                            // Make a request explicitly specifying that we need headers
                            requestConfiguration.QueryParameters.Select = new string[] { "internetMessageHeaders" };
                        }, cancellationToken).ConfigureAwait(false);

                        var headers = message?.InternetMessageHeaders;
                        // With no headers, nothing further can be compared, so the result is
                        // false.
                        if (headers == null || headers.Count == 0)
                            return false;

                        // The Message-ID header value is stored in internetMessageId so that the
                        // X-Mimerex-MessageId check below can skip a value it has already tried.
                        if (string.IsNullOrWhiteSpace(internetMessageId))
                        {
                            var header = headers.Find(x => x.Name?.Equals("Message-ID") ?? false);
                            if (header != null && !string.IsNullOrWhiteSpace(header.Value))
                            {
                                internetMessageId = header.Value;
                                exists = await CheckForMessageInTicketAsync(ticketId, TruncateString254(header.Value), cancellationToken).ConfigureAwait(false);
                            }
                        }

                        var mimerexHeader = headers.Find(x => x.Name?.Equals("X-Mimerex-MessageId") ?? false);
                        // The system's own message id header is checked only when it differs from
                        // the id already tried, avoiding a repeat query, and only when nothing has
                        // matched yet.
                        if (!exists && mimerexHeader != null && !string.IsNullOrWhiteSpace(mimerexHeader.Value) && !mimerexHeader.Value.Equals(internetMessageId))
                            exists = await CheckForMessageInTicketAsync(ticketId, TruncateString254(mimerexHeader.Value), cancellationToken).ConfigureAwait(false);
                    }
                }
            }
            catch (TaskCanceledException ex)
            {
                Logger.Log(LogLevel.Info, ex);
            }
            catch (OperationCanceledException ex) when (ex.CancellationToken == cancellationToken)
            {
                Logger.Log(LogLevel.Info, ex);
            }
            catch (Exception ex) when (ex is ServiceException || ex is ODataError)
            {
                ProcessGraphApiEx(ex);
            }

            return exists;
        }

        private async Task<bool> CheckForMessageInTicketAsync(int ticketId, string internetMessageId, CancellationToken cancellationToken)
        {
            bool exists = await ticketRepository.CheckForMessageInTicketAsync(ticketId, internetMessageId, cancellationToken).ConfigureAwait(false);

            return exists;
        }

        /// <summary>
        /// A caller without read rights gets InvalidOperationException. If the repository finds no
        /// base data, an empty model with default values, including a TicketId of 0, is returned.
        /// Otherwise header data, tabs and general data are filled in that order.
        /// </summary>
        public async Task<TicketOutlookDetailModel> GetTicketDetailAsync(int ticketId, tPerson person, int? preferredLocaleId, CancellationToken cancellationToken)
        {
            if (!PersonRights.CanReadTicket(person.iPersonId, ticketId))
                throw new InvalidOperationException(Localization.TicketDoesNotExistsOrNoRights);

            var model = new TicketOutlookDetailModel();
            var data = await outlookAddinRepository.GetTicketBaseDataAsync(ticketId, cancellationToken).ConfigureAwait(false);

            if (data != null)
            {
                model.TicketId = ticketId;
                model.TicketName = data.TicketName;
                model.TicketSectionIconId = data.TicketSectionIconId;
                model.TicketSectionTileColor = GetTileColorHexaString(data.TicketSectionTileColor);
                model.RequesterId = data.TicketUserId;
                model.TicketHeaderData = await GetHeaderDataAsync(ticketId, person, preferredLocaleId, data.TicketSectionId, cancellationToken).ConfigureAwait(false);
                model.TicketTabs = GetTabs();
                model.TicketGeneralData = await GetGeneralDataAsync(ticketId, person, preferredLocaleId, cancellationToken).ConfigureAwait(false);
            }

            return model;
        }

        /// <summary>
        /// Joins the outer message and any inner message with a space and a newline.
        /// ErrorItemNotFound is not logged, and ErrorInvalidMailboxItemId replaces the text with a
        /// localized message. The method always throws and never returns normally.
        /// </summary>
        private void ProcessGraphApiEx(Exception ex)
        {
            var error = ex.Message;
            if (!string.IsNullOrEmpty(ex.InnerException?.Message))
                error += " \n" + ex.InnerException.Message;

            if (ex is ODataError oEx)
            {
                if (oEx.Error?.Code != "ErrorItemNotFound")
                    Logger.Log(LogLevel.Error, ex);

                if (oEx.Error?.Code == "ErrorInvalidMailboxItemId")
                    error = Localization.InvalidMailboxItemId;
            }
            else
            {
                Logger.Log(LogLevel.Error, ex);
            }

            throw new OutlookAddinException(error);
        }

        /// <summary>
        /// Trimming comes before truncation, so surrounding whitespace does not use up the
        /// 254-character limit. A null input stays null.
        /// </summary>
        private string? TruncateString254(string? text)
        {
            return text == null ? null : StringLib.Trunc(text.Trim(), 254);
        }

        /// <summary>
        /// No cancellation token is used. A null message raises BadRequestException, which the
        /// catch filter does not match, so it reaches the caller unchanged. Graph errors become
        /// OutlookAddinException.
        /// </summary>
        public async Task<GraphMailRecipients> GetMailRecipientsAsync(string messageId)
        {
            GraphMailRecipients oaMailRecipients = new GraphMailRecipients();
            try
            {
                var graphClient = await CreateGraphApiClientAsync();
                var message = await graphClient.Me.Messages[messageId].GetAsync();

                if (message == null)
                    throw new BadRequestException("Message with ID: " + messageId + " was not found.");

                oaMailRecipients.From = message.From;
                oaMailRecipients.To = message.ToRecipients;
                oaMailRecipients.Cc = message.CcRecipients;
            }
            catch (Exception ex) when (ex is ServiceException || ex is ODataError)
            {
                ProcessGraphApiEx(ex);
            }

            return oaMailRecipients;
        }

        /// <summary>
        /// The variable named scope actually holds the access token for the Graph default scope. A
        /// new client is built on each call.
        /// </summary>
        private async Task<GraphServiceClient> CreateGraphApiClientAsync()
        {
            string? scope = await delegatedTokenService.GetDelegatedTokenAsync("https://graph.microsoft.com/.default");
            if (string.IsNullOrEmpty(scope))
                throw new BadRequestException("MS Graph client cannnot be initialized. Use bearer token authorization.");

            var tokenProvider = new TokenProvider(scope);
            var authProvider = new BaseBearerTokenAuthenticationProvider(tokenProvider);
            return new GraphServiceClient(authProvider);
        }

        /// <summary>
        /// Formats each recipient as "Name &lt;address&gt;", or as the bare address when the name
        /// is empty, and joins them with "; ". An empty or null list gives null.
        /// </summary>
        private string? PrepareGraphRecipients(List<Recipient>? recipients)
        {
            string prepared = string.Empty;
            int maxLength = 4000;

            if (recipients == null || recipients.Any() != true)
                return null;

            foreach (Recipient recipient in recipients)
            {
                string email = string.IsNullOrEmpty(recipient.EmailAddress?.Name) ? recipient.EmailAddress?.Address : recipient.EmailAddress.Name + " <" + recipient.EmailAddress.Address + ">";
                prepared += prepared.Length == 0 ? email : "; " + email;
            }

            // Lists longer than 4000 characters are cut to 3999 and then back to the last
            // semicolon, so no recipient is left half-written. For example, a 4100-character list
            // keeps only the entries before the last separator within its first 3999 characters.
            if (prepared.Length > maxLength)
            {
                prepared = prepared.Substring(0, maxLength - 1);
                var lastIndex = prepared.LastIndexOf(';');
                prepared = prepared.Substring(0, lastIndex);
            }

            return prepared;
        }

        /// <summary>
        /// Returns the latest of three optional instants as a UTC DateTime, ignoring nulls, and
        /// returns null when all three are null. For example, null, 10:00+02:00 and 09:00Z compare
        /// as instants 08:00Z and 09:00Z, so the result is 09:00 UTC.
        /// </summary>
        private DateTime? MaxDateTime(DateTimeOffset? first, DateTimeOffset? second, DateTimeOffset? third)
            => MaxDateTime(MaxDateTime(first, second), third)?.UtcDateTime;

        private DateTimeOffset? MaxDateTime(DateTimeOffset? first, DateTimeOffset? second)
        {
            if (!first.HasValue) // second can be also null - shouldn't matter
                return second;
            if (!second.HasValue)
                return first;

            // DateTimeOffset comparison uses the UTC instant, so values in different offsets
            // compare correctly.
            return first > second ? first : second;
        }

        /// <summary>
        /// The raw bytes are Base64-encoded into ContentBytes, and the supplied Guid becomes
        /// UniqueName.
        /// </summary>
        private Models.Common.Attachment GetApiAttachment(string? contentType, byte[]? contentBytes, string? name, Guid newGuid)
        {
            return new Models.Common.Attachment
            {
                ContentType = contentType,
                ContentBytes = Convert.ToBase64String(contentBytes),
                Name = name,
                UniqueName = newGuid
            };
        }

        /// <summary>
        /// Fills the auto-submitted, spam level, spam status and, when empty, message id members of
        /// act, which are bound at run time because act is dynamic. Header names are matched
        /// case-insensitively here, unlike the exact matching in MessageExistsInTicketAsync. Each
        /// stored value is trimmed and cut to 254 characters.
        /// </summary>
        private async Task<object> ProcessMailHeadersAsync(GraphServiceClient graphClient, string messageId, dynamic act)
        {
            // GraphAPI does not list headers by default
            // Make a request explicitly specifying that we need headers
            var message = await graphClient.Me.Messages[messageId].GetAsync(requestConfiguration =>
            {
                requestConfiguration.QueryParameters.Select = new string[] { "internetMessageHeaders" };
            }).ConfigureAwait(false);

            var headers = message?.InternetMessageHeaders;
            if (headers != null && headers.Count != 0)
            {
                // Detect if mail is Autoreply based on message's header
                var autoReply = headers.Find(x => x.Name != null && x.Name.Equals("Auto-Submitted", StringComparison.OrdinalIgnoreCase))
                                ?? headers.Find(x => x.Name != null && x.Name.Equals("X-Mimerex-Auto-Submitted", StringComparison.OrdinalIgnoreCase));
                if (autoReply != null && !string.IsNullOrWhiteSpace(autoReply.Value))
                {
                    act.ActAutoSubmitted = TruncateString254(autoReply.Value);
                }

                var spamLevelHeader = headers.Find(x => x.Name != null && x.Name.Equals("X-Spam-Level", StringComparison.OrdinalIgnoreCase));
                if (spamLevelHeader != null && !string.IsNullOrWhiteSpace(spamLevelHeader.Value))
                {
                    act.ActSpamLevel = TruncateString254(spamLevelHeader.Value);
                }

                var spamStatusHeader = headers.Find(x => x.Name != null && x.Name.Equals("X-Spam-Status", StringComparison.OrdinalIgnoreCase));
                if (spamStatusHeader != null && !string.IsNullOrWhiteSpace(spamStatusHeader.Value))
                {
                    act.ActSpamStatus = TruncateString254(spamStatusHeader.Value);
                }

                // An existing message id on act is never overwritten by the header value.
                if (string.IsNullOrWhiteSpace(act.MessageId))
                {
                    var messageIdHeader = headers.Find(x => x.Name != null && x.Name.Equals("Message-ID", StringComparison.OrdinalIgnoreCase));
                    if (messageIdHeader != null && !string.IsNullOrWhiteSpace(messageIdHeader.Value))
                    {
                        act.MessageId = TruncateString254(messageIdHeader.Value);
                    }
                }
            }

            // Returns the same object it received, now updated.
            return act;
        }
    }
}
