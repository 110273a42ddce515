using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Mimerex.API.Utils
{
    /// <summary>
    /// Reads CSV records one at a time (CSV import, its preview check, the M365 product list).
    /// Fields are split by <see cref="Separator"/>; a field in double quotes may contain the
    /// separator, line breaks and doubled quotes ("" for "). Disposing the reader closes the stream.
    /// </summary>
    public sealed class CsvReader : IDisposable
    {
        private readonly TextReader reader;

        public CsvReader(Stream stream, Encoding encoding)
        {
            ArgumentNullException.ThrowIfNull(stream);
            // A byte order mark, when present, wins over the given encoding.
            reader = new StreamReader(stream, encoding ?? Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
        }

        /// <summary>Field separator; "," unless set. "\t" (backslash t) also means a tab.</summary>
        public string Separator { get; set; } = ",";

        /// <summary>
        /// The next record's fields, an empty array for a blank line, or null at the end of the
        /// input. Throws <see cref="CsvReaderException"/> when the input ends inside a quoted field.
        /// </summary>
        public string[] GetCsvLine()
        {
            var line = reader.ReadLine();
            if (line == null)
                return null;
            if (line.Length == 0)
                return Array.Empty<string>();

            var separator = string.IsNullOrEmpty(Separator) ? "," : Separator == "\\t" ? "\t" : Separator;
            var fields = new List<string>();
            var field = new StringBuilder();
            var inQuotes = false;
            var atFieldStart = true;
            var i = 0;

            while (true)
            {
                if (i >= line.Length)
                {
                    if (!inQuotes)
                        break;

                    // A quoted field goes on on the next line.
                    line = reader.ReadLine();
                    if (line == null)
                        throw new CsvReaderException("The CSV input ends inside a quoted field.");
                    field.Append('\n');
                    i = 0;
                    continue;
                }

                var c = line[i];
                if (inQuotes)
                {
                    if (c == '"')
                    {
                        if (i + 1 < line.Length && line[i + 1] == '"')
                        {
                            field.Append('"');
                            i += 2;
                            continue;
                        }
                        inQuotes = false;
                        i++;
                        continue;
                    }
                    field.Append(c);
                    i++;
                    continue;
                }

                if (string.CompareOrdinal(line, i, separator, 0, separator.Length) == 0)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                    atFieldStart = true;
                    i += separator.Length;
                    continue;
                }

                if (c == '"' && atFieldStart)
                {
                    inQuotes = true;
                    atFieldStart = false;
                    i++;
                    continue;
                }

                // Text after a closing quote, or quotes inside an unquoted field, are kept as they are.
                field.Append(c);
                atFieldStart = false;
                i++;
            }

            fields.Add(field.ToString());
            return fields.ToArray();
        }

        public void Dispose()
        {
            reader.Dispose();
        }
    }
}
