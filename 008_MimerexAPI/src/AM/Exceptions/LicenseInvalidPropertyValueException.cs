using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A license value that breaks a license rule; Property names which rule.
/// </summary>
public class LicenseInvalidPropertyValueException : LicenseException
{
    /// <summary>The license rule a value breaks.</summary>
    public enum LicenseProperty
    {
        LicenseName,
        LicenseCountAssigned,
        AvailableLicensesExceeded,
        ExpireBeforeValid,
        LicenseTypeAndQuantityUnitCombination,
        QuantityUnitAndObjectTypeCombination,
        PerProcessorAssigned,
        PerUserAssigned,
    }

    public LicenseInvalidPropertyValueException(string message, LicenseProperty property) : base(message)
    {
        Property = property;
    }

    public LicenseProperty Property { get; }
}
