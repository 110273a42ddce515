/*
 * Reports the outgoing email setup: the sending model, whether sending is configured for an
 * optional tSmtp, and the message type.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ISmtpService
{

    MimerexSendingEmailsModel GetMimerexSendingEmailsModel();

    bool IsSendingEmailsConfigured(tSmtp smtp = null);

    string GetSendingMessageType();

}
