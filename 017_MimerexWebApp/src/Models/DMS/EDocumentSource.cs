namespace Mimerex.WebApp.Models.DMS;

/// <summary>
/// Where an attachment row comes from: the SourceId values ObjectAttachmentsGrid's query gives
/// (0 documents linked from the archive, 1 files on notes, 2 files attached directly).
/// </summary>
public enum EDocumentSource
{
    Archive = 0,
    Notice = 1,
    Attachment = 2
}
