/*
 * An exception type with no message or data of its own; only its type tells a catch block what
 * happened.
 */
using System;

namespace Mimerex.Service.Exceptions
{
    class ResourceNotFoundException : Exception
    {
        public ResourceNotFoundException()
        {
        }
    }
}
