// A replacement for the Rebex mail libraries, written for this project: the header types of
// Rebex.Mime.Headers (mail addresses, message ids, dates, headers, content types) that the Mimerex
// mail code reads and writes. Parsing and formatting go through MimeKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rebex.Mime;

namespace Rebex.Mime.Headers
{
    /// <summary>One mail address, "Display Name &lt;user@host&gt;".</summary>
    public class MailAddress
    {
        public MailAddress(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            if (!MimeKit.MailboxAddress.TryParse(address.Trim(), out MimeKit.MailboxAddress parsed))
                throw new Rebex.Mime.MimeException($"Invalid mail address '{address}'.");
            Address = parsed.Address;
            DisplayName = parsed.Name ?? "";
        }

        public MailAddress(string address, string displayName)
            : this(address)
        {
            DisplayName = displayName ?? "";
        }

        internal MailAddress(MimeKit.MailboxAddress mailbox)
        {
            Address = mailbox.Address;
            DisplayName = mailbox.Name ?? "";
        }

        public string Address { get; set; }
        public string DisplayName { get; set; }

        public string User => Address?.Split('@')[0];
        public string Host => Address != null && Address.Contains('@') ? Address[(Address.LastIndexOf('@') + 1)..] : "";

        internal MimeKit.MailboxAddress ToMailbox() => new(DisplayName ?? "", Address);

        public override string ToString()
            => string.IsNullOrEmpty(DisplayName) ? Address : ToMailbox().ToString();

        public override bool Equals(object obj)
            => obj is MailAddress other && string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase);

        public override int GetHashCode() => (Address ?? "").ToLowerInvariant().GetHashCode();

        public static implicit operator MailAddress(string address) => address == null ? null : new MailAddress(address);
    }

    /// <summary>Base of the header value lists (address lists); the code reads their count.</summary>
    public abstract class HeaderValueCollection
    {
        public abstract int Count { get; }
    }

    /// <summary>A list of mail addresses; a string of addresses is split on ',' and ';'.</summary>
    public class MailAddressCollection : HeaderValueCollection, IList<MailAddress>
    {
        private readonly List<MailAddress> items = new();

        public MailAddressCollection()
        {
        }

        public MailAddressCollection(string addresses)
        {
            Add(addresses);
        }

        internal MailAddressCollection(MimeKit.InternetAddressList list)
        {
            foreach (var mailbox in list.Mailboxes)
                items.Add(new MailAddress(mailbox));
        }

        /// <summary>Adds every address in a string of addresses.</summary>
        public void Add(string addresses)
        {
            if (string.IsNullOrWhiteSpace(addresses))
                return;
            var options = MimeKit.ParserOptions.Default.Clone();
            options.AllowAddressesWithoutDomain = true;
            if (MimeKit.InternetAddressList.TryParse(options, addresses.Replace(';', ','), out MimeKit.InternetAddressList list))
            {
                foreach (var mailbox in list.Mailboxes)
                    items.Add(new MailAddress(mailbox));
                return;
            }
            foreach (var part in addresses.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                items.Add(new MailAddress(part));
        }

        internal void CopyTo(MimeKit.InternetAddressList list)
        {
            foreach (var address in items)
                list.Add(address.ToMailbox());
        }

        public MailAddress this[int index] { get => items[index]; set => items[index] = value; }
        public override int Count => items.Count;
        public bool IsReadOnly => false;
        public void Add(MailAddress item) => items.Add(item);
        public void AddRange(IEnumerable<MailAddress> addresses) => items.AddRange(addresses);
        public void Clear() => items.Clear();
        public bool Contains(MailAddress item) => items.Contains(item);
        public void CopyTo(MailAddress[] array, int arrayIndex) => items.CopyTo(array, arrayIndex);
        public IEnumerator<MailAddress> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
        public int IndexOf(MailAddress item) => items.IndexOf(item);
        public void Insert(int index, MailAddress item) => items.Insert(index, item);
        public bool Remove(MailAddress item) => items.Remove(item);
        public void RemoveAt(int index) => items.RemoveAt(index);

        public override string ToString() => string.Join(", ", items.Select(a => a.ToString()));

        public static implicit operator MailAddressCollection(string addresses) => new(addresses);

        public static implicit operator MailAddressCollection(MailAddress address)
        {
            var collection = new MailAddressCollection();
            if (address != null)
                collection.Add(address);
            return collection;
        }
    }

    /// <summary>A Message-ID value; the empty constructor makes a new unique one.</summary>
    public class MessageId
    {
        public MessageId()
        {
            Id = MimeKit.Utils.MimeUtils.GenerateMessageId();
        }

        public MessageId(string id)
        {
            Id = (id ?? "").Trim().TrimStart('<').TrimEnd('>');
        }

        /// <summary>The id without its angle brackets.</summary>
        public string Id { get; }

        public override string ToString() => string.IsNullOrEmpty(Id) ? "" : "<" + Id + ">";

        public static implicit operator MessageId(string id) => id == null ? null : new MessageId(id);

        /// <summary>The id without angle brackets (as a Content-ID is written).</summary>
        public static implicit operator string(MessageId id) => id?.Id;
    }

    public class MessageIdCollection : List<MessageId>
    {
        public override string ToString() => string.Join(" ", this.Select(m => m.ToString()));
    }

    /// <summary>A date of a message with the time zone it was written in.</summary>
    public class MailDateTime
    {
        public MailDateTime(DateTime dateTime)
        {
            OriginalTime = dateTime.Kind == DateTimeKind.Unspecified
                ? new DateTimeOffset(DateTime.SpecifyKind(dateTime, DateTimeKind.Local))
                : new DateTimeOffset(dateTime);
        }

        public MailDateTime(DateTimeOffset dateTime)
        {
            OriginalTime = dateTime;
        }

        public DateTimeOffset OriginalTime { get; }
        public DateTime UniversalTime => OriginalTime.UtcDateTime;
        public DateTime LocalTime => OriginalTime.LocalDateTime;
        public TimeSpan OriginalOffset => OriginalTime.Offset;

        public override string ToString() => MimeKit.Utils.DateUtils.FormatDate(OriginalTime);
    }

    /// <summary>A media type with its parameters, e.g. "text/plain; charset=utf-8".</summary>
    public class ContentType
    {
        public ContentType(string mediaType)
        {
            if (MimeKit.ContentType.TryParse(mediaType ?? "application/octet-stream", out MimeKit.ContentType parsed))
            {
                MediaType = parsed.MimeType.ToLowerInvariant();
                foreach (var p in parsed.Parameters)
                    Parameters[p.Name] = p.Value;
            }
            else
            {
                MediaType = mediaType;
            }
        }

        public string MediaType { get; set; }
        public Dictionary<string, string> Parameters { get; } = new(StringComparer.OrdinalIgnoreCase);
        public string Boundary => Parameters.TryGetValue("boundary", out var b) ? b : null;
        public string CharSet => Parameters.TryGetValue("charset", out var c) ? c : null;

        public override string ToString()
            => MediaType + string.Concat(Parameters.Select(p => "; " + p.Key + "=\"" + p.Value + "\""));
    }
}

