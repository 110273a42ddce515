/*
 * Holds a print report template reference plus optional author and from-side details, each given
 * as node id, name, location and personal number. Only the template id and name are required at
 * creation, and the name may be null.
 */
namespace Mimerex.Service.Models;

public class HandoverProtocolModel
{
    public required int PrintReportTemplateId { get; set; }
    public required string? PrintReportTemplateName { get; set; }
    public int? AuthorNodeId { get; set; }
    public string? AuthorName { get; set; }
    public string? AuthorLocation { get; set; }
    public string? AuthorPersonalNumber { get; set; }
    public int? FromNodeId { get; set; }
    public string? FromName { get; set; }
    public string? FromLocation { get; set; }
    public string? FromPersonalNumber { get; set; }
}
