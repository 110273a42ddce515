namespace Mimerex.API.AM.Model;

/// <summary>
/// A CSV import column whose property kind is marked unique (tblKind.bolUnique).
/// CsvImporter collects them keyed by the lowercased CSV column name;
/// ObjectPropertyRepository.ViolatesUniqueness checks each against NodeCust.
/// </summary>
public class UniqueField
{
    public UniqueField(int id, string columnName, string csvColumn, int colPos, bool global, int kindDataType)
    {
        Id = id;
        ColumnName = columnName;
        CsvColumn = csvColumn;
        ColPos = colPos;
        Global = global;
        KindDataType = kindDataType;
    }

    /// <summary>Property kind id (tblKind.intKindId).</summary>
    public int Id { get; }

    /// <summary>Column of NodeCust that holds the property value.</summary>
    public string ColumnName { get; }

    /// <summary>Lowercased name of the CSV column.</summary>
    public string CsvColumn { get; }

    /// <summary>Position of the column in the imported table.</summary>
    public int ColPos { get; }

    /// <summary>tblKind.bolGlobalScope: unique across all classes, not only within the object's class.</summary>
    public bool Global { get; }

    /// <summary>Kind data type id (as CsvHelpers.ConvertFromCsv expects it).</summary>
    public int KindDataType { get; }
}
