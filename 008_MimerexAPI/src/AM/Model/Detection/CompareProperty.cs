using System;
using System.Data;
using System.Globalization;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Detection;

/// <summary>
/// One property compared between the objects stored in the tree and a hardware scan. Both data
/// tables name the property's column after its KindCode; DbColumnName is its NodeCust column.
/// Load reads the stored property of one object, UpdateValue writes a scanned value and logs the
/// change.
/// </summary>
public class CompareProperty
{
    /// <summary>Used when the stored property is read from the database.</summary>
    public CompareProperty()
    {
    }

    public CompareProperty(Kind.KindCode kindCode, bool isKey, string dbColumnName, KindDataType.KindDataTypeIdEnum dbColumnType)
    {
        KindCode = kindCode;
        IsKey = isKey;
        DbColumnName = dbColumnName;
        DbColumnType = dbColumnType;
    }

    public Kind.KindCode KindCode { get; set; }

    /// <summary>Key properties decide which stored object a scanned one is.</summary>
    public bool IsKey { get; set; }

    public string DbColumnName { get; set; }

    public KindDataType.KindDataTypeIdEnum DbColumnType { get; set; }

    /// <summary>The column of the scan data that holds the property.</summary>
    public string WmiAttribute => KindCode.ToString();

    public int KindId { get; set; }

    public string PropertyName { get; set; }

    public object TreeValue { get; set; }

    /// <summary>
    /// The scanned value as text: trimmed, numbers in invariant culture; null when there is none.
    /// </summary>
    public string NormalizedWmiValue(DataRow wmiObject)
    {
        return Normalize(wmiObject[WmiAttribute]);
    }

    /// <summary>
    /// Whether the stored and the scanned value are the same (numbers compared as numbers, texts
    /// exactly; a missing value equals an empty one).
    /// </summary>
    public bool IsSameValue(DataRow treeObject, DataRow wmiObject)
    {
        return AreSame(treeObject[WmiAttribute], wmiObject[WmiAttribute], StringComparison.Ordinal);
    }

    /// <summary>
    /// Like IsSameValue, but texts are compared without regard to case.
    /// </summary>
    public bool IsKeySameValue(DataRow treeObject, DataRow wmiObject)
    {
        return AreSame(treeObject[WmiAttribute], wmiObject[WmiAttribute], StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Reads the object's stored property (kind id, name, value); false when the object's class
    /// has no such property.
    /// </summary>
    public bool Load(IDetectionRepository detectionRepository, int nodeId)
    {
        var stored = detectionRepository.LoadObjectProperty(nodeId, KindCode, DbColumnName);
        if (stored == null)
            return false;

        KindId = stored.KindId;
        PropertyName = stored.PropertyName;
        TreeValue = stored.TreeValue;
        return true;
    }

    /// <summary>
    /// Writes the scanned value of the property's data type (logged first, so the log keeps the
    /// old value). Nothing is written when the value is unchanged, or when a new object has no
    /// value for it. Returns whether it was written.
    /// </summary>
    public bool UpdateValue(IObjectPropertyRepository objectPropertyRepository, int nodeId, object treeValue, string wmiValueString, DateTime? wmiValueDate, double? wmiValueDouble, int? wmiValueInt, int personId, bool isAddNewObject)
    {
        object newValue = DbColumnType switch
        {
            KindDataType.KindDataTypeIdEnum.Date => wmiValueDate,
            KindDataType.KindDataTypeIdEnum.Float => wmiValueDouble,
            KindDataType.KindDataTypeIdEnum.User => wmiValueInt,
            _ => wmiValueString,
        };

        if (isAddNewObject ? newValue == null : AreSame(treeValue, newValue, StringComparison.Ordinal))
            return false;

        var property = new Property
        {
            ObjectId = nodeId,
            KindId = KindId,
            KindCode = KindCode,
            Name = PropertyName,
            ColumnName = DbColumnName,
            KindDataType = (Kind.DataType)(int)DbColumnType,
            Value = newValue,
        };

        objectPropertyRepository.LogChange(property, personId);
        objectPropertyRepository.Update(property);
        return true;
    }

    private static bool AreSame(object first, object second, StringComparison comparison)
    {
        var a = Normalize(first) ?? string.Empty;
        var b = Normalize(second) ?? string.Empty;

        if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out var x)
            && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out var y))
            return x == y;

        return string.Equals(a, b, comparison);
    }

    private static string Normalize(object value)
    {
        return value switch
        {
            null => null,
            DBNull => null,
            string s => s.Trim(),
            DateTime d => d.ToString("s", CultureInfo.InvariantCulture),
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value.ToString()?.Trim(),
        };
    }
}
