/*
 * Converts a Rebex mail message into a MyMailMessageModel. Get fills one model instance step by
 * step: normalized subject, a selected set of headers, plain and HTML body, sender, To and CC
 * recipients, attachments and inline images. LoadHeaders also sets the auto-reply flag, which
 * IsAutoReply later combines with a subject check, and it can take IMAP header info as a fallback
 * source for Content-Type. Signed or encrypted attachments are turned into .eml streams where
 * possible.
 */
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Service.Exceptions;
using Mimerex.Service.Models.Common.Email;
using Mimerex.Service.Services.Interfaces;
using Microsoft.Extensions.Logging;
using Rebex.Mail;
using Rebex.Mime;
using Rebex.Mime.Headers;
using Rebex.Net;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography.Pkcs;
using System.Text;
using System.Text.RegularExpressions;
using Attachment = System.Net.Mail.Attachment;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.Service.Services;

internal class MailMessageService : ServiceBase, IMailMessageService
{
    private readonly IEmailService emailService;

    public MailMessageService(
        ILogger<MailMessageService> logger,
        IEmailService emailService) : base(logger)
    {
        this.emailService = emailService;
    }

    /// <summary>
    /// Builds the model in a fixed order; LoadFrom throws MissingSenderException when From is empty,
    /// so a message without a sender never yields a model even after headers and body are loaded.
    /// </summary>
    public MyMailMessageModel Get(MailMessage mailMessage)
    {
        logger.LogTrace("");

        MyMailMessageModel myMailMessage = new MyMailMessageModel();
        myMailMessage.OriginalRebexMessage = mailMessage;
        myMailMessage.Subject = emailService.GetNormalizedSubject(mailMessage.Subject);

        LoadHeaders(mailMessage, myMailMessage);
        LoadBody(mailMessage, myMailMessage);
        LoadFrom(mailMessage, myMailMessage);
        LoadToCc(mailMessage, myMailMessage);
        LoadAttachments(mailMessage, myMailMessage);
        LoadInlineImages(mailMessage, myMailMessage);
        return myMailMessage;
    }

    public void LoadHeaders(MailMessage message, MyMailMessageModel myMailMessage, ImapMessageInfo imapHeadersInfo = null)
    {
        // The Date header is always set. It uses the received date when present and the message
        // date otherwise, converted to universal time and formatted with the invariant culture.
        logger.LogTrace("");

        // Add required headers
        myMailMessage.Headers.Set("Date", (message.ReceivedDate ?? message.Date).UniversalTime.ToString("ddd, d MMM yyyy HH:mm:ss K", CultureInfo.InvariantCulture));
        // A parsed Message-ID is preferred, and the raw header is used only when Rebex exposes no
        // parsed id. Every optional header below is copied only when present and non-empty, and
        // any exception while reading it is swallowed so one malformed header does not stop the
        // rest.
        if (message.MessageId != null)
        {
            try
            {
                if (message.MessageId.Id.Length > 0)
                {
                    myMailMessage.Headers.Set("Message-ID", message.MessageId.ToString());
                }
            }
            catch
            {
            }
        }
        else if (message.Headers["Message-ID"] != null)
        {
            try
            {
                if (message.Headers["Message-ID"].Raw.Length > 0)
                {
                    myMailMessage.Headers.Set("Message-ID", message.Headers["Message-ID"].Raw);
                }
            }
            catch
            {
            }
        }

        if (message.Headers["X-Mimerex-MessageId"] != null)
        {
            try
            {
                if (message.Headers["X-Mimerex-MessageId"].Raw.Length > 0)
                {
                    myMailMessage.Headers.Set("X-Mimerex-MessageId", message.Headers["X-Mimerex-MessageId"].Raw);
                }
            }
            catch
            {
            }
        }

        // Only the first In-Reply-To id and the first Reply-To address are kept.
        if (message.InReplyTo != null)
        {
            try
            {
                if (message.InReplyTo.Count > 0)
                {
                    myMailMessage.Headers.Set("In-Reply-To", message.InReplyTo[0].ToString());
                }
            }
            catch
            {
            }
        }

        if (message.ReplyTo != null)
        {
            try
            {
                if (message.ReplyTo.Count > 0)
                {
                    myMailMessage.Headers.Set("Reply-To", message.ReplyTo[0].ToString());
                }
            }
            catch
            {
            }
        }

        if (message.Headers["Auto-Submitted"] != null)
        {
            try
            {
                if (message.Headers["Auto-Submitted"].Raw.Length > 0)
                {
                    var autoSubmittedRaw = message.Headers["Auto-Submitted"].Raw;
                    myMailMessage.Headers.Set("Auto-Submitted", autoSubmittedRaw);
                    // Either Auto-Submitted or X-Mimerex-Auto-Submitted can set
                    // HasAutoReplyHeader, so one matching header is enough. A value that is not
                    // recognized leaves the flag as it was.
                    if (emailService.IsAutoReplyHeader(autoSubmittedRaw))
                    {
                        myMailMessage.HasAutoReplyHeader = true;
                    }
                }
            }
            catch
            {
            }
        }

        if (message.Headers["X-Mimerex-Auto-Submitted"] != null)
        {
            try
            {
                if (message.Headers["X-Mimerex-Auto-Submitted"].Raw.Length > 0)
                {
                    var autoSubmittedRaw = message.Headers["X-Mimerex-Auto-Submitted"].Raw;
                    myMailMessage.Headers.Set("X-Mimerex-Auto-Submitted", autoSubmittedRaw);
                    if (emailService.IsAutoReplyHeader(autoSubmittedRaw))
                    {
                        myMailMessage.HasAutoReplyHeader = true;
                    }
                }
            }
            catch
            {
            }
        }

        if (message.Headers["X-Spam-Level"] != null)
        {
            try
            {
                if (message.Headers["X-Spam-Level"].Raw.Length > 0)
                {
                    myMailMessage.Headers.Set("X-Spam-Level", message.Headers["X-Spam-Level"].Raw);
                }
            }
            catch
            {
            }
        }

        if (message.Headers["X-Spam-Status"] != null)
        {
            try
            {
                if (message.Headers["X-Spam-Status"].Raw.Length > 0)
                {
                    myMailMessage.Headers.Set("X-Spam-Status", message.Headers["X-Spam-Status"].Raw);
                }
            }
            catch
            {
            }
        }

        // Content-Type comes from the message first, and from the IMAP header info only when the
        // message lacks it. Get passes no IMAP info, so on that path only the message's own header
        // counts.
        var rawContentType = message.Headers["Content-Type"]?.Raw ?? imapHeadersInfo?.Headers["Content-Type"]?.Raw;
        if (rawContentType != null)
        {
            try
            {
                if (rawContentType.Length > 0)
                {
                    myMailMessage.Headers.Set("Content-Type", rawContentType);
                }
            }
            catch
            {
            }
        }
    }

