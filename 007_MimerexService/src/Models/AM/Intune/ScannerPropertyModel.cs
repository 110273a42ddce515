using static Mimerex.API.AM.Model.Kind;

namespace Mimerex.Service.Models.AM.Intune;

/// <summary>
/// Záznam o vlastnosti skeneru
/// </summary>
public class ScannerPropertyModel
{
    /// <summary>
    /// Chování pro načítání Intune vlastností
    /// </summary>
    [Flags]
    public enum Behavior
    {
        /// <summary>
        /// Values are single bits, so they combine with bitwise OR; IsLocking | TrimValue |
        /// AlwaysUpdate equals 7.
        /// </summary>
        None = 0,
        /// <summary>
        /// Tato vlastnost brání aktualizaci
        /// </summary>
        IsLocking = 1,
        /// <summary>
        /// Hodnota má být oříznuta při vstupu do databáze
        /// </summary>
        TrimValue = 0b10,
        /// <summary>
        /// Hodnota má být aktualizována při scanu, pokud je null nebo prázdný
        /// </summary>
        AlwaysUpdate = 0b100,
    }

    /// <summary>
    /// Název atributu v Intune
    /// </summary>
    public string? IntuneAttrName { get; set; }

    /// <summary>
    /// Kód atributu v Mimerex
    /// </summary>
    public KindCode AmKindCode { get; set; }

    /// <summary>
    /// Naměřená hodnota určitého Kind klíče
    /// </summary>
    /// <remarks>
    /// Primárně string, specialita je int64 a v případě date time je to citlivé na formátování
    /// </remarks>
    public object? Value { get; private set; }

    /// <summary>
    /// Prop. chování
    /// </summary>
    public Behavior Flags { get; private set; }

    /// <summary>
    /// Vrací naformátovanou hodnotu, datum ve specifickém formátu, jinak ToString()
    /// </summary>
    public override string ToString()
    {
        if (Value == null)
        {
            return "null";
        }
        else if (Value.GetType() == typeof(DateTime))
        {
            // A literal Z is appended with no conversion, so the value is taken to be UTC already.
            // HH gives 24-hour time.
            return ((DateTime)Value).ToString("yyyy-MM-ddTHH:mm:ssZ");
        }
        else
        {
            return Value.ToString() ?? "";
        }
    }

    /// <summary>
    /// Cislo pro Intune v byte pro Ram a HDD (Total HDD)
    /// </summary>
    private double? calcCoefficient { get; set; }

    public ScannerPropertyModel(string intuneAttrName, KindCode kindCode, Behavior flags)
    {
        IntuneAttrName = intuneAttrName;
        AmKindCode = kindCode;
        Flags = flags;
    }

    public ScannerPropertyModel(string intuneAttrName, KindCode kindCode)
    {
        IntuneAttrName = intuneAttrName;
        AmKindCode = kindCode;
        Flags = Behavior.None;
    }


    /// <summary>
    /// Properties that are scaled always get Behavior.None, so a scaled property cannot also be
    /// locking, trimmed or always updated.
    /// </summary>
    public ScannerPropertyModel(string intuneAttrName, KindCode kindCode, double? calcCoefficient)
    {
        IntuneAttrName = intuneAttrName;
        AmKindCode = kindCode;
        this.calcCoefficient = calcCoefficient;
        Flags = Behavior.None;
    }

    /// <summary>
    /// Copies the name, kind and flags from a template entry and stores the measured value. The
    /// first matching rule applies: coefficient, then LastCheckIn, then the raw value. For
    /// LastCheckIn the value must be a DateTime or null, otherwise the cast throws.
    /// </summary>
    public ScannerPropertyModel(ScannerPropertyModel prop, object? value)
    {
        IntuneAttrName = prop.IntuneAttrName;
        AmKindCode = prop.AmKindCode;
        this.calcCoefficient = prop.calcCoefficient;
        // The value must be a boxed long; null or any other type becomes 0. Truncation drops the
        // fraction, so 1.9 GiB is stored as 1.
        if (calcCoefficient != null)
        {
            // prepocet na GB nebo MB
            Value = Math.Truncate(((value as long?) ?? 0) * calcCoefficient.Value);
        }
        else if (AmKindCode == KindCode.IntuneLastCheckIn)
        {
            // datum a cas ve formatu yyyy-MM-ddTHH:mm:ssZ
            Value = ((DateTime?)value)?.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }
        else
        {
            Value = value;
        }
        Flags = prop.Flags;
    }
}
