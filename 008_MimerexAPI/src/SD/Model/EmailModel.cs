using System;

namespace Mimerex.API.SD.Model;

/// <summary>
/// One e-mail recipient: an address with an optional display name. Two recipients are equal when
/// their addresses are (case-insensitively); the name does not count. As text it is
/// "Name &lt;address&gt;", or the bare address when there is no name.
/// </summary>
public class EmailModel : IEquatable<EmailModel>
{
    public EmailModel(string address, string name = null)
    {
        Address = address;
        Text = name;
    }

    public string Address { get; }

    public string Text { get; }

    public override string ToString()
    {
        return string.IsNullOrWhiteSpace(Text) ? Address : $"{Text} <{Address}>";
    }

    public static implicit operator string(EmailModel email) => email?.ToString();

    public bool Equals(EmailModel other)
    {
        return other is not null && string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase);
    }

    public override bool Equals(object obj) => Equals(obj as EmailModel);

    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Address ?? string.Empty);
}
