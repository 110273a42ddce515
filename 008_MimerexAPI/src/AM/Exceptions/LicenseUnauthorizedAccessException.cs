using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// The person has no right to manage the license.
/// </summary>
public class LicenseUnauthorizedAccessException : LicenseException
{
    public LicenseUnauthorizedAccessException() { }

    public LicenseUnauthorizedAccessException(string message) : base(message) { }

    public LicenseUnauthorizedAccessException(string message, Exception innerException) : base(message, innerException) { }
}
