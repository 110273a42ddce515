// The column names of the report sets, read by the query models of this API (and only by
// them) through nameof.
namespace Mimerex.API.Data.Representations.ITSM;

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class OrganizationRepresentation
{
    public string? Address { get; set; }
    public string? AdminUrl { get; set; }
    public string? Fax { get; set; }
    public string? Name { get; set; }
    public string? Phone { get; set; }
    public string? Url { get; set; }
    public string? Website { get; set; }
}

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class PersonRepresentation
{
    public string? AdminUrl { get; set; }
    public DateTimeOffset? Deleted { get; set; }
    public string? Department { get; set; }
    public int? DeputyPersonId { get; set; }
    public bool Disabled { get; set; }
    public int? ManagerPersonId { get; set; }
    public string? Office { get; set; }
    public int? OrganizationId { get; set; }
    public string? Position { get; set; }
    public bool Shared { get; set; }
    public string? Url { get; set; }
}

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class ProcessRepresentation
{
    public string? AdminUrl { get; set; }
    public string? Description { get; set; }
    public string? Name { get; set; }
}
