/*
 * Turns a Roslyn Diagnostic into a plain record of position, message text, full text and severity.
 */
using Microsoft.CodeAnalysis;
using Rebex.Mail;

namespace Mimerex.Apps.Model
{
    public class CompilationModel
    {
        public int Row { get; set; }
        public int Column { get; set; }
        public string? Text { get; set; }
        public string? FullText { get; set; }
        public DiagnosticSeverity Severity { get; set; }
    }

    public static class DiagnosticExtensions
    {
        public static CompilationModel ToCompilation(this Diagnostic diag)
        {
            // Roslyn line positions are zero-based, so Row and Column each get 1 added. A
            // diagnostic at the very first character of a file becomes row 1, column 1.
            return new CompilationModel() {
                FullText = diag.ToString(),
                Row = diag.Location.GetLineSpan().StartLinePosition.Line + 1,
                Text = diag.GetMessage(null),
                Column = diag.Location.GetLineSpan().StartLinePosition.Character + 1,
                Severity = diag.Severity
            };
        }
    }
}
