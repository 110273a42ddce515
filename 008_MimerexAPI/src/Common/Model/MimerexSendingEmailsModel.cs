/*
 * Pairs an SmtpClient with a numeric send-method type id.
 */
using System.Net.Mail;

namespace Mimerex.API.Common.Model;

public class MimerexSendingEmailsModel
{
  public SmtpClient SmtpClient { get; set; }
  public int SendEmailMethodTypeId { get; set; }
}
