namespace Mimerex.API.AM.Model.AssetSettings;

/// <summary>
/// A localized asset assignment message (from vAssetAssignmentSettingsLoc) with the localized word
/// that replaces the "my asset" tag in its text.
/// </summary>
public class MessageModel
{
    public string Subject { get; set; }

    /// <summary>HTML text of the message.</summary>
    public string Text { get; set; }

    /// <summary>Localized "My asset" (StringLoc 150); null when the locale has no string.</summary>
    public string MyAsset { get; set; }
}
