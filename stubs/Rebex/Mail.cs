// A replacement for the Rebex mail libraries, written for this project: Rebex.Mail's content types
// Attachment, LinkedResource and AlternateView as the Mimerex code uses them. A message is read
// (Load) and written (Save) as MIME through MimeKit; S/MIME signatures are checked through
// MimeKit's S/MIME support.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Rebex.Mime;
using Rebex.Mime.Headers;

namespace Rebex.Mail
{
    /// <summary>Content held by an attachment, a linked resource or an alternate view.</summary>
    public abstract class MailContent
    {
        protected byte[] Data = Array.Empty<byte>();

        public ContentType ContentType { get; set; } = new("application/octet-stream");
        public string MediaType => ContentType?.MediaType;
        public MessageId ContentId { get; set; }
        public string FileName { get; set; }
        public MimeOptions Options { get; set; }
        public Encoding DefaultCharset { get; set; }

        /// <summary>The content as a readable stream of its decoded bytes.</summary>
        public Stream GetContentStream() => new MemoryStream(Data, writable: false);

        public long GetContentLength() => Data.Length;

        public void SetContent(Stream content, string fileName, string mediaType)
        {
            using var ms = new MemoryStream();
            content.CopyTo(ms);
            Data = ms.ToArray();
            FileName = fileName;
            ContentType = new ContentType(string.IsNullOrEmpty(mediaType) ? GuessMediaType(fileName) : mediaType);
        }

        public void SetContent(byte[] content, string fileName, string mediaType)
            => SetContent(new MemoryStream(content ?? Array.Empty<byte>()), fileName, mediaType);

        public void SetContent(Stream content, string fileName)
            => SetContent(content, fileName, null);

        /// <summary>Writes the decoded content to a stream.</summary>
        public void Save(Stream output) => output.Write(Data, 0, Data.Length);

        /// <summary>Writes the decoded content to a file.</summary>
        public void Save(string path) => File.WriteAllBytes(path, Data);

        internal byte[] GetBytes() => Data;

        internal static string GuessMediaType(string fileName)
            => string.IsNullOrEmpty(fileName) ? "application/octet-stream" : MimeKit.MimeTypes.GetMimeType(fileName);

        internal static byte[] ReadAll(Stream stream)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        internal MimeKit.MimePart ToMimePart(bool inline)
        {
            var ct = MimeKit.ContentType.Parse(ContentType?.ToString() ?? "application/octet-stream");
            var part = new MimeKit.MimePart(ct)
            {
                Content = new MimeKit.MimeContent(new MemoryStream(Data)),
                ContentTransferEncoding = (Options & MimeOptions.UseQuotedPrintable) != 0 && ct.MediaType == "text"
                    ? MimeKit.ContentEncoding.QuotedPrintable
                    : MimeKit.ContentEncoding.Base64,
                ContentDisposition = new MimeKit.ContentDisposition(inline ? MimeKit.ContentDisposition.Inline : MimeKit.ContentDisposition.Attachment),
            };
            if (!string.IsNullOrEmpty(FileName))
                part.FileName = FileName;
            if (!string.IsNullOrEmpty(ContentId))
                part.ContentId = ContentId;
            return part;
        }

        internal void FillFrom(MimeKit.MimePart part)
        {
            using var ms = new MemoryStream();
            part.Content?.DecodeTo(ms);
            Data = ms.ToArray();
            FileName = part.FileName;
            ContentId = part.ContentId;
            ContentType = new ContentType(part.ContentType.ToString().Replace("Content-Type:", "").Trim());
        }
    }

    /// <summary>A file attached to a message.</summary>
    public class Attachment : MailContent
    {
        public Attachment()
        {
        }

        public Attachment(string path)
        {
            using var fs = File.OpenRead(path);
            SetContent(fs, Path.GetFileName(path), null);
        }

        public Attachment(Stream content, string fileName)
        {
            SetContent(content, fileName, null);
        }

        public Attachment(Stream content, string fileName, string mediaType)
        {
            SetContent(content, fileName, mediaType);
        }

        public string DisplayName { get => FileName; set => FileName = value; }
    }

    /// <summary>An inline part of an HTML body (e.g. a picture referenced by "cid:").</summary>
    public class LinkedResource : MailContent
    {
        public LinkedResource()
        {
        }

        public LinkedResource(string path, string mediaType)
        {
            using var fs = File.OpenRead(path);
            SetContent(fs, Path.GetFileName(path), mediaType);
        }

        public LinkedResource(Stream content, string mediaType)
        {
            SetContent(content, null, mediaType);
        }

        public LinkedResource(Stream content, string fileName, string mediaType)
        {
            SetContent(content, fileName, mediaType);
        }
    }

    /// <summary>One form of the message body (text/plain or text/html).</summary>
    public class AlternateView : MailContent
    {
        public AlternateView()
        {
            ContentType = new ContentType("text/plain");
        }

        public AlternateView(string text, string mediaType)
        {
            SetContent(text, mediaType, Encoding.UTF8);
        }

        public void SetContent(string text, string mediaType, Encoding encoding)
        {
            encoding ??= Encoding.UTF8;
            Data = encoding.GetBytes(text ?? "");
            ContentType = new ContentType(mediaType ?? "text/plain");
            ContentType.Parameters["charset"] = encoding.WebName;
        }

        public void SetContent(string text)
            => SetContent(text, ContentType?.MediaType ?? "text/plain", Encoding.UTF8);

        /// <summary>The view's text.</summary>
        public string ContentString
        {
            get
            {
                Encoding enc = Encoding.UTF8;
                try
                {
                    if (ContentType?.CharSet != null)
                        enc = Encoding.GetEncoding(ContentType.CharSet);
                }
                catch (ArgumentException)
                {
                }
                return enc.GetString(Data);
            }
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    public class LinkedResourceCollection : List<LinkedResource>
    {
    }

    public class AlternateViewCollection : List<AlternateView>
    {
    }

    /// <summary>The result of checking a message's signature.</summary>
    public class MailSignatureValidity
    {
        internal MailSignatureValidity(bool valid, string status)
        {
            Valid = valid;
            Status = status;
        }

        public bool Valid { get; }
        public string Status { get; }

        public override string ToString() => Status;
    }

    /// <summary>The priority a message is sent with.</summary>
    public enum MailPriority
    {
        Normal = 0,
        Low = 1,
        High = 2,
    }

    /// <summary>How a message is saved.</summary>
    public enum MailFormat
    {
        /// <summary>
        /// This stub offers MIME as its only format; Rebex's MailFormat also has a non-MIME format.
        /// </summary>
        Mime = 0,
    }
}
