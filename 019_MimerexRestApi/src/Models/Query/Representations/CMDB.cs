// The column names of the report sets, read by the query models of this API (and only by
// them) through nameof.
namespace Mimerex.API.Data.Representations.CMDB;

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class ObjectLogRepresentation
{
    public string? Message { get; set; }
    public string? Title { get; set; }
    public string? User { get; set; }
}

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class ObjectPersonReadRepresentation
{
    public int? ObjectId { get; set; }
    public int? PersonId { get; set; }
}

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class ObjectRepresentation
{
    public string? LinkDiagramUrl { get; set; }
    public string? Url { get; set; }
    public string? Warning { get; set; }
}

/// <summary>
/// The columns of the report set, by the names the query models take from them.
/// </summary>
public class ObjectRiskManagementRepresentation
{
    public string? Availability { get; set; }
    public string? Confidentiality { get; set; }
    public string? Integrity { get; set; }
}
