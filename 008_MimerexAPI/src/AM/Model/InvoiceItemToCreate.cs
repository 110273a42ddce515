namespace Mimerex.API.AM.Model;

/// <summary>
/// One invoice line to create: Quantity copies of the template TemplateId with the given
/// property values.
/// </summary>
public class InvoiceItemToCreate
{
    public int TemplateId { get; set; }

    public int Quantity { get; set; }

    public List<InvoiceProperty> Properties { get; set; }
}
