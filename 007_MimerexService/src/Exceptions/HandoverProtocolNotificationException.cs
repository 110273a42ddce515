using System;

namespace Mimerex.Service.Exceptions
{
  /// <summary>
  /// Signals that the handover protocol notifications task cannot be planned.
  /// </summary>
  internal class HandoverProtocolNotificationException : Exception
  {
    public HandoverProtocolNotificationException(string message)
    : base(message)
    {
    }


    public HandoverProtocolNotificationException(string message, Exception innerException)
    : base(message, innerException)
    {
    }
  }
}
