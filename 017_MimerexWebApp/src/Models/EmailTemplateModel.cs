/*
 * Two immutable records carry per-asset confirmation data; each passes Id, Found and Check to
 * AssetConfirmationBaseRecord, keeps its own copies, and pairs a JSON constructor with a matching
 * Deconstruct.
 */
using System.Text.Json.Serialization;

namespace Mimerex.WebApp.Models;

public record AssetAssignmentRecord : AssetConfirmationBaseRecord
{
    public string Found { get; init; }
    public string Check { get; init; }

    /// <summary>
    /// Derived from Found: bool.TryParse accepts "true" or "false" in any letter case, so "True"
    /// gives true, while null, empty or "yes" gives null.
    /// </summary>
    public bool? Accepted
    {
        get
        {
            bool? accepted = null;
            if (bool.TryParse(Found, out bool acceptedValue))
            {
                accepted = acceptedValue;
            }

            return accepted;
        }
    }

    /// <summary>
    /// System.Text.Json binds JSON properties to these parameters by name, so renaming a parameter
    /// changes which field it fills.
    /// </summary>
    [JsonConstructor]
    public AssetAssignmentRecord(int Id, string Found, string Check) : base(Id, Found, Check)
    {
        this.Found = Found;
        this.Check = Check;
    }

    public void Deconstruct(out int Id, out string Found, out string Check)
    {
        Id = this.Id;
        Found = this.Found;
        Check = this.Check;
    }
}

public record AssetCheckRecord : AssetConfirmationBaseRecord
{
    public string Found { get; init; }
    public string Note { get; init; }
    public string Reason { get; init; }
    public string Check { get; init; }

    [JsonConstructor]
    public AssetCheckRecord(string Found, string Note, string Reason, string Check, int Id) : base(Id, Found, Check)
    {
        this.Found = Found;
        this.Note = Note;
        this.Reason = Reason;
        this.Check = Check;
    }

    public void Deconstruct(out string Found, out string Note, out string Reason, out string Check, out int Id)
    {
        Found = this.Found;
        Note = this.Note;
        Reason = this.Reason;
        Check = this.Check;
        Id = this.Id;
    }
}
