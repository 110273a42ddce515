/*
 * An internal Exception subclass, so only code in the same assembly can throw or catch it by type;
 * its constructors forward a message and an inner exception.
 */
using System;

namespace Mimerex.API.SD.Exceptions
{
    internal class TicketPlanningException : Exception
    {
        public TicketPlanningException() { }
        public TicketPlanningException(string message) : base(message) { }
        public TicketPlanningException(string message, Exception innerException) : base(message, innerException) { }
    }
}
