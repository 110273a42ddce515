using System;

namespace Mimerex.Service.Exceptions
{
  /// <summary>
  /// Signals that a call to the software library web service failed or gave an answer that cannot be read.
  /// </summary>
  internal class SwLibWsException : Exception
  {
    public SwLibWsException(string message)
    : base(message)
    {
    }


    public SwLibWsException(string message, Exception innerException)
    : base(message, innerException)
    {
    }
  }
}
