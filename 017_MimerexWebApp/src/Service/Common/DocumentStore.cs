/*
 * Defines an abstract store for temporary documents grouped under directory GUIDs. Derived classes
 * supply the storage primitives: upload, registering upload info, listing, streams, removal and
 * cleanup. This class builds on those primitives to add uploads, to turn a directory's files into
 * System.Net.Mail, Rebex or API attachments, and to copy database documents into a directory. Each
 * copy method reads tDocument rows with Dapper on a ConnectionScope connection inside its
 * transaction, wraps each row in a StreamedDocument bound to this store, and registers it through
 * SaveUploadInfo. The result maps each new GUID to its document; CopyFromTicket also drops
 * duplicate content and renames clashing file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Common;
using Dapper;
using NLog;
using Mimerex.API.Internal;

namespace Mimerex.WebApp.Service.Common
{
    using System.Text.RegularExpressions;
    using System.Linq;

    public abstract class DocumentStore : Interfaces.ITemporaryDocumentsStore
    {
        public const string InfoExtension = ".uploadinfo";

        /// <summary>
        /// Expression-bodied, so TenantDiagnosticsLog.Get() runs on every access rather than being
        /// cached in a field.
        /// </summary>
        protected static NLog.ILogger Logger => TenantDiagnosticsLog.Get();

        /// <summary>
        /// Only the content type and file name are carried from the database row into the new
        /// StreamedDocument; other columns such as iDocumentId or Url are left at their defaults
        /// before delegating to the overload below.
        /// </summary>
        public Guid Add(Guid directoryId, Models.Database.tDocument document, Stream stream)
        {
            var streamedDocument = new Models.Common.StreamedDocument(this)
            {
                sDocumentContentType = document.sDocumentContentType,
                sDocument = document.sDocument
            };

            return Add(directoryId, streamedDocument, stream);
        }

        /// <summary>
        /// The GUID returned is whatever the derived UploadDocument assigns to the stored file.
        /// </summary>
        public Guid Add(Guid directoryId, StreamedDocument document, Stream stream)
        {
            return UploadDocument(directoryId, document, stream);
        }

        /// <summary>
        /// Each file's stream is opened through GetStream and handed to the attachment, with
        /// non-printable characters stripped from the name; ToList makes all streams open now
        /// rather than when the result is enumerated.
        /// </summary>
        public IEnumerable<System.Net.Mail.Attachment> GetAttachments(Guid directoryId)
        {
            return GetFiles(directoryId).Select(file => new System.Net.Mail.Attachment(file.Value.GetStream(), 
                                                file.Value.sDocument.StripNonPrintableCharacters(), file.Value.sDocumentContentType)).ToList();
        }

        public IEnumerable<Rebex.Mail.Attachment> GetAttachmentsRebex(Guid directoryId)
        {
            return GetFiles(directoryId).Select(file =>
            {
                // The attachment is set to follow the message's charset setting, and its content
                // takes the stream, cleaned name and content type the same way as the
                // System.Net.Mail variant.
                var attachment = new Rebex.Mail.Attachment { Options = Rebex.Mime.MimeOptions.UseMessageCharset };
                attachment.SetContent(file.Value.GetStream(), file.Value.sDocument.StripNonPrintableCharacters(), file.Value.sDocumentContentType);
                return attachment;
            }).ToList();
        }

        /// <summary>
        /// Same construction as GetAttachmentsRebex, but keyed by the store's file GUID so callers
        /// can map each attachment back to its stored file.
        /// </summary>
        public Dictionary<Guid, Rebex.Mail.Attachment> GetAttachmentsRebexWithGuid(Guid directoryId)
        {
            return GetFiles(directoryId).ToDictionary(file => file.Key, file =>
            {
                var attachment = new Rebex.Mail.Attachment { Options = Rebex.Mime.MimeOptions.UseMessageCharset };
                attachment.SetContent(file.Value.GetStream(), file.Value.sDocument.StripNonPrintableCharacters(), file.Value.sDocumentContentType);
                return attachment;
            });
        }

        /// <summary>
        /// Queries by document id, so the result normally holds one entry; if no row matches, an
        /// empty dictionary is returned.
        /// </summary>
        public IDictionary<Guid, StreamedDocument> Copy(Guid directoryId, int documentId)
        {
            var dict = new Dictionary<Guid, StreamedDocument>();
            // Passing connection.Transaction makes the query run inside whatever transaction the
            // scope carries.
            using (var connection = ConnectionScope.Get())
            {
                var documents = connection.Connection.Query<Models.Database.tDocument>(@"
                SELECT iDocumentId, sDocument, sDocumentContentType, Url, liDocumentActId FROM tDocument WHERE iDocumentId=@id", new { id = documentId }, connection.Transaction);
                foreach (var document in documents)
                {
                    var streamedDoc = new StreamedDocument(this, document);
                    // SaveUploadInfo registers the document in the target directory and returns
                    // its new key; dict.Add throws if the same GUID were returned twice.
                    var uniqueId = SaveUploadInfo(streamedDoc, directoryId);
                    dict.Add(uniqueId, streamedDoc);
                }
            }
            return dict;
        }

        public IDictionary<Guid, StreamedDocument> CopyFromAct(Guid directoryId, int actId, bool withEmbeddedImages = true)
        {
            var dict = new Dictionary<Guid, StreamedDocument>();
            using (var connection = ConnectionScope.Get())
            {
                // The @includeEmbedded flag switches the filter: when withEmbeddedImages is true
                // the OR always holds and all act documents are returned, otherwise only rows with
                // EmbededImage=0.
                var documents = connection.Connection.Query<Models.Database.tDocument>(@"
                SELECT iDocumentId, sDocument, sDocumentContentType, Url, liDocumentActId FROM tDocument WHERE liDocumentActId=@act AND (@includeEmbedded=1 OR EmbededImage=0)",
                                                                     new { act = actId, includeEmbedded = withEmbeddedImages }, connection.Transaction);
                foreach (var document in documents)
                {
                    var streamedDoc = new StreamedDocument(this, document);
                    var uniqueId = SaveUploadInfo(streamedDoc, directoryId);
                    dict.Add(uniqueId, streamedDoc);
                }
            }
            return dict;
        }

        public IDictionary<Guid, StreamedDocument> CopyFromArticle(Guid directoryId, int articleId, bool picturesAsAttachment)
        {
            var dict = new Dictionary<Guid, StreamedDocument>();
            using (var connection = ConnectionScope.Get())
            {
                var documents = connection.Connection.Query<Models.Database.tDocument>(
                @"SELECT iDocumentId, sDocument, sDocumentContentType, Url, liDocumentActId
FROM tDocument
WHERE liDocumentArticleId=@article", new { article = articleId }, connection.Transaction);

                var filteredDocuments = documents;

                // When pictures are not sent as attachments, documents referenced inline by the
                // article HTML are excluded. For example, HTML containing [$cid:42$] removes
                // document 42 from the copy.
                if (!picturesAsAttachment)
                {
                    var htmlString = connection.Connection.QueryFirstOrDefault<string>(
                        "SELECT CAST(HtmlArticle AS NVARCHAR(MAX)) FROM tArticle WHERE iArticleId=@article",
                        new { article = articleId }, connection.Transaction);

                    // A missing article or NULL HtmlArticle leaves the full document list
                    // unfiltered.
                    if (htmlString != null)
                    {
                        var docIds = Regex.Matches(htmlString, @"\[\$cid:(\d+)\$\]", RegexOptions.IgnoreCase).Cast<Match>().Select(m => int.Parse(m.Groups[1].Value));
                        filteredDocuments = documents.Where(d => !docIds.Contains(d.iDocumentId));
                    }
                }

                foreach (var document in filteredDocuments)
                {
                    // Documents whose name fails AttachmentHelper.IsAttachmentTypeValid are
                    // skipped without any error, so the result can be smaller than the query.
                    if (AttachmentHelper.IsAttachmentTypeValid(document.sDocument))
                    {
                        var streamedDoc = new StreamedDocument(this, document);
                        var uniqueId = SaveUploadInfo(streamedDoc, directoryId);
                        dict.Add(uniqueId, streamedDoc);
                    }
                }
                return dict;
            }
        }

        public IDictionary<Guid, StreamedDocument> CopyFromTemplate(Guid directoryId, int templateId)
        {
            var dict = new Dictionary<Guid, StreamedDocument>();
            using (var connection = ConnectionScope.Get())
            {
                // #cpt is dropped first if it already exists on this connection, so a repeated
                // call in the same session does not fail on create table; it holds the template's
                // non-embedded document ids, which are then joined back to tDocument.
                var documents = connection.Connection.Query<Models.Database.tDocument>(
                @"
                if object_id('tempdb..#cpt') is not null
                    drop table #cpt

                create table #cpt (iDocumentId int primary key)
                insert #cpt (iDocumentId)
                SELECT iDocumentId
                FROM tDocument
                WHERE TicketTemplateId=@templateId and EmbededImage = 0

                SELECT
                    T.iDocumentId, 
                    T.sDocument, 
                    T.sDocumentContentType, 
                    T.[Url], 
                    T.liDocumentActId 
                FROM tDocument T
                JOIN #cpt ON #cpt.iDocumentId = T.iDocumentId",
                    new { templateId }, connection.Transaction);

                foreach (var document in documents)
                {
                    var streamedDoc = new StreamedDocument(this, document);
                    var uniqueId = SaveUploadInfo(streamedDoc, directoryId);
                    dict.Add(uniqueId, streamedDoc);
                }

                return dict;
            }
        }

        public (Dictionary<Guid, StreamedDocument> documents, List<DocumentsDuplicity> doclist) CopyFromTicket(Guid directoryId, int ticketId)
        {
            var dict = new Dictionary<Guid, StreamedDocument>();
            var doclist = new List<DocumentsDuplicity>();

            using (var connection = ConnectionScope.Get())
            {
                // Collects documents of the ticket's non-removed acts with an MD5 hash and byte
                // length of their content, then tags every row with the smallest iDocumentId among
                // rows sharing hash, length and name as documentDuplicityId; rows come ordered by
                // id.
                var documents = connection.Connection.Query<Models.Database.tDocument>(@"
CREATE TABLE #Attachments(
iDocumentId int primary key,
hash varbinary(max),
length bigint,
sDocument nvarchar(255)
)

INSERT INTO #Attachments
SELECT iDocumentId, HashBytes('MD5', CAST(oDocument as varbinary(max))) as hash, DATALENGTH(oDocument) as length, sDocument
    FROM tAct A
        INNER JOIN tDocument D ON D.liDocumentActId = A.iActId
    WHERE A.liActHdTicketId = @ticket
        and A.dActRemoved is NULL

SELECT att1.iDocumentId, att1.sDocument, att2.documentDuplicityId, t.sDocumentContentType, t.Url, t.liDocumentActId, att1.hash as documentHash FROM #Attachments as att1 
JOIN (
SELECT MIN(iDocumentId) as documentDuplicityId, hash, length, sDocument FROM #Attachments 
GROUP BY hash, length, sDocument
) as att2 ON att1.hash = att2.hash AND att1.length = att2.length AND att1.sDocument = att2.sDocument
JOIN tDocument AS t ON att1.iDocumentId = t.iDocumentId
ORDER BY iDocumentId 

DROP TABLE #Attachments"
                    , new { ticket = ticketId }, connection.Transaction);

                foreach (var document in documents)
                {
                    // liDocumentActId always has a value here because the rows come through the
                    // inner join from tAct.
                    var Res = new DocumentsDuplicity { id = document.iDocumentId, duplicityId = document.documentDuplicityId, hash = document.documentHash, name = document.sDocument, contentType = document.sDocumentContentType, url = document.Url, actId = document.liDocumentActId.Value};
                    doclist.Add(Res);
                }

                //v případě že se jedná o duplicitu (hash) ale nazev souboru se liší, tak vložím přílohu i druhou a nastavím jinný název souboru
                bool added;

                // Only group representatives (id equal to duplicityId) are processed; rows that
                // the SQL grouped as exact duplicates are never inserted and keep the
                // representative's id in duplicityId.
                foreach (var doc in doclist)
                {
                    added = false;
                    if (doc.id == doc.duplicityId)
                    {
                        doc.insertToMessage = true;
                        // Looks for an already inserted document with the same name
                        // (case-insensitive) and identical hash; if one exists, this document is
                        // pointed at it and not inserted.
                        var result = doclist.FindAll(x => x.name.Equals(doc.name, StringComparison.OrdinalIgnoreCase) && x.inserted == true && x.id != doc.id && x.hash.SequenceEqual(doc.hash));
                        if (result.Count > 0)
                        {
                            var name = doclist.Find(x => x.name.Equals(doc.name, StringComparison.OrdinalIgnoreCase) && x.inserted == true && x.id != doc.id && x.hash.SequenceEqual(doc.hash));
                            if (name != null)
                            {
                                doc.duplicityId = name.id;
                            }
                            doc.insertToMessage = false;
                        } 
                        else 
                        {
                            // Reached when no inserted document with the same name has the same
                            // hash, so any same-named inserted document has different content and
                            // this one must be renamed.
                            result = doclist.FindAll(x => x.name.Equals(doc.name, StringComparison.OrdinalIgnoreCase) && x.inserted == true);
                            if (result.Count > 0)
                            {
                                var k = 1;
                                // Appends (k) before the extension and raises k until no inserted
                                // document uses the name. For example, report.pdf with report.pdf
                                // and report(1).pdf already inserted becomes report(2).pdf.
                                while (!added)
                                {
                                    string name = doc.name;
                                    int position = name.LastIndexOf('.');
                                    string filename;
                                    string number;
                                    string fileformat;
                                    // Requiring position > 0 means a name starting with its only
                                    // dot, such as .env, is treated as having no extension and
                                    // becomes .env(1).
                                    if (position > 0)
                                    {
                                        filename = name.Substring(0, position);
                                        number = "(" + k + ")";
                                        fileformat = name.Substring(position);
                                    }
                                    else
                                    {
                                        filename = name.Substring(0);
                                        number = "(" + k + ")";
                                        fileformat = "";
                                    }
                                    if (!doclist.Exists(x => x.name.Equals(filename + number + fileformat, StringComparison.OrdinalIgnoreCase) && x.inserted == true))
                                    {
                                        doc.name = filename + number + fileformat;
                                        added = true;
                                    }
                                    else
                                    {
                                        k = k + 1;
                                    }
                                }
                            }
                        }

                        // The StreamedDocument is built from the possibly renamed entry; marking
                        // it inserted makes later entries compare their names and hashes against
                        // it.
                        if (doc.insertToMessage)
                        {
                            var streamedDoc = new StreamedDocument(this, doc);
                            var uniqueId = SaveUploadInfo(streamedDoc, directoryId);
                            dict.Add(uniqueId, streamedDoc);
                            doc.inserted = true;
                        }
                    }
                }

                // doclist holds every row from the query, including skipped duplicates, so callers
                // can see which document each duplicate was mapped to through duplicityId.
                return (dict, doclist);
            }
        }

        public abstract void CleanUp(TimeSpan time);

        public abstract StreamedDocument Get(Guid directoryId, Guid id);

        /// <summary>
        /// The attachment builders and ToApiAttachments all enumerate a directory through this
        /// method, keyed by file GUID.
        /// </summary>
        public abstract Dictionary<Guid, StreamedDocument> GetFiles(Guid directoryId);

        public abstract List<Guid> GetFileNames(Guid directoryId);

        public abstract Stream GetStream(StreamedDocument document);

        public abstract bool Remove(Guid directoryId, Guid fileId);

        public abstract bool RemoveAll(Guid directoryId);

        public abstract void SaveDocumentData(StreamedDocument document);

        /// <summary>
        /// Every copy method relies on this to register a document in a directory and obtain its
        /// key.
        /// </summary>
        public abstract Guid SaveUploadInfo(StreamedDocument info, Guid directoryId);

        /// <summary>
        /// Both Add overloads end here; the derived class stores the stream and returns the file's
        /// GUID.
        /// </summary>
        public abstract Guid UploadDocument(Guid directoryId, StreamedDocument document, Stream stream);

        public abstract int GetTotalSize(IEnumerable<Guid> directoryIds);

        /// <summary>
        /// The dictionary is fetched immediately, but the wrapping Select is lazy, so ApiAttachment
        /// objects are created anew on each enumeration.
        /// </summary>
        public IEnumerable<Mimerex.API.Common.Model.IAttachment> ToApiAttachments(Guid directoryId)
        {
            var files = GetFiles(directoryId);
            return files.Select(item => new ApiAttachment(item.Key, item.Value));
        }

        #region Nested type: ApiAttachment

        /// <summary>
        /// Adapts a stored file to IAttachment using explicit interface implementation, so its
        /// members are reachable only through that interface.
        /// </summary>
        private class ApiAttachment : Mimerex.API.Common.Model.IAttachment
        {
            private readonly Guid _fileId;
            private readonly StreamedDocument _document;

            public ApiAttachment(Guid fileId, StreamedDocument document)
            {
                _fileId = fileId;
                _document = document;
            }

            bool Mimerex.API.Common.Model.IAttachment.EmbeddedImage => _document.EmbededImage;

            string Mimerex.API.Common.Model.IAttachment.Url => _document.Url;

            string Mimerex.API.Common.Model.IAttachment.Name => _document.sDocument;

            /// <summary>
            /// UniqueName is the store's file GUID, while DocumentId below is the database id,
            /// which can be null.
            /// </summary>
            Guid Mimerex.API.Common.Model.IAttachment.UniqueName => _fileId;

            int? Mimerex.API.Common.Model.IAttachment.DocumentId => _document.iDocumentId;

            string Mimerex.API.Common.Model.IAttachment.ContentType => _document.sDocumentContentType;

            Stream Mimerex.API.Common.Model.IAttachment.GetStream()
            {
                // Each call asks the document for a stream, so callers get a stream per call and
                // must dispose each one.
                return _document.GetStream();
            }
        }

        #endregion
    }
}
