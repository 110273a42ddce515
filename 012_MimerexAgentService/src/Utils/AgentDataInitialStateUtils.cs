namespace Mimerex.AgentService.Utils;

/// <summary>
/// Values of a new agent state; each read of MimerexAgentDeviceId gives a new identifier.
/// </summary>
public static class AgentDataInitialStateUtils
{
    public static string MimerexAgentDeviceId => Guid.NewGuid().ToString();

    public static string AuthenticationCode => string.Empty;

    public static DateTime LastAutoUpdateDate => DateTime.MinValue;

    public static int RestApiContactIntervalMinutes => 60;
}
