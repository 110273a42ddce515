using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Service.Common.Interfaces;
using System.Text;
using HtmlAgilityPack;
using Mimerex.API.Common.Repository.Interfaces;
using ApiLocalization = Mimerex.API.Resources.Localization;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// The web app's act: the tAct row of 008 with what the web app adds, above all the handling of
    /// in-text images. The editors show an image waiting in the temporary upload store as a
    /// Document/Temporary/{key} link; the API expects it as a "[$cid:{key}$]" marker naming the
    /// attachment of that key.
    /// </summary>
    [Table("dbo.tAct")]
    public partial class tAct : API.Common.Model.Database.tAct
    {
        /// <summary>
        /// Matches the src value of a link to a file of the temporary upload store; group 1 is the
        /// file key.
        /// </summary>
        private static readonly Regex TemporaryImageSrc = new Regex(
            @"(?<=src\s*=\s*[""'])[^""']*/Document/Temporary/([0-9a-fA-F]{8}-(?:[0-9a-fA-F]{4}-){3}[0-9a-fA-F]{12})[^""']*(?=[""'])",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches the src value of a link to a stored document; group 1 is the document id.
        /// </summary>
        private static readonly Regex StoredImageSrc = new Regex(
            @"(?<=src\s*=\s*[""'])[^""']*/Document/Get/([0-9]+)[^""']*(?=[""'])",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// The upload the edited act's new files wait in (not a column).
        /// </summary>
        [Write(false)]
        public Guid TempStoreUniqueId { get; set; }

        /// <summary>
        /// The act's ticket (not a column): the one a caller set, else the ticket of liActHdTicketId,
        /// loaded on first use.
        /// </summary>
        [Write(false)]
        public tHdTicket Ticket
        {
            get => ticket ??= liActHdTicketId != 0 ? tHdTicket.Get(liActHdTicketId) : null;
            set => ticket = value;
        }
        private tHdTicket ticket;

        /// <summary>
        /// The act's kind, read from and written to liActKindId (not a column).
        /// </summary>
        [Write(false)]
        public API.Common.Model.Database.tActKind.ActKind? Type
        {
            get => (API.Common.Model.Database.tActKind.ActKind?)liActKindId;
            set => liActKindId = (int?)value;
        }

        public static tAct Get(int id)
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Get<tAct>(id, scope.Transaction);
            }
        }

        public void Update()
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.Connection.Update(this, scope.Transaction);
            }
        }

        /// <summary>
        /// Turns each in-text image link to the temporary upload store into the "[$cid:{key}$]"
        /// marker the API resolves against the attachments of that upload. uniqueUploadId is the
        /// upload the images were put in; links to another upload are left as they are.
        /// </summary>
        public static string ProcessHtmlAndImages(string message, Guid uniqueUploadId)
        {
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            return TemporaryImageSrc.Replace(message, match =>
                match.Value.Contains(uniqueUploadId.ToString(), StringComparison.OrdinalIgnoreCase)
                    ? "[$cid:" + match.Groups[1].Value + "$]"
                    : match.Value);
        }

        /// <summary>
        /// Stores each in-text image of the upload that the HTML shows as a document of the object
        /// kind type with the id given (StreamedDocument.SaveAttachments), and returns the HTML
        /// with every in-text image, new or stored before, as the "[$cid:{document id}$]" marker
        /// the stored texts keep. An image whose file is gone from the upload keeps its link.
        /// </summary>
        public static string SaveImagesFromStore(string html, Guid uniqueUploadId, string idColumnName, int id, HtmlObjectType type, object entity, IEnumerable<tDocument> attachmentList = null)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            html = TemporaryImageSrc.Replace(html, match =>
            {
                if (!match.Value.Contains(uniqueUploadId.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    return match.Value;
                }

                var document = store.Get(uniqueUploadId, Guid.Parse(match.Groups[1].Value));
                if (document == null)
                {
                    return match.Value;
                }

                document.EmbededImage = true;
                return "[$cid:" + document.SaveAttachments(type, id) + "$]";
            });
            return StoredImageSrc.Replace(html, match => "[$cid:" + match.Groups[1].Value + "$]");
        }

        /// <summary>
        /// The text without markup; each in-text image, waiting in the upload or stored, becomes
        /// its file name in brackets.
        /// </summary>
        public static string GetPlaintextWithImages(string html, Guid uniqueUploadId, object entity = null)
        {
            html = ProcessHtmlAndImages(html, uniqueUploadId);
            var attachments = DIContainerAccessor.Get<ITemporaryDocumentsStore>().ToApiAttachments(uniqueUploadId).ToList();
            var storedIds = AttachmentHelper.GetIntextImgCIDsFromHtml(html ?? string.Empty).Distinct().ToList();
            if (storedIds.Count > 0)
            {
                using (var scope = ConnectionScope.Get())
                {
                    attachments.AddRange(scope.Connection.Query<(int Id, string Name)>(
                        "SELECT iDocumentId, sDocument FROM tDocument WHERE iDocumentId IN @storedIds",
                        new { storedIds },
                        scope.Transaction).Select(d => new StoredImage(d.Id, d.Name)));
                }
            }
            return HtmlUtils.GetPlaintextWithImages(html, attachments);
        }

        public bool IsEmail()
        {
            return liActKindId == (int)API.Common.Model.Database.tActKind.ActKind.Email;
        }

        /// <summary>
        /// Whether this act is the one its ticket was opened with.
        /// </summary>
        public bool IsStartingAct()
        {
            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.ExecuteScalar<int>(
                    "SELECT COUNT(*) FROM tHdTicket WHERE iHdTicketId = @ticketId AND liHdTicketStartingActId = @actId",
                    new { ticketId = liActHdTicketId, actId = iActId },
                    scope.Transaction) > 0;
            }
        }

        /// <summary>
        /// A stored in-text image as the API's text helpers read it: only its id and name.
        /// </summary>
        private sealed class StoredImage(int documentId, string name) : API.Common.Model.IAttachment
        {
            public string Name => name;
            public Guid UniqueName => Guid.Empty;
            public int? DocumentId => documentId;
            public string ContentType => null;
            public string Url => null;
            public bool EmbeddedImage => true;
            public Stream GetStream() => Stream.Null;
        }

        // The act's rights and attachments, and the HTML helpers the act, ticket and news forms use:
        // wrapping a text into a whole HTML document, quoting an original message, splitting a
        // document into head and body, and cutting a text short.
        /// <summary>
        /// Matches the src or href value of a link to a stored document; group 1 is the document id.
        /// </summary>
        private static readonly Regex StoredDocumentLink = new Regex(
            @"(?<=(?:src|href)\s*=\s*[""'])[^""']*/Document/Get/([0-9]+)[^""']*(?=[""'])",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// The person the act is from, where a form sets it (not a column; 008's row holds only a
        /// name under this name).
        /// </summary>
        [Dapper.Contrib.Extensions.Write(false)]
        public new tPerson ActFromPerson { get; set; }

        /// <summary>
        /// Takes the ticket's subject as the act's (sAct may not be null): the loaded ticket's,
        /// else that of the ticket of liActHdTicketId; an empty subject when there is none.
        /// </summary>
        public void SetTicketSubject()
        {
            var ticket = Ticket ?? (liActHdTicketId != 0 ? tHdTicket.Get(liActHdTicketId) : null);
            sAct = ticket?.sHdTicket ?? string.Empty;
        }

        /// <summary>
        /// The act's documents, in-text images included; stream also loads their content.
        /// </summary>
        public IEnumerable<tDocument> Attachments(bool stream = false)
        {
            return tDocument.GetByAct(iActId, stream, true);
        }

        /// <summary>
        /// Whether the act's text may still be changed: an act not removed that is no e-mail (an
        /// e-mail stays as it was sent or received).
        /// </summary>
        public bool IsEditable()
        {
            return dActRemoved == null && !IsEmail();
        }

        /// <summary>
        /// Whether the person wrote the act (a null author is nobody's).
        /// </summary>
        public bool IsAuthor(int personId)
        {
            return liActFromPersonId != null && liActFromPersonId == personId;
        }

        /// <summary>
        /// Whether the act may be removed: it is not removed yet and its ticket was not opened with it.
        /// </summary>
        [Dapper.Contrib.Extensions.Write(false)]
        public bool IsRemovable => dActRemoved == null && !IsStartingAct();

        /// <summary>
        /// Splits the documents from the ones the HTML shows in its text. Each link in the HTML
        /// to a stored document (Document/Get/{id}) becomes the "[$cid:{id}$]" marker the stored
        /// texts keep, which the editors then turn into a copy in their upload (newHtml). Returns
        /// the documents of the list that neither text shows by such a marker: the ones to list
        /// as plain attachments.
        /// </summary>
        public static List<tDocument> GetAttachmentsNotImagesWithCID(string text, string html, List<tDocument> attachments, out string newHtml)
        {
            newHtml = string.IsNullOrEmpty(html)
                ? html
                : StoredDocumentLink.Replace(html, match => "[$cid:" + match.Groups[1].Value + "$]");

            var inText = new HashSet<int>(AttachmentHelper.GetIntextImgCIDsFromHtml(newHtml ?? string.Empty));
            if (!string.IsNullOrEmpty(text))
            {
                inText.UnionWith(AttachmentHelper.GetIntextImgCIDsFromHtml(StoredDocumentLink.Replace(text, match => "[$cid:" + match.Groups[1].Value + "$]")));
            }

            return (attachments ?? new List<tDocument>()).Where(d => !inText.Contains(d.iDocumentId)).ToList();
        }

        /// <summary>
        /// Makes a whole HTML document of the text: with the service desk's style and without
        /// scripts, as the API stores it (HtmlUtils.AddHtmlTags). originalHtmlHead is the head of
        /// the message replied to ("&lt;head&gt;...&lt;/head&gt;"). stripScripts false keeps the
        /// scripts and serviceDeskStyle false leaves out the styled frame.
        /// </summary>
        public static string AddHtmlTags(string htmlMessage, string originalHtmlHead = null, bool stripScripts = true, bool serviceDeskStyle = true)
        {
            if (stripScripts && serviceDeskStyle)
            {
                return ActionInvoker<IPropertyRepository>.InvokeAction(repository => HtmlUtils.AddHtmlTags(repository, htmlMessage, originalHtmlHead));
            }

            htmlMessage ??= string.Empty;
            if (stripScripts)
            {
                htmlMessage = htmlMessage.StripJavaScript(true);
            }

            string head = string.IsNullOrEmpty(originalHtmlHead)
                ? "<head><meta http-equiv=\"Content-Type\" content=\"text/html; charset=UTF-8\"></head>"
                : originalHtmlHead;
            string body = serviceDeskStyle
                ? $"<div style=\"{API.Common.DbProperty.ServiceDesk_HtmlStyle}\">{htmlMessage}</div>"
                : htmlMessage;
            return $"<html>{head}<body>{body}</body></html>";
        }

        /// <summary>
        /// The content of the document's body (the whole text when it has none); head receives the
        /// content of its head element, or an empty string.
        /// </summary>
        public static string ExtractBodyAndHead(string html, out string head)
        {
            head = string.Empty;
            if (string.IsNullOrEmpty(html))
            {
                return string.Empty;
            }

            var document = new HtmlDocument();
            document.LoadHtml(html);
            var headNode = document.DocumentNode.SelectSingleNode("//head");
            if (headNode != null)
            {
                head = headNode.InnerHtml;
            }

            var bodyNode = document.DocumentNode.SelectSingleNode("//body");
            if (bodyNode != null)
            {
                return bodyNode.InnerHtml;
            }

            headNode?.Remove();
            return (document.DocumentNode.SelectSingleNode("//html") ?? document.DocumentNode).InnerHtml;
        }

        /// <summary>
        /// The head of an original message as a head element to keep with the reply
        /// ("&lt;head&gt;...&lt;/head&gt;"): its styles and metadata without scripts, title or base
        /// link. Null when nothing is left.
        /// </summary>
        public static string PrepareHtmlHead(string head)
        {
            if (string.IsNullOrWhiteSpace(head))
            {
                return null;
            }

            var document = new HtmlDocument();
            document.LoadHtml("<html><head>" + head + "</head><body></body></html>");
            var headNode = document.DocumentNode.SelectSingleNode("//head");
            if (headNode == null)
            {
                return null;
            }

            foreach (var node in headNode.ChildNodes.Where(n => n.Name is "script" or "title" or "base").ToList())
            {
                node.Remove();
            }

            string content = headNode.InnerHtml.Trim();
            return string.IsNullOrEmpty(content) ? null : "<head>" + content + "</head>";
        }

        /// <summary>
        /// The act quoted for a reply or forward: emptyLines empty lines to write in, the line,
        /// the original's sender, time, recipients and subject, then its text. An HTML original
        /// keeps its head, so the result is a whole document; escape prepares each value for the
        /// form (its second argument tells whether the value is HTML already).
        /// </summary>
        public static string RenderOriginalMessage(API.Common.Model.Database.tAct act, int emptyLines, Func<string, bool, string> escape)
        {
            if (act == null)
            {
                return string.Empty;
            }

            escape ??= (value, isHtml) => isHtml ? value : System.Net.WebUtility.HtmlEncode(value);
            string Plain(string value) => escape(value ?? string.Empty, false) ?? string.Empty;

            var quote = new StringBuilder();
            for (int i = 0; i < emptyLines; i++)
            {
                quote.Append("<p>&nbsp;</p>");
            }

            string from = (act.sActFrom ?? string.Empty) + (string.IsNullOrEmpty(act.sActFromEmail) ? string.Empty : " <" + act.sActFromEmail + ">");
            string to = (act.sActTo ?? string.Empty) + (string.IsNullOrEmpty(act.sActToEmail) ? string.Empty : " <" + act.sActToEmail + ">");
            string sent = act.dAct.HasValue ? PersonPrincipal.CurrentPerson.ConvertUtcDateToLocal(act.dAct, "g") : string.Empty;

            quote.Append("<hr noshade class=\"quoted_message_line\">");
            quote.Append("<span class=\"quoted_header_font\">");
            quote.Append("<b>").Append(Plain(ApiLocalization.From)).Append(": </b>").Append(Plain(from.Trim())).Append("<br>");
            quote.Append("<b>").Append(Plain(ApiLocalization.Sent)).Append(": </b>").Append(Plain(sent)).Append("<br>");
            if (to.Trim().Length > 0)
            {
                quote.Append("<b>").Append(Plain(ApiLocalization.To)).Append(": </b>").Append(Plain(to.Trim())).Append("<br>");
            }
            if (!string.IsNullOrEmpty(act.sActCc))
            {
                quote.Append("<b>").Append(Plain(ApiLocalization.Cc)).Append(": </b>").Append(Plain(act.sActCc)).Append("<br>");
            }
            quote.Append("<b>").Append(Plain(ApiLocalization.SubjectMail)).Append(": </b>").Append(Plain(act.sAct)).Append("<br>");
            quote.Append("</span><br>");

            string head = string.Empty;
            string body;
            if (!string.IsNullOrEmpty(act.ActHtml))
            {
                body = escape(ExtractBodyAndHead(act.ActHtml, out head), true);
            }
            else
            {
                body = Plain(act.mActNotice).Replace("\r\n", "\n").Replace("\n", "<br>");
            }

            quote.Append("<div class=\"msgbodyform\">").Append(body).Append("</div>");
            return "<html><head>" + head + "</head><body>" + quote + "</body></html>";
        }

        /// <summary>
        /// The HTML cut short for a preview: at most maxLength characters of text and maxBlocks
        /// blocks (the elements named in blockTags), the rest removed and "..." put after the
        /// last text kept. The markup of what stays is kept whole.
        /// </summary>
        public static string TruncateInnerText(string html, int maxLength, int maxBlocks, List<string> blockTags)
        {
            if (string.IsNullOrEmpty(html))
            {
                return html;
            }

            var document = new HtmlDocument();
            document.LoadHtml(html);
            var blocks = new HashSet<string>(blockTags ?? new List<string>(), StringComparer.OrdinalIgnoreCase);

            int length = 0, blockCount = 0;
            bool cut = false;
            HtmlTextNode lastText = null;
            var toRemove = new List<HtmlNode>();
            foreach (var node in document.DocumentNode.Descendants().ToList())
            {
                if (cut)
                {
                    if (!toRemove.Any(r => IsInside(node, r)))
                    {
                        toRemove.Add(node);
                    }
                    continue;
                }

                if (node.NodeType == HtmlNodeType.Element && blocks.Contains(node.Name) && ++blockCount > maxBlocks)
                {
                    cut = true;
                    toRemove.Add(node);
                    continue;
                }

                if (node is HtmlTextNode text && text.Text.Trim().Length > 0)
                {
                    string decoded = HtmlEntity.DeEntitize(text.Text);
                    if (length + decoded.Length > maxLength)
                    {
                        text.Text = HtmlEntity.Entitize(decoded.Substring(0, Math.Max(0, maxLength - length)));
                        lastText = text;
                        cut = true;
                        continue;
                    }

                    length += decoded.Length;
                    lastText = text;
                }
            }

            if (!cut)
            {
                return html;
            }

            foreach (var node in toRemove)
            {
                node.Remove();
            }

            if (lastText != null)
            {
                lastText.Text += "...";
            }

            return document.DocumentNode.OuterHtml;
        }

        private static bool IsInside(HtmlNode node, HtmlNode ancestor)
        {
            for (var parent = node.ParentNode; parent != null; parent = parent.ParentNode)
            {
                if (parent == ancestor)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Marks the files of the upload that the HTML shows in its text as in-text images, so a
        /// new act made from that upload sends them with the text and not as attachments.
        /// </summary>
        public static void SendHtmlInTextImagesForNewAct(string html, Guid uniqueUploadId)
        {
            if (string.IsNullOrEmpty(html))
            {
                return;
            }

            var store = DIContainerAccessor.Get<ITemporaryDocumentsStore>();
            foreach (Match match in TemporaryImageSrc.Matches(html))
            {
                if (!match.Value.Contains(uniqueUploadId.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var document = store.Get(uniqueUploadId, Guid.Parse(match.Groups[1].Value));
                if (document != null && !document.EmbededImage)
                {
                    document.EmbededImage = true;
                    store.SaveDocumentData(document);
                }
            }
        }

    }
}
