/*
 * Writes semicolon-separated text to a file or a memory stream. WriteHeaders fixes the column
 * count once. WriteCells and WriteRows then write only rows that have exactly that many cells,
 * quoting and escaping each cell where needed.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

namespace Mimerex.Global
{
    public class CsvWriter : StreamWriter
    {
        const char Separator = ';';

        public int HdrCnt { get; private set; } = 0;

        public CsvWriter(string path) : base(path, false, Encoding.Default) { }

        public CsvWriter(string path, Encoding encoding) : base(path, false, encoding) { }

        public CsvWriter(MemoryStream ms) : base(ms, Encoding.Default) { }

        public CsvWriter(MemoryStream ms, Encoding encoding) : base(ms, encoding) { }

        public void WriteHeaders(List<string> headers)
        {
            // Only the first call with a non-empty list sets the header count, and later calls are
            // ignored. An empty list leaves the count at zero, so a later call can still set it.
            if (HdrCnt > 0)
                return;
            HdrCnt = headers.Count;
            if (HdrCnt == 0)
                return;
            WriteCells(headers);
        }

        public void WriteRows(List<List<string>> rows)
        {
            foreach (var row in rows)
                WriteCells(row);
        }

        public void WriteCells(List<string> cells)
        {
            // A row whose cell count differs from the header count is dropped without error, so
            // before WriteHeaders every non-empty row is dropped.
            if (cells.Count != HdrCnt)
                return;
            string line = "";
            foreach (var cell in cells)
                line += string.Format("{0}{1}", prepareCell(cell), Separator);
            // Removes the separator that was appended after the last cell.
            line = line.Substring(0, line.Length - 1);
            WriteLine(line);
        }

        public override void WriteLine(string line)
        {
            base.WriteLine(line);
        }

        private string prepareCell(string str)
        {
            string ret = str;
            // Quotes are doubled first, and the cell is then wrapped in quotes if it holds a
            // quote, the separator or a newline. For example, a"b becomes "a""b".
            if (str.Contains("\""))
                ret = ret.Replace("\"", "\"\"");
            if (str.Contains("\"") || str.Contains(Separator.ToString()) || str.Contains("\n"))
                ret = string.Format("\"{0}\"", ret);
            // A cell holding CRLF also holds a newline, so it is already quoted by this point, and
            // the CRLF is reduced to LF inside the quotes.
            if (str.Contains("\r\n"))
                ret = ret.Replace("\r\n", "\n");
            return ret;
        }
    }
}
