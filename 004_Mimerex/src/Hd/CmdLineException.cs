/*
 * Declares an exception type whose constructors only forward a message, an inner exception or
 * serialized data to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace Mimerex.Hd
{
    public class CmdLineException : Exception
    {
        /// <summary>
        /// Used when deserializing; the base constructor restores the stored state.
        /// </summary>
        public CmdLineException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public CmdLineException(string message, Exception innerException) : base(message, innerException) { }
        public CmdLineException(string message) : base(message) { }
        public CmdLineException() { }
    }
}
