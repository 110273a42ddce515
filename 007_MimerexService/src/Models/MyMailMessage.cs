using System.Globalization;
using System.IO.Compression;
using System.Text.RegularExpressions;
using System.Web;
using Mimerex.API.SD.Service;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.Service.Exceptions;
using Mimerex.Service.Services;
using Rebex.Mail;

namespace Mimerex.Service.Models;

/// <summary>
/// Internal message built from a Rebex message; the original is kept in OriginalRebexMessage, and
/// FromName/FromEmail are set even when From cannot be parsed.
/// </summary>
public class MyMailMessage : System.Net.Mail.MailMessage
{
	public string? FromName { get; set; }
	public string? FromEmail { get; set; }
	public string? BodyHtml { get; set; }
	public MailMessage? OriginalRebexMessage { get; set; }

	/// <summary>
	/// Set only by LoadHeaders when the Auto-Submitted header is recognised; it is combined with
	/// the subject check in IsAutoReply.
	/// </summary>
	private bool HasAutoReplyHeader;

	public MyMailMessage()
	{
	}

	/// <summary>
	/// Converts MailMessage from Rebex to MailMessage (MailMessageEx).
	/// </summary>
	/// <param name="mailMessage"></param>
	public MyMailMessage(MailMessage mailMessage, IEmailService emailService, IMessageService messageService)
	{
		OriginalRebexMessage = mailMessage;

		// Load order: headers, body, sender, recipients, attachments and inline images. LoadFrom
		// throws MissingSenderException when there is no sender, which stops construction.
		Subject = messageService.GetNormalizedSubject(mailMessage.Subject);
		LoadHeaders(mailMessage, emailService);
		LoadBody(mailMessage);
		LoadFrom(mailMessage);
		LoadToCc(mailMessage);
		LoadAttachments(mailMessage);
		LoadInlineImages(mailMessage);
	}

	/// <summary>
	/// Copies only selected headers. Each copy sits in its own empty catch, so one bad header never
	/// blocks the rest. imapHeadersInfo is consulted only for Content-Type.
	/// </summary>
	public void LoadHeaders(MailMessage message, IEmailService emailService, Rebex.Net.ImapMessageInfo? imapHeadersInfo = null)
	{
		// DATE
		Headers.Set("Date", (message.ReceivedDate ?? message.Date).UniversalTime.ToString("ddd, d MMM yyyy HH:mm:ss K", CultureInfo.InvariantCulture));

		// MESSAGE ID - Rebex message id or smtp API header 'Message-ID' or IMAP/EWS Header 'Mimerex-MessageId'
		if (message.MessageId is not null)
		{
			try
			{
				if (message.MessageId.Id.Length > 0)
				{
					// Rebex's MessageId wins; the raw Message-ID header is used only when Rebex
					// parsed none.
					Headers.Set("Message-ID", message.MessageId.ToString());
				}
			}
			catch
			{
			}
		}
		else if (message.Headers["Message-ID"] is not null)
		{
			try
			{
				if (message.Headers["Message-ID"].Raw.Length > 0)
				{
					Headers.Set("Message-ID", message.Headers["Message-ID"].Raw);
				}
			}
			catch
			{
			}
		}

		if (message.Headers["X-Mimerex-MessageId"] is not null)
		{
			try
			{
				if (message.Headers["X-Mimerex-MessageId"].Raw.Length > 0)
				{
					Headers.Set("X-Mimerex-MessageId", message.Headers["X-Mimerex-MessageId"].Raw);
				}
			}
			catch
			{
			}
		}

		// IN-REPLY-TO
		if (message.InReplyTo is not null)
		{
			try
			{
				// Only the first In-Reply-To entry is kept.
				if (message.InReplyTo.Count > 0)
				{
					Headers.Set("In-Reply-To", message.InReplyTo[0].ToString());
				}
			}
			catch
			{
			}
		}

		// REPLY-TO
		if (message.ReplyTo is not null)
		{
			try
			{
				if (message.ReplyTo.Count > 0)
				{
					// Only the first Reply-To address is kept.
					Headers.Set("Reply-To", message.ReplyTo[0].ToString());
				}
			}
			catch
			{
			}
		}

		// Auto-Submitted
		if (message.Headers["Auto-Submitted"] is not null)
		{
			try
			{
				if (message.Headers["Auto-Submitted"].Raw.Length > 0)
				{
					var originalAutoSubmittedHeader = message.Headers["Auto-Submitted"].Raw;
					Headers.Set("Auto-Submitted", originalAutoSubmittedHeader);

					{
						// Auto-Submitted: yes; message does not expect any responses

						if (emailService.IsAutoReplyHeader(originalAutoSubmittedHeader))
						{
							// Stays true once set; nothing in this class clears it, even if
							// LoadHeaders runs again.
							HasAutoReplyHeader = true;
						}
					}
				}
			}
			catch
			{
			}
		}

		// X-Spam-Level
		if (message.Headers["X-Spam-Level"] is not null)
		{
			try
			{
				if (message.Headers["X-Spam-Level"].Raw.Length > 0)
				{
					Headers.Set("X-Spam-Level", message.Headers["X-Spam-Level"].Raw);
				}
			}
			catch
			{
			}
		}

		// X-Spam-Status
		if (message.Headers["X-Spam-Status"] is not null)
		{
			try
			{
				if (message.Headers["X-Spam-Status"].Raw.Length > 0)
				{
					Headers.Set("X-Spam-Status", message.Headers["X-Spam-Status"].Raw);
				}
			}
			catch
			{
			}
		}

		// Content-Type header raw value
		var headerValue = message.Headers["Content-Type"]?.Raw ?? imapHeadersInfo?.Headers["Content-Type"]?.Raw;
		if (headerValue is not null)
		{
			try
			{
				if (headerValue.Length > 0)
				{
					Headers.Set("Content-Type", headerValue);
				}
			}
			catch
			{
			}
		}
	}

