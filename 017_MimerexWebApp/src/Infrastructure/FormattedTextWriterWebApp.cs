using System;
using System.IO;
using Mimerex.API.Utils;

namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// The CSV import's report as the web app collects it for its progress page: the lines in
    /// textWriter (a stored printout can be written into it too); colours mean nothing there.
    /// </summary>
    public class FormattedTextWriterWebApp : IFormattedTextWriter
    {
        public readonly StringWriter textWriter = new StringWriter();

        public void WriteLine(string value = "")
        {
            textWriter.WriteLine(value);
        }

        public void SetTextColor(ConsoleColor color)
        {
        }

        public void ResetColor()
        {
        }

        public string GetContent()
        {
            return textWriter.ToString();
        }
    }
}
