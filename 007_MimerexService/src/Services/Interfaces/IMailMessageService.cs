using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.Common.Email;
using Rebex.Mail;
using Rebex.Net;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Turns Rebex MailMessage objects into MyMailMessageModel.
    /// </summary>
    public interface IMailMessageService
    {
        /// <summary>
        /// Parses an email message into a model containing its key properties.
        /// </summary>
        /// <param name="mailMessage">The email message to parse.</param>
        /// <returns>A model with the message’s sender, recipients, subject, and other details.</returns>
        MyMailMessageModel Get(MailMessage mailMessage);

        /// <summary>
        /// Determines if an email message is an automatic reply based on its headers.
        /// </summary>
        /// <param name="myMailMessage">The email message to check for autoreply status.</param>
        /// <returns>True if the message is an autoreply, false otherwise.</returns>
        bool IsAutoReply(MyMailMessageModel myMailMessage);

        /// <summary>
        /// Loads filtered headers from an email message into the provided model.
        /// </summary>
        /// <param name="message">The email message to read headers from.</param>
        /// <param name="myMailMessage">The model to populate with header data.</param>
        /// <param name="imapHeadersInfo">Optional IMAP header information to supplement the message headers.</param>
        void LoadHeaders(MailMessage message, MyMailMessageModel myMailMessage, ImapMessageInfo? imapHeadersInfo = null);
    }
}
