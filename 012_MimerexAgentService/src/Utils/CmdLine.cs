// Class CmdLine - helps parsing command line parameters of the agent.
//
// USAGE
//
// 1. Create an instance of the CmdLine class; the agent's own switches (CmdParam) are known at once.
// 2. Register further parameters with AddParam() method.
// 3. Parse command line with Parse() method.
// 4. Use the indexer [CmdParam] and GetStringValue() to access command line parameters.
//
// FEATURES AND LIMITATIONS
//
// + Switches start with a '-' or '/', names are compared case-insensitively; a '/' argument that
//   names no switch is the value of the switch before it (an absolute path).
// + Returns a string of the parameter value when the parameter is present, null otherwise.
using Mimerex.AgentService.Exceptions;

namespace Mimerex.AgentService.Utils;

/// <summary>
/// Parser for switches that start with '-' or '/', each optionally followed by one value.
/// Dispose does nothing.
/// </summary>
public class CmdLine : IDisposable
{
    /// <summary>
    /// Switch names of the agent's parameters, as the help text (LogHelper.DisplayHelp) lists them.
    /// </summary>
    private static readonly Dictionary<CmdParam, string> AgentParamNames = new()
    {
        [CmdParam.Help] = "h",
        [CmdParam.DeviceScan] = "dd",
        [CmdParam.SoftwareFullScan] = "dsw",
        [CmdParam.SoftwareNormalScan] = "dssw",
        [CmdParam.OutputFolder] = "f",
        [CmdParam.SilentMode] = "s",
        [CmdParam.LogFile] = "l",
        [CmdParam.Verbosity] = "v",
        [CmdParam.Update] = "u",
    };

    private readonly Dictionary<CmdParam, CmdLineParameter> agentParams;
    private readonly Dictionary<int, CmdLineParameter> cmdLineParams = [];

    public CmdLine()
    {
        agentParams = AgentParamNames.ToDictionary(p => p.Key, p => new CmdLineParameter { Name = p.Value });
    }

    /// <summary>
    /// Started interactively with parameters; a service (or a start without parameters) is not.
    /// </summary>
    public static bool RunningFromConsole()
    {
        return Environment.UserInteractive && GetParams().Length > 0;
    }

    /// <summary>
    /// The program's arguments, without the program itself.
    /// </summary>
    public static string[] GetParams()
    {
        return Environment.GetCommandLineArgs().Skip(1).ToArray();
    }

    /// <summary>
    /// Throws InvalidOperationException if the id or the name is already registered.
    /// </summary>
    public void AddParam(string param, int cmd)
    {
        if (cmdLineParams.ContainsKey(cmd) || AllParams().Any(p => string.Equals(p.Name, param, StringComparison.OrdinalIgnoreCase)))
            throw new InvalidOperationException();

        cmdLineParams.Add(cmd, new CmdLineParameter { Name = param });
    }

    /// <summary>
    /// For example, {"/f", "out", "/dd"} sets f's Value to "out" and marks dd present. A repeated
    /// switch, an unknown switch, or a value with no pending switch throws CmdLineException.
    /// </summary>
    public void Parse(string[] cmdline)
    {
        CmdLineParameter? mode = null;

        foreach (string commandline in cmdline)
        {
            if (commandline.Length > 0 && (commandline[0] == '-' || commandline[0] == '/'))
            {
                string param = commandline.Substring(1);
                var cmdLineParam = AllParams().FirstOrDefault(p => string.Equals(p.Name, param, StringComparison.OrdinalIgnoreCase));
                if (cmdLineParam == null)
                {
                    // An absolute path such as "/tmp/out" after a switch is that switch's value.
                    if (mode != null && commandline[0] == '/')
                    {
                        mode.Value = commandline;
                        mode = null;
                        continue;
                    }
                    throw new CmdLineException(string.Format("Error: unknown parameter '{0}'", param));
                }

                if (cmdLineParam.IsPresent)
                    throw new CmdLineException(string.Format("Error: multiple definition of '{0}'", param));

                cmdLineParam.IsPresent = true;
                mode = cmdLineParam;
                continue;
            }

            // Not switch
            if (mode == null)
                throw new CmdLineException(string.Format("Error: unbound value '{0}'", commandline));

            mode.Value = commandline;
            mode = null;
        }
    }

    public string? GetStringValue(int cmd)
    {
        return cmdLineParams[cmd].Value;
    }

    public CmdLineParameter this[CmdParam cmd] => agentParams[cmd];

    private IEnumerable<CmdLineParameter> AllParams() => agentParams.Values.Concat(cmdLineParams.Values);

    public void Dispose()
    {
    }

    public class CmdLineParameter
    {
        public string Name = "";
        public bool IsPresent;
        public string? Value;
    }
}
