/*
 * Exception type whose three constructors pass any message and inner exception straight to the
 * base Exception.
 */
using System;

namespace Mimerex.Snmp.Scanner.Exceptions
{
    class ScannerSettingsException : Exception
    {
        public ScannerSettingsException()
        {
        }

        public ScannerSettingsException(string message)
            : base(message)
        {
        }

        public ScannerSettingsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
