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
        /// The act's ticket once a caller has loaded it (not a column).
        /// </summary>
        [Write(false)]
        public tHdTicket Ticket { get; set; }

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
    }
}
