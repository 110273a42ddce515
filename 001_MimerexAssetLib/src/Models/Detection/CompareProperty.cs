using System.Data;
using System.Globalization;
using static Mimerex.API.AM.Model.Kind;
using IDetectionRepository = Mimerex.Asset.Lib.Repository.IDetectionRepository;

namespace Mimerex.Asset.Lib.Models.Detection;

/// <summary>
/// One property the comparers check between the tree and the scan. The scan column is named
/// after the KindCode unless a WMI attribute is given; Load reads the stored property
/// (tblProperty) of one object, UpdateValue writes the scanned value through spUpdatePropertyValue.
/// </summary>
public class CompareProperty
{
    /// <summary>Used when the stored property is read from the database.</summary>
    public CompareProperty()
    {
    }

    public CompareProperty(KindCode kindCode, bool isKey)
    {
        KindCode = kindCode;
        IsKey = isKey;
    }

    public CompareProperty(KindCode kindCode, string wmiAttribute, bool isKey) : this(kindCode, isKey)
    {
        this.wmiAttribute = wmiAttribute;
    }

    private readonly string wmiAttribute;

    public KindCode KindCode { get; set; }

    /// <summary>Key properties decide which stored object a scanned one is.</summary>
    public bool IsKey { get; set; }

    /// <summary>The column of the scan data that holds the property.</summary>
    public string WmiAttribute => wmiAttribute ?? KindCode.ToString();

    public int PropertyId { get; set; }

    public string PropertyName { get; set; }

    public string TreeValue { get; set; }

    /// <summary>The scanned value as text: trimmed, numbers in invariant culture; null when there is none.</summary>
    public string NormalizedWmiValue(DataRow wmiObject)
    {
        return Normalize(wmiObject[WmiAttribute]);
    }

    public bool IsSameValue(DataRow treeObject, DataRow wmiObject)
    {
        return AreSame(treeObject[KindCode.ToString()], wmiObject[WmiAttribute], StringComparison.Ordinal);
    }

    public bool IsKeySameValue(DataRow treeObject, DataRow wmiObject)
    {
        return AreSame(treeObject[KindCode.ToString()], wmiObject[WmiAttribute], StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Reads the object's stored property; false when the object has none of this kind.</summary>
    public bool Load(IDetectionRepository detectionRepository, int nodeId)
    {
        var stored = detectionRepository.LoadObjectProperty(nodeId, KindCode);
        if (stored == null)
            return false;

        PropertyId = stored.PropertyId;
        PropertyName = stored.PropertyName;
        TreeValue = stored.TreeValue;
        return true;
    }

    /// <summary>
    /// Writes the scanned value when it differs from the stored one; for a new object only a
    /// scanned value is written. Returns whether it was written.
    /// </summary>
    public bool UpdateValue(IDetectionRepository detectionRepository, string treeValue, string wmiValue, int personId, bool addObjectIfNotExist = false)
    {
        if (addObjectIfNotExist ? wmiValue == null : AreSame(treeValue, wmiValue, StringComparison.Ordinal))
            return false;

        return detectionRepository.UpdateObjectProperty(PropertyId, wmiValue, personId);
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
