/*
 * Turns an Outlook message read through Microsoft Graph into a NewTicketModel for ticket creation.
 * PrepareTicketAsync loads the message and its attachment list, checks the request, and picks the
 * HTML or plain-text body. Only for an HTML body does it pass the attachments to
 * PrepareGraphAttachmentsAsync, which downloads each one and unpacks signed multipart containers
 * into their parts. That method also rewrites inline cid: references in the HTML to [$cid:{guid}$]
 * placeholders that share the new attachment's guid. The ticket, the initial act settings and the
 * description are then put together, and Graph errors are passed to ProcessGraphApiEx.
 */
using Mimerex.API.SD.Model;
using Mimerex.Global;
using Mimerex.RestApi.Exceptions;
using Mimerex.RestApi.Infrastructure;
using Mimerex.RestApi.Models.SD;
using Mimerex.RestApi.Services.Addins.Interfaces;
using Mimerex.RestApi.Services.Common;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using MimeKit;
using NLog;
using LogLevel = NLog.LogLevel;
using Attachment = Mimerex.RestApi.Models.Common.Attachment;

namespace Mimerex.RestApi.Services.Addins;

internal partial class OutlookAddinService : BaseService, IOutlookAddinService
{
    #region MESSAGE processing
    /// <summary>
    /// Returns the converted attachments together with the HTML body; htmlBody is reassigned on
    /// each inline match, so all replacements add up in the returned string.
    /// </summary>
    private async Task<(List<Attachment>, string?)> PrepareGraphAttachmentsAsync(List<Microsoft.Graph.Models.Attachment> attachments, GraphServiceClient graphClient, string messageId, string? htmlBody)
    {
        var apiAttachments = new List<Mimerex.RestApi.Models.Common.Attachment>();

        // Reference attachments are links to files stored elsewhere and have no content to
        // download, so they are dropped before the loop.
        attachments = attachments.FindAll(a => a.OdataType != "#microsoft.graph.referenceAttachment");

        foreach (var attachment in attachments)
        {
            byte[]? bytes = null;

            FileAttachment? fileAttachment = null;
            Guid guid = Guid.NewGuid();
            // Item attachments carry no ContentBytes, so the item is fetched with its nested item
            // expanded to learn its type, and the raw content is then read from the $value
            // endpoint.
            if (attachment.OdataType == "#microsoft.graph.itemAttachment")
            {
                var attachmentInfo = (ItemAttachment?)await graphClient.Me.Messages[messageId].Attachments[attachment.Id].GetAsync(requestConfiguration =>
                {
                    requestConfiguration.QueryParameters.Expand = ["microsoft.graph.itemattachment/item"];
                });

                fileAttachment = new FileAttachment();
                // Only a nested message gets an .eml name and a content type here; other item
                // types keep their reported name and take the attachment's own content type
                // further below.
                if (attachmentInfo?.Item != null && attachmentInfo?.Item.OdataType == "#microsoft.graph.message")
                {
                    // Graph API "source" parameter is not available for itemAttachment types
                    if (attachmentInfo?.Name != null && !attachmentInfo.Name.ToLower().Contains(".eml") && !attachmentInfo.Name.ToLower().Contains(".msg"))
                    {
                        // For example "Re: Offer" becomes "Re: Offer.eml"; because Contains is
                        // used, a name such as "notes.msg.txt" is left as it is.
                        attachmentInfo.Name = attachmentInfo?.Name + ".eml";
                    }

                    // client mail sends attached message as itemAttachment that contains a nested message and their content is obtained as "$value" from nested message path, 
                    // that corresponds to the content of the original message e-mail to that answer is send
                    if (attachmentInfo?.ContentType != null)
                    {
                        fileAttachment.ContentType = attachmentInfo?.ContentType;
                    }
                    else
                    {
                        fileAttachment.ContentType = "message/rfc822";
                    }
                }

                var requestInformation = graphClient.Me.Messages[messageId].Attachments[attachment.Id].ToGetRequestInformation();
                // Inserts "/$value" before the last '{' of the URL template, which is the
                // query-parameter part, so the request returns the attachment's raw MIME content
                // instead of its JSON metadata.
                requestInformation.UrlTemplate = requestInformation.UrlTemplate?.Insert(requestInformation.UrlTemplate.LastIndexOf('{'), "/$value");

                Stream? stream = await graphClient.RequestAdapter.SendPrimitiveAsync<Stream>(requestInformation);

                using var memoryStream = new System.IO.MemoryStream();
                // A null stream leaves the array empty, so the length check at the end of the loop
                // skips this attachment.
                stream?.CopyTo(memoryStream);
                bytes = memoryStream.ToArray();

                fileAttachment.Name = attachmentInfo?.Name;
                fileAttachment.IsInline = attachmentInfo?.IsInline;
                // This fills ContentType only when the nested-message branch did not set it.
                fileAttachment.ContentType ??= attachmentInfo?.ContentType;
            }
            else
            {
                var attachmentInfo = await graphClient.Me.Messages[messageId].Attachments[attachment.Id].GetAsync();
                // Every attachment that is neither a reference nor an item attachment reaches this
                // cast to FileAttachment.
                fileAttachment = (FileAttachment?)attachmentInfo;
                bytes = fileAttachment?.ContentBytes;

                // A signed container is replaced by the parts it holds; the continue at the end of
                // this block skips the general add, so the container itself is never stored.
                if (attachment.OdataType == "#microsoft.graph.fileAttachment" && attachment.ContentType == "multipart/signed")
                {
                    List<MimeEntity> mimeAttachments = [];
                    if (fileAttachment?.ContentType != null && bytes != null && bytes.Length > 0)
                    {
                        try
                        {
                            mimeAttachments = await ExtractAttachmentsFromP7mAsync(bytes);
                            // Keeps parts that are attachments or images and drops the pkcs7
                            // signature part; the comparisons are case-sensitive.
                            mimeAttachments = mimeAttachments.FindAll(a => (a.IsAttachment || a.ContentType.MediaType.Equals("image")) && !a.ContentType.MimeType.Equals("application/pkcs7-signature"));
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(LogLevel.Error, ex);
                            // If unpacking fails, neither the container nor any of its parts is
                            // added.
                            continue;
                        }

                    }

                    foreach (var mimeAttachment in mimeAttachments)
                    {
                        try
                        {
                            // An entity that is not a MimePart makes this cast throw; the catch
                            // below logs it and only that entry is lost.
                            var part = (MimePart?)mimeAttachment;
                            if (part?.Content != null)
                            {
                                using var memoryStream2 = new MemoryStream();
                                await part.Content.DecodeToAsync(memoryStream2);
                                bytes = memoryStream2.ToArray();
                            }

                            // Parts without a FileName are skipped, even when they are inline
                            // images.
                            if (mimeAttachment.ContentType.MimeType != null && bytes != null && bytes.Length > 0 && !string.IsNullOrEmpty(part?.FileName))
                            {
                                guid = Guid.NewGuid();
                                apiAttachments.Add(GetApiAttachment(mimeAttachment.ContentType.MimeType, bytes, part.FileName, guid));

                                // Only images that are not flagged as attachments count as inline
                                // content and have their references rewritten.
                                if (!mimeAttachment.IsAttachment && mimeAttachment.ContentType.MediaType.Equals("image"))
                                {
                                    // replace src attribute of inline images with [$cid:{attachmentId}$] placeholder
                                    // CID is by RFC used on to inline content into email html and must start as mail part FileName e.g. cid:FileName.png
                                    string cid = mimeAttachment.ContentId;

                                    if (!string.IsNullOrEmpty(cid))
                                    {
                                        // The placeholder uses the guid of the attachment just
                                        // added, so a body reference and its stored attachment
                                        // share that id.
                                        htmlBody = htmlBody?.Replace($"cid:{cid}", $"[$cid:{guid}$]");
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(LogLevel.Error, ex);
                        }

                    }
                    continue;
                }
            }

            // Attachments with no content type or with empty content are skipped without a log
            // entry.
            if (fileAttachment?.ContentType != null && bytes != null && bytes.Length > 0)
            {
                guid = Guid.NewGuid();
                apiAttachments.Add(GetApiAttachment(fileAttachment.ContentType, bytes, fileAttachment.Name, guid));

                // IsInline is nullable, and only an explicit true leads to the rewrite.
                if (fileAttachment.IsInline == true)
                {
                    // replace src attribute of inline images with [$cid:{attachmentId}$] placeholder
                    // CID is by RFC used on to inline content into email html and must start as mail part FileName e.g. cid:FileName.png
                    string? cid = fileAttachment.ContentId;

                    if (!string.IsNullOrEmpty(cid))
                    {
                        htmlBody = htmlBody?.Replace($"cid:{cid}", $"[$cid:{guid}$]");
                    }
                }
            }
        }

        return (apiAttachments, htmlBody);
    }

    #endregion
    #region TICKET CREATION helpers
    /// <summary>
    /// Validation failures throw BadRequestException; only Graph exceptions are caught, and after
    /// ProcessGraphApiEx returns, the model is returned as it stands at that point.
    /// </summary>
    public async Task<NewTicketModel> PrepareTicketAsync(CreateTicket createTicket)
    {
        var newTicketModel = new NewTicketModel();

        try
        {
            GraphServiceClient graphClient = await CreateGraphApiClientAsync();

            Message? message = await graphClient.Me.Messages[createTicket.MessageId].GetAsync();

            var attachmentsCollection = await graphClient.Me.Messages[createTicket.MessageId].Attachments.GetAsync();

            List<Attachment> attachments = [];
            string? htmlBody = null;
            string? plainTextBody = null;

            // These checks run after both Graph calls, so the message and attachment list are
            // already loaded when the request is rejected.
            if (createTicket.MessageId == null || message == null) throw new BadRequestException($"Message with ID: {createTicket.MessageId} was not found.");
            if (createTicket.Requester?.Id == null) throw new BadRequestException($"Missing requester id");
            if (string.IsNullOrEmpty(createTicket.Name)) throw new BadRequestException($"Missing ticket name");

            // Any body that is not HTML, including a missing body, is treated as plain text.
            if (message.Body?.ContentType != null && message.Body.ContentType == BodyType.Html)
            {
                htmlBody = message.Body.Content;
            }
            else
            {
                plainTextBody = message.Body?.Content;
            }

            // Attachments are processed only for an HTML body; a plain-text message gets an empty
            // attachment list.
            if (!string.IsNullOrEmpty(htmlBody) && attachmentsCollection?.Value != null)
            {
                (attachments, htmlBody) = await PrepareGraphAttachmentsAsync(attachmentsCollection.Value, graphClient, createTicket.MessageId, htmlBody);
            }

            // The subject is cleaned by StringLib and cut to 1023 characters; SLA, priority,
            // impact, urgency and requested-for person are all set to zero.
            var ticket = new Mimerex.API.Common.Model.Database.tHdTicket()
            {
                liHdTicketUserPersonId = createTicket.Requester.Id.Value,
                liHdTicketHdSectionId = createTicket.ServiceId,
                liHdTicketSlaId = 0,
                sHdTicket = StringLib.Trunc(StringLib.TrimSubjectAbbreviations(createTicket.Name), 1023),
                Priority = 0,
                Impact = 0,
                Urgency = 0,
                RequestedForPersonId = 0
            };

            // The act is marked as incoming and as the starting mail act, with no email sent and
            // the service mail not removed; the message id is passed through TruncateString254.
            InitialActSettings initialActSettings = new()
            {
                ActTo = PrepareGraphRecipients(message?.ToRecipients),
                ActCc = PrepareGraphRecipients(message?.CcRecipients),
                MessageId = (message?.InternetMessageId != null) ? TruncateString254(message.InternetMessageId) : null,
                StartingMailAct = true,
                ActKind = Mimerex.API.Common.Model.Database.tActKind.ActKind.ServiceDesk,
                ActMark = Mimerex.API.Common.Model.Database.ActMark.ActMarkId.In,
                ActAuthor = PrepareActAuthor(message?.Sender),
                ActCreated = MaxDateTime(message?.SentDateTime, message?.ReceivedDateTime, message?.CreatedDateTime),
                SendEmail = false,
                RemoveServiceMail = false
            };

            // With neither To nor Cc recipients, the current person's email is used as To.
            if (string.IsNullOrEmpty(initialActSettings.ActTo) && string.IsNullOrEmpty(initialActSettings.ActCc)) // sent by person
            {
                initialActSettings.ActTo = PersonPrincipal.CurrentPerson?.sPersonEmail;
            }

            // The header step returns a more general type, so its result is cast back to
            // InitialActSettings before it is stored in the model.
            initialActSettings = (InitialActSettings)await ProcessMailHeadersAsync(graphClient, createTicket.MessageId, initialActSettings);

            newTicketModel.Ticket = ticket;
            // Without an HTML body, the plain text is converted to HTML, so the description always
            // gets HTML together with the attachment list.
            newTicketModel.Description = new(htmlBody ?? StringLib.PlainTextToHtml(plainTextBody), attachments);
            newTicketModel.InitialActModel = initialActSettings;
            newTicketModel.IgnoreRequiredColumns = true;
            newTicketModel.LoadRequesterData = true;
            newTicketModel.NullColumnsNotSetOnProcess = false;
            newTicketModel.IgnoreRights = true;
            newTicketModel.InsertToMainSolverServiceUsage = true;
        }
        catch (Exception ex) when (ex is ServiceException || ex is Microsoft.Graph.Models.ODataErrors.ODataError)
        {
            // Only ServiceException and ODataError reach this handler; every other exception
            // propagates to the caller.
            ProcessGraphApiEx(ex);
        }

        return newTicketModel;
    }

    #endregion
}
