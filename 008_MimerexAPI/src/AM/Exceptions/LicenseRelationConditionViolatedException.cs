using System;

namespace Mimerex.API.AM.Exceptions;

/// <summary>
/// A license relation breaks a condition of the license.
/// </summary>
public class LicenseRelationConditionViolatedException : LicenseException
{
    public LicenseRelationConditionViolatedException() { }

    public LicenseRelationConditionViolatedException(string message) : base(message) { }

    public LicenseRelationConditionViolatedException(string message, Exception innerException) : base(message, innerException) { }
}