    public bool IsAutoReply(MyMailMessageModel myMailMessage)
    {
        logger.LogTrace("");

        // Subject here is the normalized subject that Get stored, not the raw Rebex subject.
        return myMailMessage.HasAutoReplyHeader ||
            emailService.IsAutoReplySubject(myMailMessage.Subject);
    }

    #region Private methods

    private void LoadAttachments(MailMessage mailMessage, MyMailMessageModel myMailMessage)
    {
        foreach (Rebex.Mail.Attachment attachment in mailMessage.Attachments)
        {
            Stream contentStream = attachment.GetContentStream();
            // Attachments with empty content are skipped entirely and never reach the model.
            if (contentStream.Length == 0)
                continue;

            //special cases - encrypted message, signed message
            Stream streamAlternative = null;
            if (attachment.ContentType.MediaType == "application/x-pkcs7-mime")
            {
                //p7m file, do not use GetMessageRfc822
                byte[] bytes;
                // leaveOpen keeps contentStream usable, so it can still be copied as is if
                // conversion fails.
                using (var reader = new BinaryReader(contentStream, Encoding.UTF8, leaveOpen: true))
                {
                    bytes = reader.ReadBytes((int)contentStream.Length);
                }
                streamAlternative = P7mToEml(bytes);
                if (streamAlternative == null)
                {
                    // Conversion failed. ReadBytes left the position at the end, so rewinding lets
                    // the CopyTo below copy the original p7m bytes from the start.
                    contentStream.Position = 0;
                }
            }
            else if (attachment.ContentType.MediaType == "multipart/signed")
            {
                // For multipart/signed, the content becomes the enclosing mailMessage, saved after
                // an optional decryption and signature check.
                if (mailMessage.IsEncrypted && mailMessage.CanDecrypt)
                {
                    mailMessage.Decrypt();
                }

                if (mailMessage.IsSigned)
                {
                    MailSignatureValidity validity = mailMessage.ValidateSignature();
                    if (validity.Valid)
                    {
                        if (mailMessage.IsEncrypted && mailMessage.CanDecrypt)
                        {
                            mailMessage.Decrypt();
                        }
                    }
                }
                streamAlternative = new MemoryStream();
                mailMessage.Save(streamAlternative);
            }

            // Without a converted stream, the original content is copied into a new MemoryStream.
            // With one, .p7m in the file name is replaced by .eml, e.g. mail.p7m becomes mail.eml;
            // a name without .p7m stays the same.
            if (streamAlternative == null)
            {
                streamAlternative = new MemoryStream();
                contentStream.CopyTo(streamAlternative);
            }
            else
            {
                attachment.FileName = attachment.FileName.Replace(".p7m", ".eml");
            }

            // Attachments in the model are System.Net.Mail types built from the chosen stream and
            // the kept file name.
            var streamAttachment = new Attachment(streamAlternative, attachment.FileName);
            myMailMessage.Attachments.Add(streamAttachment);
        }
    }

