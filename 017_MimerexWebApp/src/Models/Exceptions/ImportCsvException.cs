namespace Mimerex.WebApp.Models.Exceptions;

/// <summary>
/// A CSV import can't go on (its cached model is gone); the message says what the user should do.
/// </summary>
public class ImportCsvException : Exception
{
    public ImportCsvException(string message) : base(message)
    {
    }
}
