namespace Mimerex.API.AI.Model;

/// <summary>
/// Values for the [$...$] placeholders of a chat prompt.
/// </summary>
public class PromptVariables
{
    public string UserName { get; set; }
    public string UserOrganization { get; set; }
    public string UserDepartment { get; set; }
    public string UserWorkPosition { get; set; }
    public string UserLanguage { get; set; }
    public string ServiceLanguage { get; set; }
}
