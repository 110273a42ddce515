using System;
using System.Text;
using Mimerex.API.Utils;

namespace Mimerex.API.AM.Model.CsvImport;

/// <summary>
/// Writes the import output to the console (with colors) and keeps a copy of it.
/// </summary>
public class FormattedTextWriterCmdUtil : IFormattedTextWriter
{
    private readonly StringBuilder content = new StringBuilder();

    public void WriteLine(string value = "")
    {
        Console.WriteLine(value);
        content.AppendLine(value);
    }

    public void SetTextColor(ConsoleColor color)
    {
        Console.ForegroundColor = color;
    }

    public void ResetColor()
    {
        Console.ResetColor();
    }

    public string GetContent()
    {
        return content.ToString();
    }
}
