namespace Mimerex.AgentService.Utils;

/// <summary>
/// Where the agent keeps its state file (AgentData.json): a folder under the machine-wide
/// application data.
/// </summary>
public static class AgentStateUtils
{
    public static string AppFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MIMEREX Asset Management", "Agent");

    public static string FilePath => Path.Combine(AppFolder, "AgentData.json");
}
