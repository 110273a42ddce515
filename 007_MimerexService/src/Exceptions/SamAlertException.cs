using System;

namespace Mimerex.Service.Exceptions
{
  /// <summary>
  /// Signals that the SAM alerts task cannot be planned.
  /// </summary>
  internal class SamAlertException : Exception
  {
    public SamAlertException(string message)
    : base(message)
    {
    }


    public SamAlertException(string message, Exception innerException)
    : base(message, innerException)
    {
    }
  }
}