namespace Rebex.Mime
{
    /// <summary>One header of a message: its name, its value and its raw text.</summary>
    public class MimeHeader
    {
        public MimeHeader(string name, object value)
        {
            Name = name;
            Value = value;
        }

        internal MimeHeader(string name, object value, string raw)
            : this(name, value)
        {
            this.raw = raw;
        }

        private readonly string raw;

        public string Name { get; }
        public object Value { get; set; }

        /// <summary>The header's value as text (unfolded, not decoded).</summary>
        public string Raw => raw ?? Value?.ToString() ?? "";

        public override string ToString() => Value?.ToString() ?? "";
    }

    /// <summary>The headers of a message or part, in order; looked up by name, ignoring case.</summary>
    public class MimeHeaderCollection : IEnumerable<MimeHeader>
    {
        private readonly List<MimeHeader> items = new();

        public MimeHeader this[string name] => items.FirstOrDefault(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
        public MimeHeader this[int index] => items[index];
        public int Count => items.Count;

        public void Add(MimeHeader header) => items.Add(header);
        public void Add(string name, object value) => items.Add(new MimeHeader(name, value));
        public void Add(string name, string value) => items.Add(new MimeHeader(name, value));

        /// <summary>Sets the one header of this name (removes others first).</summary>
        public void Set(string name, object value)
        {
            Remove(name);
            Add(name, value);
        }

        public void Remove(string name) => items.RemoveAll(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
        public bool Contains(string name) => this[name] != null;

        /// <summary>Every header of this name, in order.</summary>
        public MimeHeader[] GetAllHeaders(string name)
            => items.Where(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
        public void Clear() => items.Clear();
        public IEnumerator<MimeHeader> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();

        internal static MimeHeaderCollection From(MimeKit.HeaderList headers)
        {
            var collection = new MimeHeaderCollection();
            foreach (var h in headers)
            {
                string raw = Encoding.UTF8.GetString(h.RawValue).Replace("\r\n", "").Replace("\n", "").Trim();
                collection.items.Add(new MimeHeader(h.Field, h.Value, raw));
            }
            return collection;
        }
    }

    /// <summary>Thrown when a message or address cannot be read.</summary>
    public class MimeException : Rebex.Mail.MailException
    {
        public MimeException(string message) : base(message) { }
        public MimeException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>How a message is read and written.</summary>
    [Flags]
    public enum MimeOptions
    {
        None = 0,
        UniqueBoundaries = 1,
        UseMessageCharset = 2,
        DisableTnefSupport = 4,
        RemoveInvalidCharacters = 8,
        UseQuotedPrintable = 16,
        AlwaysWriteDate = 32,
    }
}
