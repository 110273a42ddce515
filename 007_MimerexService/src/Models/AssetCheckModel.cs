/*
 * Plain data for a node, with its optional change date and responsible person; every property is
 * required at creation.
 */
namespace Mimerex.Service.Models;

public class AssetCheckModel
{
    public required int NodeId { get; set; }
    public required string NodeName { get; set; }
    public required DateTime? ChangeDate { get; set; }
    public required int ResponsiblePersonId { get; set; }
}
