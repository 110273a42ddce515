using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;

namespace Mimerex.Service.Utils
{
    /// <summary>
    /// String helpers for received mail: header lengths, address lists and the ticket tag in the
    /// subject.
    /// </summary>
    public static class MessageHelper
    {
        /// <summary>
        /// Reply and forward prefixes, repeated or not ("Re: Fw: ", "AW: ", "RE[2]: ").
        /// </summary>
        private static readonly Regex ReplyForwardPrefix = new(@"^\s*((re|fw|fwd|aw|wg|odp)(\[\d+\])?\s*:\s*)+", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// The value cut to 254 characters (the length of the nvarchar(254) columns); null stays null.
        /// </summary>
        public static string TruncateString254(string value)
        {
            return value?.Truncate(254);
        }

        /// <summary>
        /// The addresses joined by "; ", or an empty string for none.
        /// </summary>
        public static string GetAddressList(MailAddressCollection addresses)
        {
            if (addresses == null)
                return string.Empty;

            return string.Join("; ", addresses.Select(a => a.Address));
        }

        public static string RemoveTicketMessageTagAtTheEnd(string subject, string messageTag)
        {
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(messageTag))
                return subject;

            var trimmed = subject.TrimEnd();
            return trimmed.EndsWith(messageTag, StringComparison.OrdinalIgnoreCase)
                ? trimmed.Substring(0, trimmed.Length - messageTag.Length).TrimEnd()
                : subject;
        }

        public static string RemoveTicketMessageTagAtStart(string subject, string messageTag)
        {
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(messageTag))
                return subject;

            var trimmed = subject.TrimStart();
            return trimmed.StartsWith(messageTag, StringComparison.OrdinalIgnoreCase)
                ? trimmed.Substring(messageTag.Length).TrimStart()
                : subject;
        }

        /// <summary>
        /// The subject without the reply and forward prefixes at its start.
        /// </summary>
        public static string TrimLeft_Re_Fw(this string subject)
        {
            if (string.IsNullOrEmpty(subject))
                return subject;

            return ReplyForwardPrefix.Replace(subject, string.Empty);
        }
    }
}
