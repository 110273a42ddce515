/*
 * Defines an ApplicationException subtype with the three common constructors, for CSV reader
 * failures.
 */
using System;

namespace Mimerex.API.Utils
{
    [Serializable]
    public class CsvReaderException : ApplicationException
    {
        public CsvReaderException(string message) : base(message) { }

        public CsvReaderException() { }

        public CsvReaderException(string message, Exception innerException) : base(message, innerException) { }
    }
}
