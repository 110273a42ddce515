/*
 * Pairs a section name with an application client ID for results.
 */
namespace Mimerex.WebApp.Models.CheckSettings;

public class SectionLoadingMessagesTestResult
{
    public string SectionName { get; set; }

    public string ApplicationClientID { get; set; }
}
