/*
 * Command-line options with fixed numeric values, from help to update.
 */
namespace Mimerex.AgentService.Utils;

public enum CmdParam
{
    Help = 0,

    DeviceScan = 1,

    SoftwareFullScan = 2,

    SoftwareNormalScan = 3,

    OutputFolder = 4,

    SilentMode = 5,

    LogFile = 6,

    Verbosity = 7,

    Update = 8,
}
