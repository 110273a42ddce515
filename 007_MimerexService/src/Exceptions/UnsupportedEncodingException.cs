/*
 * Internal exception deriving from System.Exception with no added members; the three constructors
 * hand message and inner exception to the base.
 */
using System;

namespace Mimerex.Service.Exceptions
{
  internal class UnsupportedEncodingException : System.Exception
  {
    public UnsupportedEncodingException()
    {
    }


    public UnsupportedEncodingException(string message)
    : base(message)
    {
    }


    public UnsupportedEncodingException(string message, Exception innerException)
    : base(message, innerException)
    {
    }
  }
}
