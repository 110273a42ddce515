namespace Mimerex.API.Utils;

/// <summary>
/// Console-style writer whose output stays readable afterwards through GetContent.
/// </summary>
public interface IFormattedTextWriter
{
    /// <summary>Writes the specified string value to the current text stream, followed by the current newline sequence.</summary>
    void WriteLine(string value = "");

    /// <summary>Sets the foreground (font) color of the console text.</summary>
    void SetTextColor(ConsoleColor color);

    /// <summary>Resets the foreground and background colors to their defaults.</summary>
    void ResetColor();

    /// <summary>Returns the full content of the output.</summary>
    string GetContent();
}
