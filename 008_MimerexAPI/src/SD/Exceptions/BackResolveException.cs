/*
 * An Exception subclass that adds no data, declared in a block-scoped namespace; its constructors
 * only forward a message and an inner exception to the base.
 */
using System;

namespace Mimerex.API.SD.Exceptions
{
    public class BackResolveException : Exception
    {
        public BackResolveException() { }
        public BackResolveException(string message) : base(message) { }
        public BackResolveException(string message, Exception inner) : base(message, inner) { }
    }
}
