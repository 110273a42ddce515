/*
 * Internal exception adding no members; its three constructors forward an optional message and
 * inner exception to Exception.
 */
using System;

namespace Mimerex.Service.Exceptions
{
  internal class MissingSenderException : Exception
  {
    public MissingSenderException()
    {
    }


    public MissingSenderException(string message)
    : base(message)
    {
    }


    public MissingSenderException(string message, Exception innerException)
    : base(message, innerException)
    {
    }
  }
}
