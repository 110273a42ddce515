using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// No license has the given id.
/// </summary>
public class LicenseNotFoundException : LicenseException
{
    public LicenseNotFoundException() { }

    public LicenseNotFoundException(string message) : base(message) { }

    public LicenseNotFoundException(string message, Exception innerException) : base(message, innerException) { }
}
