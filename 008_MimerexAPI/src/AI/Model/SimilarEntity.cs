namespace Mimerex.API.AI.Model;

/// <summary>
/// An entity the assistant offers as related to a ticket: its id, name, description and icon,
/// with its similarity in percent and, for services and objects, their major incident score.
/// </summary>
public class SimilarEntity
{
    public int Id { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public int? IconId { get; set; }
    public double? Similarity { get; set; }
    public double MajorIncidentScore { get; set; }
}
