namespace Mimerex.Service.Models.AM.AssetCheck;

/// <summary>
/// A checked asset with its responsible person. ChangeDate is required but may be null;
/// ResponsiblePersonId is always required.
/// </summary>
public class AssetCheckModel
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
    /// Osoba, která je materiálně a finančně odpovědná za HW asset, v případě, že je HW asset přiřazen k osobě, tj. lngNodeTypeId = NodeTypeConstants.Person
    /// </summary>
    public required int ResponsiblePersonId { get; set; }
}
