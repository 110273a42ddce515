namespace Mimerex.API.AM.Model;

/// <summary>
/// The person responsible for an object (its own responsible person or the one inherited from a
/// parent), and whether the object sits in a warehouse and has an asset assignment status.
/// </summary>
public class ResponsibleUserModel
{
    public int ObjectId { get; set; }
    public int? PersonId { get; set; }
    public bool IsInWarehouse { get; set; }
    public bool HasAssetAssignmentStatus { get; set; }
}
