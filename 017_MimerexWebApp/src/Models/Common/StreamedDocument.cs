/*
 * A document row whose bytes are fetched only when needed: from memory, from the original database
 * row it was copied from, or from a temporary document store. On the first stream request for a
 * copy, the original bytes are read once and saved into the store. SaveAttachments then inserts a
 * new row tied to its owner by type, copying the original bytes in SQL when they were never
 * loaded, or updates an existing row.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Service.Common.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Data;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Mimerex.WebApp.Models.Common;

public class StreamedDocument : tDocument
{
    /// <summary>
    /// Private, so the JSON serializer skips it. FromJson and the store-taking constructors set it,
    /// and GetStream needs it when the bytes are not in memory.
    /// </summary>
    private ITemporaryDocumentsStore _documentStore;
    public string FilePath { get; set; }
    public int? OriginalId { get; set; }

    /// <summary>
    /// Per-instance flag so the original row is read and copied to the store at most once.
    /// </summary>
    private bool _originalDocumentSaved = false;

    public StreamedDocument()
    {
    }

    public StreamedDocument(ITemporaryDocumentsStore store)
    {
        _documentStore = store;
    }

    /// <summary>
    /// Copies the name, content type and URL but not the bytes; the source id goes to OriginalId so
    /// the bytes are fetched later.
    /// </summary>
    public StreamedDocument(ITemporaryDocumentsStore store, tDocument info) : this(store)
    {
        this.sDocument = info.sDocument;
        this.sDocumentContentType = info.sDocumentContentType;
        this.Url = info.Url;
        this.OriginalId = info.iDocumentId;
    }

    public StreamedDocument(ITemporaryDocumentsStore store, DocumentsDuplicity info) : this(store)
    {
        this.sDocument = info.name;
        this.sDocumentContentType = info.contentType;
        this.Url = info.url;
        this.OriginalId = info.id;
    }

    internal static StreamedDocument FromJson(ITemporaryDocumentsStore store, string json)
    {
        var doc = JsonSerializer.Deserialize<StreamedDocument>(json);
        doc._documentStore = store;
        return doc;
    }


    public override string sDocumentContentType 
    { 
        // Null reads back as "application/octet-stream" while the stored value stays null.
        get => base.sDocumentContentType ?? "application/octet-stream"; 
        set => base.sDocumentContentType = value;
    }

    /// <summary>
    /// Excluded from JSON. On the first read with no bytes, the whole stream is copied into an
    /// array sized by the stream length and kept, so later reads skip the stream.
    /// </summary>
    [JsonIgnore]
    public override byte[] oDocument
    {
        get
        {
            if (base.oDocument == null)
            {
                var stream = GetStream();
                if (stream != null)
                {
                    base.oDocument = new byte[stream.Length];
                    stream.ReadAllBuffered(base.oDocument);
                    stream.Close();
                }
            }
            return base.oDocument;
        }
        set { base.oDocument = value; }
    }

    public Stream GetStream()
    {
        // With OriginalId 7, the first call loads row 7, keeps its bytes and saves them to the
        // store. When the row or its bytes are missing, OriginalId is cleared and null is
        // returned, so later calls go to the store.
        if (OriginalId != null && !_originalDocumentSaved)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            var doc = scope.Connection.Get<tDocument>((int)OriginalId, scope.Transaction);
            if (doc?.oDocument == null)
            {
                OriginalId = null;
                return null;
            }
            base.oDocument = doc.oDocument;
            _documentStore.SaveDocumentData(this);
            _originalDocumentSaved = true;
        }
        // Bytes in memory take precedence over the store.
        return base.oDocument != null ? new MemoryStream(base.oDocument) : _documentStore.GetStream(this);
    }

    void InsertDocument()
    {
        using var scope = ConnectionScope.Get();
        scope.Connection.Insert<tDocument>(this, scope.Transaction);
        // The UPDATE targets iDocumentId of the row just inserted, copying the original bytes
        // inside the database instead of loading them into memory.
        if (OriginalId != null && base.oDocument == null)
            scope.Connection.Execute(@"
                UPDATE tDocument SET 
                    oDocument=(
                        SELECT oDocument 
                        FROM tDocument 
                        WHERE iDocumentId=@orig
                    ) 
                WHERE iDocumentId=@iDocumentId"
                , new { orig = OriginalId, iDocumentId }, scope.Transaction);
    }

    public int SaveAttachments(tAct.HtmlObjectType type, int id = 0)
    {
        using var scope = ConnectionScope.Get();
        // An id of 0 means the row is new and is inserted inside a transaction; otherwise the row
        // is updated.
        if (iDocumentId == 0)
        {
            scope.BeginTransaction();
            switch (type)
            {
                case tAct.HtmlObjectType.Act:
                    if (id > 0)
                        liDocumentActId = id;
                    // Keeps only the part after the last backslash: "C:\dir\a.pdf" has it at 6, so
                    // removing 7 characters leaves "a.pdf". A backslash only at position 0 is left
                    // in place.
                    var dlastindex = sDocument.LastIndexOf('\\');
                    if (dlastindex > 0)
                        sDocument = sDocument.Remove(0, dlastindex += 1);
                    break;
                case tAct.HtmlObjectType.Signature:
                    EmailSignatureId = id;
                    break;
                case  tAct.HtmlObjectType.KB:
                    liDocumentArticleId = id;
                    break;
                case tAct.HtmlObjectType.News:
                    NewsId = id;
                    break;
                case tAct.HtmlObjectType.Template:
                    TicketTemplateId = id;
                    break;
                case tAct.HtmlObjectType.PrintTemplate:
                    PrintReportTemplateId = id;
                    break;
                case tAct.HtmlObjectType.SolverInstruction:
                    SolverInstructionsTicketStateId = id;
                    break;
                case tAct.HtmlObjectType.NewTicketFormTextBlock:
                    NewTicketFormTextBlockId = id;
                    break;
                case tAct.HtmlObjectType.TicketStatusTransitionFormTextBlock:
                    TicketStatusTransitionFormTextBlockId = id;
                    break;
                case tAct.HtmlObjectType.MainPageBackground:
                case tAct.HtmlObjectType.CompanyLogo:
                    var oPerLastIndex = sDocument.LastIndexOf('\\');
                    if (oPerLastIndex > 0)
                        sDocument = sDocument.Remove(0, oPerLastIndex += 1);
                    break;
            }
            InsertDocument();
            scope.CommitTransaction();
        }
        else scope.Connection.Update<tDocument>(this, scope.Transaction);
        return iDocumentId;
    }
}
