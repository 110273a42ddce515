/*
 * A per-section summary holding a count and a persons text.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class SectionCoverageTestResult
{
    public string SectionName { get; set; }

    public int Count { get; set; }

    public string Persons { get; set; }
}
