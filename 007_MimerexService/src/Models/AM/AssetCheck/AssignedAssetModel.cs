namespace Mimerex.Service.Models.AM.AssetCheck;

/// <summary>
/// An asset assigned to a responsible person. ChangeDate is required but nullable, so every
/// initializer must set it, even to null when no date is known. Comment is only written to history.
/// </summary>
public class AssignedAssetModel
{
    /// <summary>
    /// Identifikátor položky nebo skupiny
    /// </summary>
    public required int NodeId { get; set; }

    /// <summary>
    /// Název
    /// </summary>
    public required string NodeName { get; set; }

    /// <summary>
    /// Datum změny
    /// </summary>
    public required DateTime? ChangeDate { get; set; }

    /// <summary>
    /// Osoba, která má vedenou práci s položkou
    /// </summary>
    public required int ResponsiblePersonId { get; set; }

    /// <summary>
    /// Autor změny
    /// </summary>
    public required int AuthorPersonId { get; set; }

    /// <summary>
    /// Poznámka, avšak na VP se tato nevypisuje, pouze v historii
    /// </summary>
    public string? Comment { get; set; }
}
