/*
 * Turns a Microsoft Graph mail message into data for the Outlook add-in: it downloads file
 * attachments, rewrites inline image references in the HTML body, copies selected internet headers
 * onto a dynamic act object, and resolves the sender to a person record. Both Graph helpers read
 * the message through the client's Me.Messages collection by message id, so the client must be
 * signed in to the mailbox that holds the message. PrepareGraphAttachments hands back the
 * rewritten body with the attachments, and callers must use that returned body for the
 * placeholders to match the attachments' UniqueName values.
 */
using Mimerex.API;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Common;
using Mimerex.Rest.Api.Data.Query;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.Parameters.Addins;
using Mimerex.Rest.Api.Models.Requests.SD;
using Mimerex.Rest.Api.Models.Responses.Addins;
using Mimerex.Rest.Api.Models.Responses.SD;
using Mimerex.Rest.Api.Services.Attachment;
using Mimerex.Rest.Api.Services.Common;
using Mimerex.Rest.Api.Services.Common.Implementation;
using Mimerex.Rest.Api.Services.SD;
using Mimerex.Rest.Common.Localization;
using Mimerex.Rest.Parsers;
using Dapper;
using Microsoft.Graph;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Http.ModelBinding;
using static Mimerex.Rest.Api.Controllers.Addins.OutlookAddinController;

#pragma warning disable CS8619

namespace Mimerex.Rest.Api.Services.Addins.Implementation
{
    internal partial class OutlookAddinService : BaseService, IOutlookAddinService
    {
        private async Task<(List<Models.Common.Attachment>, string)> PrepareGraphAttachments(List<Microsoft.Graph.Attachment> attachments, GraphServiceClient graphClient, string messageId, string htmlBody)
        {
            List<Models.Common.Attachment> apiAttachments = new List<Models.Common.Attachment>();
            // Reference attachments are removed first, so none of them is ever downloaded.
            List<Microsoft.Graph.Attachment> filteredAttachments = attachments.FindAll(x => x.ODataType != "#microsoft.graph.referenceAttachment");

            foreach (Microsoft.Graph.Attachment attachment in filteredAttachments)
            {
                // Item attachments and signed multipart file attachments are skipped, so they get
                // no entry and no body rewrite.
                if (attachment.ODataType == "#microsoft.graph.itemAttachment") continue;
                if (attachment.ODataType == "#microsoft.graph.fileAttachment" && attachment.ContentType == "multipart/signed") continue;

                // Each remaining attachment is requested again by its id to get its ContentBytes,
                // which costs one Graph call per attachment.
                dynamic originalAttachment = await graphClient.Me.Messages[messageId].Attachments[attachment.Id].Request().GetAsync();
                byte[] contentBytes = originalAttachment.ContentBytes;

                // An attachment with no content type or with zero bytes is dropped, and its cid
                // reference in the body stays unchanged.
                if (originalAttachment.ContentType != null && contentBytes.Any())
                {
                    // This new GUID is the only link between the attachment's UniqueName and its
                    // placeholder in the body.
                    Guid uniqueName = Guid.NewGuid();
                    apiAttachments.Add(new Models.Common.Attachment()
                    {
                        ContentType = originalAttachment.ContentType,
                        ContentBytes = System.Convert.ToBase64String(contentBytes),
                        Name = originalAttachment.Name,
                        UniqueName = uniqueName
                    });

                    if (originalAttachment.IsInline)
                    {
                        string contentId = originalAttachment.ContentId;

                        if (!string.IsNullOrEmpty(contentId))
                        {
                            // For example, every occurrence of "cid:abc" in the body becomes
                            // "[$cid:<the new GUID>$]", because Replace changes all matches.
                            htmlBody = htmlBody.Replace($"cid:{contentId}", $"[$cid:{uniqueName}$]");
                        }
                    }
                }
            }
            return (apiAttachments, htmlBody);
        }

        private async Task<dynamic> ProcessMailHeaders(GraphServiceClient graphClient, string messageId, dynamic act)
        {
            // Only the internetMessageHeaders property is selected, so this response carries no
            // other message fields.
            dynamic graphMailData = await graphClient.Me.Messages[messageId].Request().Select("internetMessageHeaders").GetAsync();
            List<InternetMessageHeader> headers = graphMailData.InternetMessageHeaders;

            if (headers != null && headers.Any())
            {
                // Header names are matched with a case-sensitive Equals, and Find returns only the
                // first header with that name.
                InternetMessageHeader actAutoSubmitted = headers.Find(x => x.Name.Equals("Auto-Submitted"));
                if (actAutoSubmitted is not null && !string.IsNullOrWhiteSpace(actAutoSubmitted.Value))
                    act.ActAutoSubmitted = actAutoSubmitted.Value;

                InternetMessageHeader actSpamLevel = headers.Find(x => x.Name.Equals("X-Spam-Level"));
                if (actSpamLevel is not null && !string.IsNullOrWhiteSpace(actSpamLevel.Value))
                    act.ActSpamLevel = actSpamLevel.Value;

                InternetMessageHeader actSpamStatus = headers.Find(x => x.Name.Equals("X-Spam-Status"));
                if (actSpamStatus is not null && !string.IsNullOrWhiteSpace(actSpamStatus.Value))
                    act.ActSpamStatus = actSpamStatus.Value;

                // A MessageId that is already set on act is kept, and the Message-ID header is
                // only a fallback.
                if (string.IsNullOrWhiteSpace(act.MessageId))
                {
                    InternetMessageHeader actMessageId = headers.Find(x => x.Name.Equals("Message-ID"));
                    if (actMessageId is not null && !string.IsNullOrWhiteSpace(actMessageId.Value))
                        act.MessageId = actMessageId.Value;
                }
            }

            // The same act object that came in is changed and returned; no copy is made.
            return act;
        }

        private Mimerex.API.Common.Model.Database.tPerson PrepareActAuthor(Recipient sender)
        {
            tPerson? actAuthor = null;

            var sEmailAddr = sender.EmailAddress;
            if(sEmailAddr is not null)
            {
                actAuthor = personService.GetByEmailUnique(sEmailAddr.Address);
            }

            // A guest person is used when the sender has no address or no unique person matches
            // it, and the guest takes the sender's address and display name when they exist.
            if (actAuthor is null) 
            {
                actAuthor = Mimerex.API.Common.Person.GetGuest();
                if(sEmailAddr is not null)
                {
                    actAuthor.sPersonEmail = sEmailAddr.Address;
                    actAuthor.sPerson = sEmailAddr.Name;
                }
            }
            return actAuthor;
        }
    }
}
