
namespace Mimerex.Service.Models.AM.AssetCheck;

/// <summary>
/// Data for printing a handover protocol from a chosen print template. Only the template ID and
/// name are required; every author and "from" field may be null. The "from" side can be a person, a
/// room or a warehouse, so a personal number does not apply to every case.
/// </summary>
public class HandoverProtocolModel
{
    /// <summary>
    /// ID šablony pro tisk
    /// </summary>
    public required int PrintReportTemplateId { get; set; }

    /// <summary>
    /// Název šablony pro tisk
    /// </summary>
    public required string PrintReportTemplateName { get; set; }

    // Autorská osoba (vždy osoba uživatel, tj. lngNodeTypeId = NodeTypeConstants.Person)
    /// <summary>
    /// ID autorské osoby (vždy osoba uživatel, tj. lngNodeTypeId = NodeTypeConstants.Person)
    /// </summary>
    public int? AuthorNodeId { get; set; }

    /// <summary>
    /// Jméno autorské osoby (lngNodeTypeId = NodeTypeConstants.Person)
    /// </summary>
    public string? AuthorName { get; set; }

    /// <summary>
    /// Lokalita autorské osoby (lngNodeTypeId = NodeTypeConstants.Person)
    /// </summary>
    public string? AuthorLocation { get; set; }

    /// <summary>
    /// Osobní číslo autorské osoby (lngNodeTypeId = NodeTypeConstants.Person)
    /// </summary>
    public string? AuthorPersonalNumber { get; set; }

    // Osoba, ze které předáváme
    /// <summary>
    /// ID osoby, ze které předáváme (může být osoba uživatel, místnost nebo sklad, tj. lngNodeTypeId = NodeTypeConstants.Person, NodeTypeConstants.Room nebo NodeTypeConstants.Warehouse):
    /// - pokud je uživatel, pak je to uživatel, který byl přiřazen k HW assetu před touto akcí
    /// - pokud je místnost, pak je to vybraná místnost
    /// - pokud je sklad, pak je to vybraný sklad
    /// </summary>
    public int? FromNodeId { get; set; }

    /// <summary>
    /// Jméno, na které jsme předávali (resp. jméno osoby uživatel, místnost nebo sklad):
    /// </summary>
    public string? FromName { get; set; }

    /// <summary>
    /// Lokalita, na které jsme předávali (resp. lokalita osoby uživatel, místnost nebo sklad):
    /// </summary>
    public string? FromLocation { get; set; }

    /// <summary>
    /// Osobní číslo, na které jsme předávali (zjištěné ze zadané osoby, která bude iniciátorem předání):
    /// </summary>
    public string? FromPersonalNumber { get; set; }
}