    private void LoadInlineImages(MailMessage mailMessage, MyMailMessageModel myMailMessage)
    {
        foreach (LinkedResource linkedResource in mailMessage.Resources)
        {
            var stream = linkedResource.GetContentStream();
            // Inline images go into the same Attachments list. They are told apart by the
            // ContentId taken from the resource, which is the id that cid: references in the HTML
            // body name.
            var streamAttachment = new Attachment(stream, linkedResource.FileName)
            {
                ContentId = linkedResource.ContentId.Id
            };
            myMailMessage.Attachments.Add(streamAttachment);
        }
    }

    private void LoadToCc(MailMessage mailMessage, MyMailMessageModel myMailMessage)
    {
        if (mailMessage.To != null)
        {
            foreach (MailAddress to in mailMessage.To.Cast<MailAddress>())
            {
                try
                {
                    // An address is added with its display name when System.Net.Mail accepts both.
                    // Otherwise the bare address is tried, and if that is rejected too the
                    // recipient is left out.
                    var address = new System.Net.Mail.MailAddress(to.Address, to.DisplayName);
                    myMailMessage.To.Add(address);
                }
                catch (Exception)
                {
                    try
                    {
                        myMailMessage.To.Add(to.Address);
                    }
                    catch (Exception)
                    {
                        // skipping invalid address.
                    }
                }
            }
        }
        if (mailMessage.CC != null)
        {
            // CC follows the same two-step fallback as To.
            foreach (MailAddress cc in mailMessage.CC.Cast<MailAddress>())
            {
                try
                {
                    var address = new System.Net.Mail.MailAddress(cc.Address, cc.DisplayName);
                    myMailMessage.CC.Add(address);
                }
                catch (Exception)
                {
                    try
                    {
                        myMailMessage.CC.Add(cc.Address);
                    }
                    catch (Exception)
                    {
                        // skipping invalid address.
                    }
                }
            }
        }
    }

    private void LoadFrom(MailMessage mailMessage, MyMailMessageModel myMailMessage)
    {
        // Only the first From address is used. If System.Net.Mail cannot build an address from it,
        // the name and email are still copied as raw strings but From stays unset.
        if (mailMessage.From != null && mailMessage.From.Count > 0)
        {
            try
            {
                var address = new System.Net.Mail.MailAddress(mailMessage.From.First().Address, mailMessage.From.First().DisplayName);
                myMailMessage.FromName = address.DisplayName;
                myMailMessage.FromEmail = address.Address;
                myMailMessage.From = address;
            }
            catch
            {
                myMailMessage.FromName = mailMessage.From.First().DisplayName;
                myMailMessage.FromEmail = mailMessage.From.First().Address;
            }
        }
        else
        {
            throw new MissingSenderException();
        }
    }

    private void LoadBody(MailMessage mailMessage, MyMailMessageModel myMailMessage)
    {
        // Line endings are normalized to CRLF in three passes: e.g. "a\rb\r\nc" becomes "a\nb\nc"
        // and then "a\r\nb\r\nc". A null BodyText gives an empty body.
        myMailMessage.Body = mailMessage.BodyText == null ? "" : mailMessage.BodyText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");
        myMailMessage.IsBodyHtml = mailMessage.HasBodyHtml;
        if (myMailMessage.IsBodyHtml)
        {
            myMailMessage.BodyHtml = mailMessage.BodyHtml;
        }
        // When HTML is present, the plain body is rebuilt from it and the BodyText value set above
        // is replaced.
        if (!string.IsNullOrEmpty(myMailMessage.BodyHtml))
        {
            myMailMessage.BodyHtml = myMailMessage.BodyHtml.StripJavaScript(onlyHtmlFragment: false);
            // Each image tag with a cid: source is replaced by its content id in brackets before
            // tags are stripped. For example, <img src="cid:logo.png@part1"> becomes [logo.png],
            // and the part after @ is dropped.
            myMailMessage.Body = Regex.Replace(myMailMessage.BodyHtml, @"<img.*?src=\\?""[^""]*?cid:([^""]+?)((@[^""]*?"")|"").*?>", "[$1]");
            myMailMessage.Body = HtmlUtils.StripHtml(myMailMessage.Body);
        }
    }

    /// <summary>
    /// Converts binary content of .p7m file to eml content.
    /// </summary>
    private static MemoryStream P7mToEml(byte[] p7mData)
    {
        var message = new MimeMessage();
        try
        {
            // CheckSignature with verifySignatureOnly set to true checks the signature itself
            // without validating the signer certificate. Any failure in decoding, the signature
            // check or the MIME load returns null, so the caller falls back to the raw bytes.
            var signedCms = new SignedCms();
            signedCms.Decode(p7mData);
            signedCms.CheckSignature(verifySignatureOnly: true);
            byte[] content = signedCms.ContentInfo.Content;
            message.Load(new MemoryStream(content));
            var streamAlternative = new MemoryStream();
            message.Save(streamAlternative);
            return streamAlternative;
        }
        catch (Exception)
        {
            return null;
        }
    }

    #endregion Private methods
}
