/*
 * Reads unseen mail from a section's IMAP inbox with Rebex and turns each message into a
 * MyMailMessageModel. GetClientForSectionAsync connects and logs in. ReadMails then peeks at every
 * unseen message, builds the model through DecryptMessage, SetRecipients and SetBody, and falls
 * back to attaching the raw MIME message when Rebex cannot parse it. Messages stay unseen until
 * UpdateProcessedMail flags them Seen and, if the section asks for it, deletes them. The
 * caller-owned failedMails dictionary counts read failures per IMAP unique id across calls, and
 * ReadMails skips any id listed there.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Utils;
using Mimerex.Service.Exceptions;
using Mimerex.Service.Infrastructure.EmailClient;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Services.Interfaces;
using Mimerex.Service.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Rebex;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Attachment = System.Net.Mail.Attachment;
using MailAddress = System.Net.Mail.MailAddress;
using MimeMessage = Rebex.Mime.MimeMessage;

namespace Mimerex.Service.Services;

internal class ImapReaderService : ServiceBase, IMailReaderService
{
    private readonly IConfiguration configuration;
    private readonly ITenantDiagnosticsLogService tenantDiagnosticsLogService;
    private readonly IMailMessageService mailMessageService;
    private readonly Mimerex.API.SD.Service.Interfaces.IEmailService emailService;

    public ImapReaderService(
        ILogger<ImapReaderService> logger,
        IConfiguration configuration,
        ITenantDiagnosticsLogService tenantDiagnosticsLogService,
        IMailMessageService mailMessageService,
        Mimerex.API.SD.Service.Interfaces.IEmailService emailService)
        : base(logger)
    {
        this.configuration = configuration;
        this.tenantDiagnosticsLogService = tenantDiagnosticsLogService;
        this.mailMessageService = mailMessageService;
        this.emailService = emailService;
    }

    #region IMailReaderService

    /// <inheritdoc/>
    public Task<IEmailClient> GetClientForSectionAsync(tHdSection section, CancellationToken cancellationToken)
    {
        logger.LogTrace("");
        ImapClient client = new();

        try
        {
            logger.LogInformation("IMAP Login to: {Server}:{Port}", section.sHdSectionImapServer, section.ImapPort);

            // log events and actions also to log file
            Rebex.LogLevel logLevel = CustomRebexLogWriter.GetRebexLogLevel(configuration.GetValue<bool>("TraceRebex"), logger);
            client.LogWriter = new CustomRebexLogWriter(logLevel);

            // set proxy server to client if needed
            RebexHelper.UseSystemProxy(client, section.sHdSectionImapServer, configuration.GetValue<bool>("DontUseSystemProxy"));

            // ignore server certificate revocation check failure
            RebexHelper.SetupServerCertificateRevocation(client.Settings, configuration.GetValue<bool>("SkipCertRevocationCheck"));

            // login
            Login(client, section);
        }
        catch (Exception ex)
        {
            ex.Data.Add("Mode", "IMAP");
            LogHelper.FetchSectionInfoIntoException(section, ex);
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while creating and authenticating the email client.");
        }

        return Task.FromResult<IEmailClient>(client);
    }

    /// <summary>
    /// With SSL on, the first attempt uses implicit TLS, which defaults to port 993. If that fails,
    /// the second attempt uses STARTTLS, which defaults to port 143. When ImapPort is set, both
    /// attempts use that same port. Without SSL the connection is unencrypted and also defaults to
    /// 143.
    /// </summary>
    private static void Login(Imap client, tHdSection section)
    {
        if (section.bHdSectionImapSsl == true)
        {
            try
            {
                client.Connect(section.sHdSectionImapServer, section.ImapPort ?? 993, SslMode.Implicit);
            }
            catch
            {
                // maybe STARTTLS
                client.Connect(section.sHdSectionImapServer, section.ImapPort ?? 143, SslMode.Explicit);
            }
        }
        else
        {
            client.Connect(section.sHdSectionImapServer, section.ImapPort ?? 143, SslMode.None);
        }

        client.Login(section.sHdSectionMailboxLogin, section.sHdSectionMailboxPassword);
    }

    /// <inheritdoc/>
    public IDictionary<MailIdentifierModel, MyMailMessageModel> ReadMails(IEmailClient client, tHdSection section, IDictionary<string, int> failedMails, CancellationToken cancellationToken)
    {
        logger.LogTrace("");

        // Only an ImapClient is accepted; any other IEmailClient is rejected with an
        // ArgumentNullException.
        ImapClient imapClient = client as ImapClient ?? throw new ArgumentNullException(nameof(client));

        imapClient.Settings.UsePeekForGetMessage = true; // do not mark message as seen

        // get all unseen messages
        logger.LogInformation("Selecting INBOX folder.");

        imapClient.SelectFolder("Inbox");
        logger.LogInformation("Searching unseen mails.");

        // Unseen means the Seen flag is absent. Peek mode keeps later fetches from setting that
        // flag, so an unprocessed message is found again on the next call.
        var messagesInfo = imapClient.Search(ImapSearchParameter.HasFlagsNoneOf(ImapMessageFlags.Seen));

        logger.LogInformation("Unseen mails found: {Count}.", messagesInfo.Count);

        Dictionary<MailIdentifierModel, MyMailMessageModel> oMailMessages = [];

        foreach (ImapMessageInfo info in messagesInfo)
        {
            // Cancellation stops the loop early, and messages read before it are still returned.
            if (cancellationToken.IsCancellationRequested)
            {
                break;
            }

            // skip bad emails
            if (failedMails.ContainsKey(info.UniqueId))
            {
                continue;
            }

            ImapMessageInfo? imapMessageInfo = null;
            MyMailMessageModel oMailMessage;
            try
            {
                try
                {
                    // The structure fetch is kept apart from the envelope and full-header fetch.
                    // DecryptMessage and SetBody use it for the signed/encrypted state and the
                    // attachment parts.
                    imapMessageInfo = imapClient.GetMessageInfo(info.UniqueId, ImapListFields.MessageStructure);
                    ImapMessageInfo mailMessageInfo = imapClient.GetMessageInfo(info.UniqueId, ImapListFields.Envelope | ImapListFields.FullHeaders);
                    logger.LogInformation("Mail header.");

                    foreach (MimeHeader header in mailMessageInfo.Headers)
                    {
                        logger.LogInformation("Header item: {Name}, value: {Value}", header.Name, header.Value);

                        // A UTF-7 Content-Type aborts this message before its body is downloaded.
                        // The outer handler marks it processed so it is not fetched again.
                        if (header.Name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)
                            && header.Raw.Contains("utf-7", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new UnsupportedEncodingException("Email with UTF-7 encoding is not supported. Subject: " + mailMessageInfo.Subject);
                        }
                    }

                    Rebex.Mail.MailMessage mailMessage = imapClient.GetMailMessage(info.UniqueId);

                    DecryptMessage(mailMessage, imapMessageInfo);

                    // Line breaks in the subject become spaces before normalisation, so "a\r\nb"
                    // becomes "a b".
                    oMailMessage = new()
                    {
                        OriginalRebexMessage = mailMessage,
                        Subject = Regex.Replace(mailMessage.Subject, @"\r\n?|\n", " ")
                    };
                    oMailMessage.Subject = emailService.GetNormalizedSubject(oMailMessage.Subject);

                    mailMessageService.LoadHeaders(mailMessage, oMailMessage, mailMessageInfo);

                    try
                    {
                        SetRecipients(imapClient, oMailMessage, mailMessage, info, section);
                    }
                    catch (MissingSenderException)
                    {
                        // SetRecipients has already marked the sender-less message processed, so
                        // it is only dropped from the result.
                        continue;
                    }

                    SetBody(imapClient, oMailMessage, mailMessage, info, imapMessageInfo);
                }
                catch (MailException)
                {
                    // process in standard way by adding MimeMessage as attachment
                    oMailMessage = AddMimeMailAsAttachment(imapClient, info);
                }
            }
            catch (UnsupportedEncodingException ex)
            {
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(ex.Message);
                UpdateProcessedMail(imapClient, new MailIdentifierModel { ImapId = info.UniqueId }, section);
                continue;
            }
            catch (Exception ex)
            {
                ex.Data.Add("Mode", "IMAP");
                LogHelper.FetchSectionInfoIntoException(section, ex);
                tenantDiagnosticsLogService.GetDiagnosticsLogger().Error(ex, "Error while reading email.");

                if (!failedMails.ContainsKey(info.UniqueId)) // add to dictionary of bad emails for purge
                {
                    failedMails.Add(info.UniqueId, 1);
                }
                else
                {
                    failedMails[info.UniqueId]++;
                }

                continue;
            }

            oMailMessages.Add(new MailIdentifierModel { ImapId = info.UniqueId }, oMailMessage);
        }

        return oMailMessages;
    }

    /// <summary>
    /// Fallback for messages Rebex cannot parse as mail: the raw MIME message becomes a single
    /// "MailMessage.eml" attachment. Only the subject, a few headers and the From and To addresses
    /// are copied onto the model.
    /// </summary>
    private MyMailMessageModel AddMimeMailAsAttachment(Imap client, ImapMessageInfo info)
    {
        MimeMessage mimeMessage = client.GetMimeMessage(info.UniqueId);
        MemoryStream memoryStream = new();
        mimeMessage.Save(memoryStream);

        Attachment attachment = new(memoryStream, "MailMessage.eml");

        MyMailMessageModel oMailMessage = new();
        oMailMessage.Attachments.Add(attachment);

        // the rest of headers will be handled in ResolveEmailMessage method, so it is necessary to copy here the ones which are used there
        oMailMessage.Subject = emailService.GetNormalizedSubject(mimeMessage.Subject);

        if (mimeMessage.Date != null)
        {
            oMailMessage.Headers.Set("Date", mimeMessage.Date.ToString());
        }

        if (mimeMessage.MessageId != null)
        {
            oMailMessage.Headers.Set("Message-ID", mimeMessage.MessageId.Id);
        }

        // The custom header is copied only when it is present and its raw value is not empty.
        if (mimeMessage.Headers["X-Mimerex-MessageId"] != null && mimeMessage.Headers["X-Mimerex-MessageId"].Raw.Length > 0)
        {
            oMailMessage.Headers.Set("X-Mimerex-MessageId", mimeMessage.Headers["X-Mimerex-MessageId"].Raw);
        }

        // retrieve additional recipients info
        if (mimeMessage.From.Count > 0)
        {
            string? from = mimeMessage.From[0].ToString();
            try
            {
                MailAddress mailAddress = new(from);
                oMailMessage.FromName = mailAddress.DisplayName;
                oMailMessage.FromEmail = mailAddress.Address;
            }
            catch
            {
                // Mimerex is more flexible when only some value is entered
                int posBegin = from.IndexOf('<');
                if (posBegin < 0)
                {
                    oMailMessage.FromEmail = from.Trim();
                }
                else
                {
                    oMailMessage.FromName = from[..posBegin].TrimEnd();
                    int posEnd = from.IndexOf('>', posBegin);
                    if (posEnd >= 0)
                    {
                        oMailMessage.FromEmail = from[(posBegin + 1)..posEnd];
                    }
                }
            }
        }

        if (mimeMessage.To.Count > 0)
        {
            foreach (Rebex.Mime.Headers.MailAddress address in mimeMessage.To)
            {
                try
                {
                    // Only the bare address is kept; display names of To recipients are dropped.
                    oMailMessage.To.Add(new MailAddress(address.Address));
                }
                catch
                {
                    /* do not care of invalid addresses */
                }
            }
        }

        return oMailMessage;
    }

    /// <summary>
    /// Called from ReadMails before the model is built, so SetBody reads decrypted content. The
    /// IMAP structure flag gates all work. A message that is signed and then encrypted can need a
    /// second Decrypt once its signature is found valid.
    /// </summary>
    private static void DecryptMessage(Rebex.Mail.MailMessage message, ImapMessageInfo msgInfo)
    {
        // must be done before saving message
        // decrypt and/or validate signature
        if (msgInfo.IsSignedOrEncrypted)
        {
            // decrypt
            if (message.IsEncrypted && message.CanDecrypt)
            {
                message.Decrypt();
            }

            if (message.IsSigned)
            {
                MailSignatureValidity v = message.ValidateSignature();
                if (v.Valid && message.IsEncrypted && message.CanDecrypt)
                {
                    // message can be signed and encrypted
                    message.Decrypt();
                }
            }
        }
    }

    /// <summary>
    /// Fills From, To and CC on the model. A message with no From address is flagged Seen, passed
    /// to UpdateProcessedMail, which may delete it, and signalled to ReadMails with
    /// MissingSenderException.
    /// </summary>
    private void SetRecipients(ImapClient client, MyMailMessageModel oMailMessage, Rebex.Mail.MailMessage message, ImapMessageInfo info, tHdSection section)
    {
        if (message.From.Count > 0)
        {
            // From is parsed with System.Net.Mail.MailAddress. When that throws, the same
            // angle-bracket fallback as AddMimeMailAsAttachment is used, except that the From
            // property is left unset.
            string? from = message.From[0].ToString();

            try
            {
                // Rebex has problem with uncommon emails :(
                MailAddress address = new(from);
                oMailMessage.From = address;
                oMailMessage.FromName = address.DisplayName;
                oMailMessage.FromEmail = address.Address;
            }
            catch
            {
                // Mimerex is more flexible when only some value is entered
                int posBegin = from.IndexOf('<');
                if (posBegin < 0)
                {
                    oMailMessage.FromEmail = from.Trim();
                }
                else
                {
                    oMailMessage.FromName = from[..posBegin].TrimEnd();
                    int posEnd = from.IndexOf('>', posBegin);
                    if (posEnd >= 0)
                    {
                        oMailMessage.FromEmail = from[(posBegin + 1)..posEnd];
                    }
                }
            }
        }
        else
        {
            tenantDiagnosticsLogService.GetDiagnosticsLogger().Warn(
                "Skipping email {Subject} because it does not have a sender address.",
                message.Subject
            );
            client.SetMessageFlags(info.UniqueId, ImapFlagAction.Add, ImapMessageFlags.Seen);
            UpdateProcessedMail(client, new MailIdentifierModel { ImapId = info.UniqueId }, section);
            throw new MissingSenderException();
        }

        // collect email recipients
        if (message.To.Count > 0)
        {
            foreach (Rebex.Mime.Headers.MailAddress address in message.To)
            {
                try
                {
                    oMailMessage.To.Add(new MailAddress(address.Address));
                }
                catch
                {
                    /* do not care of invalid addresses */
                }
            }
        }

        // collect email additional recipients
        if (message.CC.Count > 0)
        {
            foreach (Rebex.Mime.Headers.MailAddress address in message.CC)
            {
                try
                {
                    oMailMessage.CC.Add(new MailAddress(address.Address));
                }
                catch
                {
                    /* do not care of invalid addresses */
                }
            }
        }

        // When no To or CC address survived parsing, the section's mailbox login is used as the
        // recipient. If that login is not a valid address, the exception reaches the generic
        // handler in ReadMails.
        if (!oMailMessage.To.Any() && !oMailMessage.CC.Any())
        {
            oMailMessage.To.Add(new MailAddress(section.sHdSectionMailboxLogin));
        }
    }

    /// <summary>
    /// Sets Body and BodyHtml from the message and collects attachments and linked resources into
    /// Attachments. Rebex's parsed collections are used when they are non-empty. Otherwise the
    /// parts are downloaded one by one using the IMAP structure in msgInfo.
    /// </summary>
    private void SetBody(Imap client, MyMailMessageModel oMailMessage, Rebex.Mail.MailMessage message, ImapMessageInfo info, ImapMessageInfo msgInfo)
    {
        logger.LogInformation("Processing mail body.");

        if (message.HasBodyHtml)
        {
            // StripJavaScript and StripHtml are in CommonAPI now
            oMailMessage.BodyHtml = message.BodyHtml.StripJavaScript(false);

            // CF. AI-2020/AL#37637
            oMailMessage.BodyHtml = Mimerex.Global.StringLib.ConvertMSOMailToHTML(oMailMessage.BodyHtml);

            // to allow replace of inline images
            oMailMessage.Body = Regex.Replace(oMailMessage.BodyHtml, @"<img.*?src=\\?""[^""]*?cid:([^""]+?)((@[^""]*?"")|"").*?>", "[$1]");
            oMailMessage.Body = HtmlUtils.StripHtml(oMailMessage.Body);
        }
        else if (message.HasBodyText)
        {
            // IMAP lib converts all \r\n to \n; restore \r\n
            oMailMessage.Body = message.BodyText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
        }

        // save attachments
        if (message.Attachments.Count > 0)
        {
            foreach (Rebex.Mail.Attachment mailAttachment in message.Attachments)
            {
                MemoryStream stream = new();

                // do not use TNEF contents of message; use it as plain attachment
                mailAttachment.Options |= MimeOptions.DisableTnefSupport;

                mailAttachment.Save(stream);
                Attachment attachment = new(stream, NormalizeFileName(mailAttachment.FileName), mailAttachment.ContentType.MediaType);
                if (mailAttachment.ContentId != null)
                {
                    // The content id is kept so the placeholders written into Body can refer back
                    // to this attachment.
                    attachment.ContentId = mailAttachment.ContentId.Id;
                }

                oMailMessage.Attachments.Add(attachment);
            }
        }
        else // if message was signed, but not encrypted, message.Attachments is empty
        {
            if (msgInfo.HasAttachment)
            {
                // Only parts of kind Attachment are downloaded here; linked resources are handled
                // by the resource branch below.
                ImapMessagePart[] parts = msgInfo.GetParts();
                foreach (ImapMessagePart part in parts)
                {
                    if (part.Kind == ImapMessagePartKind.Attachment)
                    {
                        byte[] data = client.GetMessagePart(info.UniqueId, part.Id);
                        MemoryStream stream = new(data);
                        Attachment attachment = new(stream, NormalizeFileName(part.FileName), part.ContentType.MediaType);
                        oMailMessage.Attachments.Add(attachment);
                    }
                }
            }
        }

        // save linked resources
        if (message.Resources.Count > 0)
        {
            foreach (Rebex.Mail.LinkedResource resource in message.Resources)
            {
                // Linked resources, such as inline images, go into the same Attachments list, with
                // their content id when they have one.
                MemoryStream stream = new();
                resource.Save(stream);
                Attachment attachment = new(stream, NormalizeFileName(resource.FileName), resource.ContentType.MediaType);
                if (resource.ContentId != null)
                {
                    attachment.ContentId = resource.ContentId.Id;
                }

                oMailMessage.Attachments.Add(attachment);
            }
        }
        else // if message was signed, but not encrypted, message.Resources is empty
        {
            if (msgInfo.HasResources)
            {
                ImapMessagePart[] parts = msgInfo.GetParts();
                foreach (ImapMessagePart part in parts)
                {
                    if (part.Kind == ImapMessagePartKind.LinkedResource)
                    {
                        byte[] data = client.GetMessagePart(info.UniqueId, part.Id);
                        MemoryStream stream = new(data);
                        Attachment attachment = new(stream, NormalizeFileName(part.FileName), part.ContentType.MediaType);
                        oMailMessage.Attachments.Add(attachment);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Turns an attachment name into a usable file name. Null becomes "unknown.att". Invalid
    /// characters are replaced with '_'. Every dot except the last one also becomes '_', so
    /// "report.v2.pdf" becomes "report_v2.pdf". Finally, non-printable characters are removed.
    /// </summary>
    private string NormalizeFileName(string? filename)
    {
        if (filename == null)
        {
            return "unknown.att";
        }

        char substitute = '_';

        // Filenames with . will cause "Error in conversion" when extension is missing (IOException)
        filename = filename.ReplaceInvalidFileNameChars(substitute);
        int lastDotPosition = filename.LastIndexOf('.');

        if (lastDotPosition >= 0)
        {
            // A name without a dot is left as it is by this step.
            filename = string.Concat(filename[..lastDotPosition].Replace('.', substitute).AsSpan(), filename.AsSpan(lastDotPosition));
        }

        return filename.StripNonPrintableCharacters();
    }

    /// <inheritdoc/>
    public void UpdateProcessedMail(IEmailClient client, MailIdentifierModel messageId, tHdSection section)
    {
        logger.LogTrace("");
        ImapClient imapClient = client as ImapClient ?? throw new ArgumentNullException(nameof(client));
        imapClient.SetMessageFlags(messageId.ImapId, ImapFlagAction.Add, ImapMessageFlags.Seen);

        if (section.bHdSectionMessageRemove == true)
        {
            logger.LogTrace("Deleting message");
            imapClient.DeleteMessage(messageId.ImapId);
            imapClient.Purge(); // deleting does not work without this method
        }
    }
    #endregion
}
