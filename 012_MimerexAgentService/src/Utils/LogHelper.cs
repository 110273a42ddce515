/*
 * Configures NLog at startup from command-line switches and reports whether Windows Event Log
 * output is usable. When run from a console, RunCmdCommands parses the arguments and applies them
 * in order: help (which exits the process), then console logging on or off, then an optional log
 * file. Each step catches its own errors and prints them in red rather than throwing, so a bad
 * switch does not stop startup. All changes go to the live LogManager configuration and are pushed
 * to loggers that already exist.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using LogLevel = NLog.LogLevel;
using System.Diagnostics;
using System.Management;

namespace Mimerex.AgentService.Utils;
public static class LogHelper
{
    /// <summary>
    /// True only when the Application log can be read and at least one logging rule routes to an
    /// EventLogTarget.
    /// </summary>
    public static bool ShouldCreateEventLogRecord()
    {
        return IsEventViewerAvailable() && HasEventLogTarget();
    }

    public static bool IsEventViewerAvailable()
    {
        try
        {
            // Reading Entries forces real access to the log; any exception from opening or reading
            // it yields false.
            using var eventLog = new EventLog("Application");
            _ = eventLog.Entries;
            return true;
        }
        catch
        {
            return false;
        }
    }
    public static bool HasEventLogTarget()
    {
        var config = LogManager.Configuration;
        if (config == null)
        {
            return false;
        }

        // A target that no rule references produces no output, so only targets attached to a rule
        // count; only rules at the top level of LoggingRules are examined.
        var eventLogTargets = config.AllTargets.OfType<EventLogTarget>().ToList();
        if (eventLogTargets.Count == 0)
        {
            return false;
        }

        foreach (var rule in config.LoggingRules)
        {
            foreach (var target in eventLogTargets)
            {
                if (rule.Targets.Contains(target))
                {
                    return true;
                }
            }
        }

        return false;
    }

    #region CMD params
    public static void RunCmdCommands()
    {
        if (CmdLine.RunningFromConsole())
        {
            var cmdLine = new CmdLine();
            cmdLine.Parse(CmdLine.GetParams());

            // Help goes first because it exits the process; console and file settings are applied
            // only when it does not.
            DisplayHelp(cmdLine);
            DisableConsoleLogging(cmdLine);
            WriteLogsToFile(cmdLine);
        }
    }

    public static void DisableConsoleLogging(CmdLine cmdLine)
    {
        try
        {
            // Silent mode removes every rule that writes to the "Console" target, leaving the
            // target itself defined but unused.
            if (cmdLine[CmdParam.SilentMode].IsPresent)
            {
                var config = LogManager.Configuration;
                if (config != null)
                {
                    var consoleTarget = config.FindTargetByName("Console");

                    if (consoleTarget != null)
                    {
                        var rulesToRemove = config.LoggingRules
                            .Where(rule => rule.Targets.Contains(consoleTarget))
                            .ToList();

                        foreach (var rule in rulesToRemove)
                        {
                            config.LoggingRules.Remove(rule);
                        }

                        LogManager.ReconfigExistingLoggers();
                    }
                }
            }
            else
            {
                // Without silent mode, a console target writing Info and above is added when the
                // configuration has none; an existing "Console" target is left as it is.
                if (CmdLine.RunningFromConsole())
                {
                    var config = LogManager.Configuration;
                    if (config != null)
                    {
                        var consoleTarget = config.FindTargetByName("Console");

                        if (consoleTarget == null)
                        {
                            var newConsoleTarget = new ConsoleTarget("Console")
                            {
                                Layout = "${time} | ${level:uppercase=true} | ${callsite} ${message}${newline}" +
                                         "${newline}" +
                                         "${exception:format=ToString,Data:exceptionDataSeparator=${newline}:separator=${newline}${newline}}"
                            };

                            config.AddTarget(newConsoleTarget);
                            var newRule = new LoggingRule("*", LogLevel.Info, newConsoleTarget);
                            config.LoggingRules.Add(newRule);

                            // Reassigning Configuration and then reconfiguring makes loggers
                            // created earlier pick up the new target.
                            LogManager.Configuration = config;
                            LogManager.ReconfigExistingLoggers();
                        }
                    }
                }
            }
        }
        catch
        {
            WriteRedLine("Error: Disabling console logging not successful.");
        }
    }
    public static void WriteLogsToFile(CmdLine cmdLine)
    {
        try
        {
            if (cmdLine[CmdParam.LogFile].IsPresent)
            {
                var logFilePath = cmdLine[CmdParam.LogFile].Value;

                if (!string.IsNullOrEmpty(logFilePath))
                {
                    CheckAndEmptyExistingFile(logFilePath);

                    // With no configuration loaded a fresh one is created, so /l also works
                    // without a config file.
                    var config = LogManager.Configuration ?? new LoggingConfiguration();
                    var fileTarget = config.FindTargetByName<FileTarget>("cmdFile");

                    // A "cmdFile" target that already exists only has its file name replaced; its
                    // rule and level stay as they were, so /v has no effect in that case.
                    if (fileTarget == null)
                    {
                        fileTarget = new FileTarget("cmdFile")
                        {
                            FileName = logFilePath,
                            Layout = "${longdate} | ${level:uppercase=true} | ${callsite} ${message}${newline}" +
                                     "${exception:format=ToString,Data:exceptionDataSeparator=${newline}:separator=${newline}}"
                        };

                        config.AddTarget(fileTarget);
                        var rule = new LoggingRule("*", GetNLogLevel(cmdLine), fileTarget);
                        config.LoggingRules.Add(rule);
                    }
                    else
                    {
                        fileTarget.FileName = logFilePath;
                    }

                    LogManager.Configuration = config;
                    LogManager.ReconfigExistingLoggers();
                    Console.WriteLine("Logging to file: " + logFilePath);
                    return;
                }
                // Reached when /l is present with an empty value or none.
                WriteRedLine("Error: Log file path is empty.");
            }
        }
        catch (Exception ex)
        {
            WriteRedLine("Error: Writing logs to the file failed. " + ex.Message);
        }
    }

    /// <summary>
    /// Truncates an existing file so each run starts with an empty log. For this check a relative
    /// path is resolved against the application base directory, e.g. "scan.log" becomes
    /// BaseDirectory\scan.log.
    /// </summary>
    private static void CheckAndEmptyExistingFile(string logFilePath)
    {
        if (!Path.IsPathRooted(logFilePath))
        {
            var baseDirectory = AppContext.BaseDirectory;
            logFilePath = Path.Combine(baseDirectory, logFilePath);
        }

        if (File.Exists(logFilePath))
        {
            File.WriteAllText(logFilePath, string.Empty);
        }
    }

    /// <summary>
    /// Maps /v to a minimum level: "0" Warn, "1" Info, "2" Debug. An absent value or any other,
    /// e.g. "3", falls back to Info.
    /// </summary>
    private static LogLevel GetNLogLevel(CmdLine cmdLine)
    {
        return cmdLine[CmdParam.Verbosity].Value switch
        {
            "0" => LogLevel.Warn,
            "1" => LogLevel.Info,
            "2" => LogLevel.Debug,
            _ => LogLevel.Info
        };
    }
    public static void DisplayHelp(CmdLine cmdLine)
    {
        try
        {
            if (cmdLine[CmdParam.Help].IsPresent)
            {
                Console.WriteLine("Command Line Parameters:");
                Console.WriteLine("/dd - Instant scan of the device on the computer where the Agent is running.");
                Console.WriteLine("/dsw - Instant full software scan on the computer.");
                Console.WriteLine("/dssw - Instant normal software scan on the computer.");
                Console.WriteLine("/f [path] - Output folder for scan files (used with /df).");
                Console.WriteLine("/l [file] - Log file path.");
                Console.WriteLine("/v [number] - Logging detail level (0 = Status and errors, 1 = Normal, 2 = Full).");
                Console.WriteLine("/s - Silent mode (no console output).");
                Console.WriteLine("/h - Display this help message.");
                Console.WriteLine("/u - Update configuration data.");
                // Ends the process with code 0, so nothing after the help text runs.
                Environment.Exit(0);
            }
        }
        catch
        {
            WriteRedLine("Error: Displaying help not successful.");
        }
    }
    #endregion CMD params

    #region Write to console
    /// <summary>
    /// Prints the text in red followed by a blank line, then restores the console's colors.
    /// </summary>
    public static void WriteRedLine(string str)
    {
        Console.ForegroundColor = ConsoleColor.Red;
        Console.WriteLine(str);
        Console.WriteLine();
        Console.ResetColor();
    }
    public static void WriteGreenLine(string str)
    {
        Console.ForegroundColor = ConsoleColor.Green;
        Console.WriteLine(str);
        Console.WriteLine();
        Console.ResetColor();
    }
    #endregion Write to console
}
