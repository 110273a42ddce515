namespace Mimerex.API.AM
{
    /// <summary>
    /// A file published to a person: the tDocument file (Id, Url) with the asset document
    /// (tblDocument, AMDocumentId) it belongs to and that document's handover data. The web app's
    /// "my documents" list reads its rows by these names.
    /// </summary>
    public class Document
    {
        public int Id { get; set; }
        public int AMDocumentId { get; set; }
        public int TransferConfirmTypeId { get; set; }
        public bool SummaryProtocol { get; set; }
        public int? lintSrcNodeId { get; set; }
        public int? lintDestNodeId { get; set; }
        public string Url { get; set; }
    }
}
