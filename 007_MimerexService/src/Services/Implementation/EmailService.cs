/*
 * Delegates checks on automatic-reply email headers and subjects, and the building of ticket
 * subjects, to the static Message helpers.
 */
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    public class EmailService : ServiceBase, IEmailService
    {
        public EmailService(ILogger<EmailService> logger) : base(logger) { }

        /// <inheritdoc />
        public bool IsAutoReplyHeader(string value)
        {
            // The inspected header value is written to the trace log, so it shows up whenever
            // trace logging is enabled.
            logger.LogTrace("{value}", value);
            return Mimerex.API.SD.Message.IsAutoReplyHeader(value);
        }

        /// <inheritdoc />
        public bool IsAutoReplySubject(string subject)
        {
            logger.LogTrace("{subject}", subject);
            return Mimerex.API.SD.Message.IsAutoReplySubject(subject);
        }

        /// <inheritdoc />
        public string GetSubject(string subject, string ticketTag, string prefix = "", int maxSubjectLength = 0)
        {
            // The defaults, an empty prefix and a maxSubjectLength of 0, are passed through
            // unchanged to Message.GetSubject.
            return Mimerex.API.SD.Message.GetSubject(subject, ticketTag, prefix, maxSubjectLength);
        }
    }
}
