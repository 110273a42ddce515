/*
 * A query row giving a section's id and name with an application client ID.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class SectionLoadingMessagesQueryResult
{
    public int SectionId { get; set; }
    public string SectionName { get; set; }
    public string ApplicationClientID { get; set; }
}