	public bool IsAutoReply(IEmailService emailService)
	{
		return HasAutoReplyHeader || emailService.IsAutoReplySubject(this.Subject);
	}

	/// <summary>
	/// Load attachments from rebex message
	/// </summary>
	/// <param name="mailMessage"></param>
	private void LoadAttachments(MailMessage mailMessage)
	{
		// Empty attachments are skipped. PKCS#7 parts are unwrapped to .eml, and signed parts are
		// replaced by the whole saved message; every other attachment is copied as it is.
		foreach (var attachment in mailMessage.Attachments)
		{
			var stream = attachment.GetContentStream();

			if (stream.Length == 0)
			{
				continue;
			}

			Stream? augmentedStream = null;

			if (attachment.ContentType.MediaType == "application/x-pkcs7-mime")
			{
				byte[] data;
				// The reader leaves the content stream open, and the stream is rewound after reading;
				// data holds the whole attachment, so the cast to int limits its size to 2 GB.
				using (var br = new BinaryReader(stream, System.Text.Encoding.UTF8, leaveOpen: true))
				{
					data = br.ReadBytes((int)stream.Length);
				}
				stream.Position = 0;

				// Null when the content cannot be decoded or verified; the raw bytes are then
				// copied below.
				augmentedStream = P7mToEml(data);
			}
			else if (attachment.ContentType.MediaType == "multipart/signed")
			{
				// This is necessary. When S/Mime message is encrypted and contains validated signature, then attachments are not converted properly.
				// Invalid attachment signature can't be decrypted in first attemt. Therefore download try to validate it then decrypt it, as it was designed. 
				if (mailMessage.IsEncrypted && mailMessage.CanDecrypt)
				{
					// Decrypting is tried both before and after signature validation, because an
					// encrypted message with a signature may fail to decrypt on the first attempt.
					mailMessage.Decrypt();
				}

				if (mailMessage.IsSigned)
				{
					var validity = mailMessage.ValidateSignature();

					if (validity.Valid && mailMessage.IsEncrypted && mailMessage.CanDecrypt)
					{
						mailMessage.Decrypt();
					}
				}

				augmentedStream = new MemoryStream();
				// The entire decrypted message is saved in place of this attachment.
				mailMessage.Save(augmentedStream);
			}

			if (augmentedStream == null)
			{
				augmentedStream = new MemoryStream();
				stream.CopyTo(augmentedStream);
			}
			else
			{
				// Reached only when a converted stream exists, so the name matches its new EML
				// content.
				attachment.FileName = attachment.FileName.Replace(".p7m", ".eml");
			}

			// The memory stream is left at its end position after writing; the stream is not
			// rewound here.
			var att = new System.Net.Mail.Attachment(augmentedStream, attachment.FileName);

			Attachments.Add(att);
		}
	}

