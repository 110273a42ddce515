
namespace Mimerex.Snmp.Scanner.Providers.Implementation;

/// <summary>
/// Representing system date time.
/// </summary>
public class SystemDateTimeProvider : IDateTimeProvider
{
    /// <summary>
    /// Gets current date time.
    /// </summary>
    public DateTime Now => DateTime.Now;

    /// <summary>
    /// Gets current date without time.
    /// </summary>
    public DateTime Today => DateTime.Today;

    /// <summary>
    /// Get the current date time UTC.
    /// </summary>
    public DateTime UtcNow => DateTime.UtcNow;

    /// <summary>
    /// Get the Min value of date time.
    /// </summary>
    public DateTime MinValue => DateTime.MinValue;
}
