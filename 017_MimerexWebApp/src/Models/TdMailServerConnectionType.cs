using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// The ids of the MailServerConnectionType rows, as plain ints for the section's
    /// MailServerConnectionTypeId: ElectronicMail is the Exchange server with basic sign-in,
    /// Microsoft_Graph_Api the Exchange Online one with OAuth.
    /// </summary>
    public static class TdMailServerConnectionType
    {
        public const int None = (int)MailServerConnectionType.MailServerConnectionTypeId.None;
        public const int MicrosoftGraphApi = (int)MailServerConnectionType.MailServerConnectionTypeId.MicrosoftGraphApi;
        public const int ElectronicMail = (int)MailServerConnectionType.MailServerConnectionTypeId.ExchangeServerBasic;
        public const int ImapServer = (int)MailServerConnectionType.MailServerConnectionTypeId.Imap;
        public const int Microsoft_Graph_Api = (int)MailServerConnectionType.MailServerConnectionTypeId.ExchangeOnlineOauth;
    }
}
