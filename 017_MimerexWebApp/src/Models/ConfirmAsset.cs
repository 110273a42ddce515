/*
 * Holds asset-confirmation data. ConfirmAsset is a plain mutable set of a check flag, an id and
 * three text fields. AssetConfirmationBaseRecord is an immutable record built through its JSON
 * constructor; it keeps the check flag as a string and turns it into a bool when read.
 */
using System.Text.Json.Serialization;

namespace Mimerex.WebApp.Models;

public class ConfirmAsset
{
    public bool check { get; set; }
    public int id    { get; set; }
    public string found  { get; set; }
    public string note   { get; set; }
    public string reason { get; set; }
}

public record AssetConfirmationBaseRecord {
    [JsonConstructor]
    public AssetConfirmationBaseRecord(int Id, string ConfirmationStatus, string IsAssetCheckString) {
        this.Id = Id;
        this.ConfirmationStatus = ConfirmationStatus;
        this.IsAssetCheckString = IsAssetCheckString;
    }

    public int Id { get; init; }
    public string ConfirmationStatus { get; init; }
    public string IsAssetCheckString { get; init; }

    /// <summary>
    /// A null string, or text that bool.TryParse rejects, gives false. "true" or "True" gives true,
    /// and "yes" gives false.
    /// </summary>
    public bool IsAssetCheck => (bool?)(IsAssetCheckString != null ? bool.TryParse(IsAssetCheckString, out var isChecked) ? isChecked : null : null) ?? default;

    public void Deconstruct(out int Id, out string ConfirmationStatus, out string IsAssetCheckString) {
        Id = this.Id;
        ConfirmationStatus = this.ConfirmationStatus;
        IsAssetCheckString = this.IsAssetCheckString;
    }
}
