using System.IO;
using Mimerex.API.Utils;

namespace Mimerex.RestApi.Infrastructure
{
    /// <summary>
    /// The CSV import's report as the REST API collects it: the lines in Writer, for the answer to
    /// the call; colours mean nothing in a text answer.
    /// </summary>
    public class FormattedTextWriterRestApi : IFormattedTextWriter
    {
        public StringWriter Writer { get; } = new StringWriter();

        public void WriteLine(string value = "")
        {
            Writer.WriteLine(value);
        }

        public void SetTextColor(ConsoleColor color)
        {
        }

        public void ResetColor()
        {
        }

        public string GetContent()
        {
            return Writer.ToString();
        }
    }
}
