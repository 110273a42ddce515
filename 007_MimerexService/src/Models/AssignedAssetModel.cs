/*
 * Data for a node with its optional change date and its responsible and author person ids. Only
 * Comment may be left out at creation.
 */
namespace Mimerex.Service.Models;

public class AssignedAssetModel
{
    public required int NodeId { get; set; }
    public required string NodeName { get; set; }
    public required DateTime? ChangeDate { get; set; }
    public required int ResponsiblePersonId { get; set; }
    public required int AuthorPersonId { get; set; }
    public string? Comment { get; set; }
}
