using Azure.AI.DocumentIntelligence;

namespace Mimerex.API.AM.Model;

/// <summary>
/// An invoice line, or the object template (TemplateId, ItemType) it is classified as. The line
/// keeps its name and the invoice fields the document analysis read; the template holds the
/// properties that the line's values fill in. In a model answer Id is the line's index within the
/// batch that was sent.
/// </summary>
public class InvoiceTemplate
{
    public int Id { get; set; }

    public int TemplateId { get; set; }

    public string ItemType { get; set; }

    public string Name { get; set; }

    public IReadOnlyDictionary<string, DocumentField> InvoiceProperties { get; set; }

    public List<InvoiceProperty> Properties { get; set; }
}
