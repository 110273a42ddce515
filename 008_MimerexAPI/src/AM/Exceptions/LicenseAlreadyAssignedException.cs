using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The license is already assigned to the object.
/// </summary>
public class LicenseAlreadyAssignedException : LicenseException
{
    public LicenseAlreadyAssignedException() { }

    public LicenseAlreadyAssignedException(string message) : base(message) { }

    public LicenseAlreadyAssignedException(string message, Exception innerException) : base(message, innerException) { }
}