	/// <summary>
	/// Load inline images from rebex message
	/// </summary>
	/// <param name="mailMessage"></param>
	private void LoadInlineImages(MailMessage mailMessage)
	{
		foreach (var resource in mailMessage.Resources)
		{
			var fileStream = resource.GetContentStream();

			// Rebex resources become attachments carrying a ContentId, so cid: references in
			// BodyHtml still resolve.
			var att = new System.Net.Mail.Attachment(fileStream, resource.FileName)
			{
				ContentId = resource.ContentId.Id
			};

			Attachments.Add(att);
		}
	}

	/// <summary>
	/// Load TO and CC from rebex message
	/// </summary>
	/// <param name="mailMessage"></param>
	private void LoadToCc(MailMessage mailMessage)
	{
		if (mailMessage.To is not null)
		{
			// When an address fails with its display name, it is retried as the bare address; if
			// that fails too, the recipient is dropped.
			foreach (var recipient in mailMessage.To.Cast<Rebex.Mime.Headers.MailAddress>())
			{
				try
				{
					var to = new System.Net.Mail.MailAddress(recipient.Address, recipient.DisplayName);
					this.To.Add(to);
				}
				catch (Exception)
				{
					try
					{
						To.Add(recipient.Address);
					}
					catch (Exception)
					{
					}
				}
			}
		}

		if (mailMessage.CC is not null)
		{
			foreach (var recipient in mailMessage.CC.Cast<Rebex.Mime.Headers.MailAddress>())
			{
				try
				{
					var cc = new System.Net.Mail.MailAddress(recipient.Address, recipient.DisplayName);
					CC.Add(cc);
				}
				catch (Exception)
				{
					try
					{
						CC.Add(recipient.Address);
					}
					catch (Exception)
					{
					}
				}
			}
		}
	}

	/// <summary>
	/// Load FROM user from rebex message.
	/// </summary>
	/// <param name="mailMessage"></param>
	private void LoadFrom(MailMessage mailMessage)
	{
		if (mailMessage.From is not null && mailMessage.From.Count > 0)
		{
			try
			{
				// Only the first From address is used.
				var mailAddress = new System.Net.Mail.MailAddress(mailMessage.From.First().Address, mailMessage.From.First().DisplayName);

				this.FromName = mailAddress.DisplayName;
				this.FromEmail = mailAddress.Address;
				this.From = mailAddress;
			}
			catch
			{
				// Fallback, if From mail address contains invalid email adress (ex. mail3D.host.example)
				this.FromName = mailMessage.From.First().DisplayName;
				this.FromEmail = mailMessage.From.First().Address;
			}
		}
		else
		{
			throw new MissingSenderException();
		}
	}

	/// <summary>
	/// Load message body from rebex message
	/// </summary>
	/// <param name="mailMessage"></param>
	private void LoadBody(MailMessage mailMessage)
	{
		// Line endings are normalised to CRLF: \r\n and lone \r first become \n, then every \n
		// becomes \r\n.
		this.Body = mailMessage.BodyText == null
			? ""
			: mailMessage.BodyText.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\r\n");

		this.IsBodyHtml = mailMessage.HasBodyHtml;

		if (IsBodyHtml)
		{
			this.BodyHtml = mailMessage.BodyHtml;
		}

		// When there is HTML, the plain text body is rebuilt from the HTML instead.
		if (!string.IsNullOrEmpty(BodyHtml))
		{
			// Cleanup BodyHtml for scripts
			BodyHtml = BodyHtml.StripJavaScript(false);

			// Load Body from BodyHtml
			this.Body = Regex.Replace(BodyHtml, @"<img.*?src=\\?""[^""]*?cid:([^""]+?)((@[^""]*?"")|"").*?>", @"[$1]");
			this.Body = StringLib.StripHtml(Body);
		}
	}

	/// <summary>
	/// Convert p7m to eml format
	/// </summary>
	/// <param name="p7mData"></param>
	/// <returns></returns>
	private static MemoryStream? P7mToEml(byte[] p7mData)
	{
		// Verifies the signature only, without checking the certificate chain. Any failure returns
		// null.
		var mm = new Rebex.Mime.MimeMessage();

		try
		{
			var scms = new System.Security.Cryptography.Pkcs.SignedCms();
			scms.Decode(p7mData);
			scms.CheckSignature(verifySignatureOnly: true);

			var data = scms.ContentInfo.Content;

			mm.Load(new MemoryStream(data));

			var ms = new MemoryStream();

			mm.Save(ms);

			return ms;
		}
		catch (Exception)
		{
			return null;
		}
	}
}
