namespace Mimerex.API.AM.Model;

/// <summary>
/// The invoice lines to create objects from and, when LoadDocument is set, the invoice document
/// that is stored with the new objects.
/// </summary>
public class ObjectsToCreateFromInvoice
{
    public List<InvoiceItemToCreate> Items { get; set; }

    public bool LoadDocument { get; set; }

    public AMDocumentsModel DocumentInfo { get; set; }
}
