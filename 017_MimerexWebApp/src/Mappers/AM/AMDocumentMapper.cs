/*
 * Converts web view models into AM API models with Mapperly-generated methods and two hand-written
 * helpers for invoice lines. ToAMDocumentsModel is fully generated. ToObjectsToCreateFromInvoice
 * passes its Items list to MapInvoiceItems. MapInvoiceItems builds one item per grid row and calls
 * ExtractProperties to turn each row's loosely typed property dictionary into typed invoice
 * properties.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.ViewModels;
using Mimerex.WebApp.ViewModels.AM;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.AM;

[Mapper]
internal static partial class AMDocumentMapper
{
    /// <summary>
    /// The two-part source path reads Issued.Value, so the model receives the underlying value of
    /// the nullable Issued.
    /// </summary>
    [MapProperty(new[] { nameof(DocumentEditViewModel.Issued), "Value" }, nameof(AMDocumentsModel.Issued))]
    public static partial AMDocumentsModel? ToAMDocumentsModel(this DocumentEditViewModel? source);

    [MapProperty(nameof(InvoiceViewModel.Items), nameof(ObjectsToCreateFromInvoice.Items), Use = nameof(MapInvoiceItems))]
    public static partial ObjectsToCreateFromInvoice? ToObjectsToCreateFromInvoice(this InvoiceViewModel? source);

    /// <summary>
    /// A null list gives an empty list, not null. Quantity comes from the "quantity" key and
    /// defaults to 0 when the key is absent. Its text form must parse as an integer: "3" gives 3,
    /// "2.5" throws, and a key that is present with a null value throws on ToString.
    /// </summary>
    private static List<InvoiceItemToCreate> MapInvoiceItems(List<GridDataItem>? items)
    {
        if (items == null)
        {
            return new List<InvoiceItemToCreate>();
        }

        // One bad line, such as a quantity that is not an integer, makes the mapping throw instead
        // of returning an empty list.
        try
        {
            return items.Select(item => new InvoiceItemToCreate
            {
                TemplateId = item.TemplateId,
                Quantity = int.Parse((item.Properties.TryGetValue("quantity", out var quantity) ? quantity : 0).ToString()),
                Properties = ExtractProperties(item.Properties)
            }).ToList();
        }
        catch
        {
            throw;
        }
    }

    /// <summary>
    /// Only keys that parse as positive integers become properties, so "quantity", "0" and "-2" are
    /// skipped. A value is tried as a number first, then as a date, then kept as text, so "42"
    /// always becomes a Number. A null value still adds a property that carries only its Id.
    /// </summary>
    private static List<InvoiceProperty> ExtractProperties(Dictionary<string, object> properties)
    {
        var invoiceProperties = new List<InvoiceProperty>();

        foreach (var property in properties)
        {
            if (int.TryParse(property.Key, out var propertyId) && propertyId > 0)
            {
                var invoiceProperty = new InvoiceProperty
                {
                    Id = propertyId
                };

                // Determine data type and value based on property value
                if (property.Value != null)
                {
                    if (double.TryParse(property.Value.ToString(), out var numberValue))
                    {
                        invoiceProperty.NumberValue = numberValue;
                        invoiceProperty.DataType = Mimerex.API.Common.Model.Database.KindDataType.KindDataTypeIdEnum.Number;
                    }
                    else if (DateTime.TryParse(property.Value.ToString(), out var dateValue))
                    {
                        invoiceProperty.DateValue = dateValue;
                        invoiceProperty.DataType = Mimerex.API.Common.Model.Database.KindDataType.KindDataTypeIdEnum.Date;
                    }
                    else
                    {
                        invoiceProperty.TextValue = property.Value.ToString();
                        invoiceProperty.DataType = Mimerex.API.Common.Model.Database.KindDataType.KindDataTypeIdEnum.Text;
                    }
                }

                invoiceProperties.Add(invoiceProperty);
            }
        }

        return invoiceProperties;
    }
}
