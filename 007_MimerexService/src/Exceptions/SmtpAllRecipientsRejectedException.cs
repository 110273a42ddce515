/*
 * Internal exception with no members of its own; each of its three constructors passes message and
 * inner exception straight to Exception.
 */
using System;

namespace Mimerex.Service.Exceptions
{
  internal class SmtpAllRecipientsRejectedException : Exception
  {
    public SmtpAllRecipientsRejectedException()
    {
    }


    public SmtpAllRecipientsRejectedException(string message)
    : base(message)
    {
    }


    public SmtpAllRecipientsRejectedException(string message, Exception innerException)
    : base(message, innerException)
    {
    }
  }
}
