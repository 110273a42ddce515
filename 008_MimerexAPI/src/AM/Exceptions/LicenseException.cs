using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A software license operation refused by a license rule; the web app catches the License*
/// exceptions through it.
/// </summary>
public class LicenseException : Exception
{
    public LicenseException() { }

    public LicenseException(string message) : base(message) { }

    public LicenseException(string message, Exception innerException) : base(message, innerException) { }
}
