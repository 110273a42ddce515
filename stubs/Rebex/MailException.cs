// A replacement for the Rebex mail libraries, written for this project: the error 007's IMAP reader
// catches when a message cannot be read as a mail message (it then keeps the raw message as an
// attachment). The stub's MimeException, thrown on a message or address that cannot be read, is one.
using System;

namespace Rebex.Mail
{
    public class MailException : Exception
    {
        public MailException(string message) : base(message) { }
        public MailException(string message, Exception inner) : base(message, inner) { }
    }
}
