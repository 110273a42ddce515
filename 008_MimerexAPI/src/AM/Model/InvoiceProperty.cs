using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model;

/// <summary>
/// A property (tblKind) of an object template that an invoice line fills: its value is held in
/// the slot of its data type (TextValue, NumberValue or DateValue); Value is the raw value of a
/// model answer. A property that a numeric sequence fills is marked IsSequence.
/// </summary>
public class InvoiceProperty
{
    public int Id { get; set; }

    public string PropertyName { get; set; }

    public string ColumnName { get; set; }

    public KindDataType.KindDataTypeIdEnum DataType { get; set; }

    public bool IsSequence { get; set; }

    public string TextValue { get; set; }

    public double? NumberValue { get; set; }

    public DateTime? DateValue { get; set; }

    public string Value { get; set; }

    /// <summary>
    /// The value of the slot of its data type as text, in the form CsvHelpers.ConvertFromCsv reads
    /// (numbers with a '.' separator, dates in the current culture); null when the slot is empty.
    /// </summary>
    public string GetValue()
    {
        return DataType switch
        {
            KindDataType.KindDataTypeIdEnum.Float => NumberValue?.ToString(System.Globalization.CultureInfo.InvariantCulture),
            KindDataType.KindDataTypeIdEnum.Date => DateValue?.ToString(),
            _ => TextValue
        };
    }
}
