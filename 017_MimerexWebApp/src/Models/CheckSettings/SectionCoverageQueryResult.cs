/*
 * A query row pairing a person's name with a section's id and name.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class SectionCoverageQueryResult
{
    public string PersonName { get; set; }

    public int SectionId { get; set; }

    public string SectionName { get; set; }
}
