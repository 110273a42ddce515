namespace Mimerex.API.Common.Model;

/// <summary>
/// The ways of sending mail (tSmtp.SendEmailMethodTypeId), numbered as the settings page offers
/// them: 1 and 2 OAuth (Graph API, SMTP), 3 login and password, 4 integrated authentication.
/// </summary>
public static class SendEmailMethodTypes
{
    public const int ExchangeOnlineNew = 1;
    public const int ExchangeOnlineSmtp = 2;
    public const int SmtpBasicAuthentication = 3;
    public const int SmtpIntegratedAuthentication = 4;
}
