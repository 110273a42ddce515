namespace Mimerex.API.AM.Model
{
    /// <summary>
    /// The numbers are stored values; do not renumber them.
    /// </summary>
    public enum AMDocumentTypes
    {
        Invoice = 1,
        TransferProtocol = 2,
        GeneralDocument = 3,
        Certificate = 4,
        LicenseAgreement = 5,
        Contract = 6,
        DeliveryNote = 7,
        AssetLabel = 8,
        // An invoice made from products (the document form never offers it)
        InvoiceWithProduct = 9
    }
}
