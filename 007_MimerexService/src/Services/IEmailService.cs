/*
 * Recognises auto-reply headers and subjects, and builds a subject from a ticket tag, optional
 * prefix and length limit.
 */
namespace Mimerex.Service.Services;

public interface IEmailService
{
  bool IsAutoReplyHeader(string value);
  bool IsAutoReplySubject(string subject);
  string GetSubject(string subject, string ticketTag, string prefix = "", int maxSubjectLength = 0);
}
