namespace Mimerex.Service.Models.AM.AssetCheck;

/// <summary>
/// A returned asset as stored in the database. Unlike AssignedAssetModel, ChangeDate here cannot be
/// null, and the sender's e-mail is required.
/// </summary>
public class ReturnedAssetModel
{
    /// <summary>
    /// Id záznamu v databázi
    /// </summary>
    public required int Id { get; set; }

    /// <summary>
    /// Identifikátor položky nebo skupiny
    /// </summary>
    public required int NodeId { get; set; }

    /// <summary>
    /// Název
    /// </summary>
    public required string NodeName { get; set; }

    /// <summary>
    /// Id osoby, ze které je HW asset vracen
    /// </summary>
    public required int FromPersonId { get; set; }

    /// <summary>
    /// Email osoby, ze které je HW asset vracen
    /// </summary>
    public required string FromPersonEmail { get; set; }

    /// <summary>
    /// Id osoby, která je autorem (na Adminu vždy to je, která provádí akci)
    /// </summary>
    public required int AuthorPersonId { get; set; }

    /// <summary>
    /// Datum a čas vrácení
    /// </summary>
    public required DateTime ChangeDate { get; set; }
}
