/*
 * Builds the optional custom-forms project with the dotnet CLI at startup and plugs the resulting
 * assembly into MVC. Load calls the public Compile, which derives the Custom source folder from
 * the application base directory. The private Compile first checks that `dotnet --list-sdks`
 * succeeds and that Custom holds at least one folder other than Build or Templates. It then runs
 * `dotnet build` into a temp output folder, copies the DLL into Custom\Build\bin and deletes the
 * temp folder. Load loads that copy and adds it as an application part, and every child process
 * shares the redirected home, NuGet and AppData folders set by SetDotNetEnvVars.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Loader;
using Mimerex.API.Internal;
using Mimerex.Global;
using Microsoft.AspNetCore.Mvc.ApplicationParts;

namespace Mimerex.WebApp.Infrastructure.Custom;

public class CustomAssembly
{
    /// <summary>
    /// Returns null when nothing was compiled; SetUpDICustom accepts that null and skips
    /// registration, so the result can be passed straight through.
    /// </summary>
    public static Assembly Load(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
    {
        // copyToDest is true so the returned path is the copy in Custom\Build\bin, which still
        // exists after the temp output folder is deleted.
        string assemblyPath = Compile(copyToDest: true);
        if (assemblyPath != null)
        {
            TenantDiagnosticsLog.Get().Info($"Loading assembly from path: {assemblyPath}.");
            
            // The default load context is not collectible, so the loaded custom assembly cannot be
            // unloaded later in the process.
            var assembly = AssemblyLoadContext.Default.LoadFromAssemblyPath(assemblyPath);
            var part = new AssemblyPart(assembly);

            TenantDiagnosticsLog.Get().Info("Registering routes for custom forms.");
            // As an application part, the assembly's controllers are discovered by MVC and get
            // routes; putting them in the DI container is done separately by SetUpDICustom.
            services.AddControllers().ConfigureApplicationPartManager(apm => apm.ApplicationParts.Add(part));

            return assembly;
        }
        TenantDiagnosticsLog.Get().Info("Custom forms will not be available. No assembly was compiled.");
        return null;
    }

    public static string Compile(bool copyToDest)
    {
        TenantDiagnosticsLog.Get().Info($"Custom forms compilation is starting. Copy to destination: \"{copyToDest}\".");

        // Removing "\bin" turns a base directory such as C:\app\bin\Release\ into C:\app\Release\,
        // and Custom is looked up under that; Replace is case-sensitive and removes every
        // occurrence, not only the last.
        var baseDir = AppDomain.CurrentDomain.BaseDirectory.ToString().Replace("\\bin", "");
        var sourcePath = Path.Combine(baseDir, "Custom");

        TenantDiagnosticsLog.Get().Info($"Source path for custom forms: \"{sourcePath}\".");
        return Compile(sourcePath, copyToDest);
    }


    /// <summary>
    /// Returns null when the SDK or folder check fails or no matching DLL is produced; any
    /// exception inside the try, including a failed build, is rethrown as an HTTP 500.
    /// </summary>
    private static string Compile(string sourcePath, bool copyToDest)
    {
        // The checks short-circuit, so when no SDK is found the folder check does not run and only
        // the SDK message is logged.
        if (!IsSdkInstalled() || !HasCustomFolders(sourcePath)) return null;

        try
        {
            // call "dotnet build" from the command line
            string dotnetCommand = "dotnet";
            string configuration = "Release";

            // create path for Output in the temp directory
            string customBuildOutputPath = Path.Combine(Path.GetTempPath(), "Mimerex.WebApp.Custom", "Output");
            // The output folder is a fixed path under the temp directory, shared by every run;
            // --no-incremental forces a full rebuild each time.
            Directory.CreateDirectory(customBuildOutputPath);

            // The config clears all package sources, and --configfile makes restore use it, so
            // restore has no package source to download from.
            string nugetConfigPath = GetOrCreateNuGetConfig();

            var processStartInfo = new ProcessStartInfo
            {
                FileName = dotnetCommand,
                // use --configfile to avoid triggering file access checks for nuget.config files in apps data folder
                Arguments = $"build Build\\Mimerex.WebApp.Custom.csproj --no-incremental --configuration {configuration} --output \"{customBuildOutputPath}\" --configfile \"{nugetConfigPath}\"",
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                WorkingDirectory = sourcePath,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Environment variables must be set before Start, because the child process takes its
            // environment when it is started.
            SetDotNetEnvVars(processStartInfo);

            var process = new Process { StartInfo = processStartInfo, EnableRaisingEvents = true };
            TenantDiagnosticsLog.Get().Info($"Running compilation process: {processStartInfo.FileName} {processStartInfo.Arguments}.");
            process.Start();

            // Standard error is read in the background while standard output is read to the end,
            // and both before WaitForExit.
            var errorTask = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            string error = errorTask.Result;
            process.WaitForExit();

            TenantDiagnosticsLog.Get().Info($"Compilation process finished with exit code {process.ExitCode}.");
            // A non-zero exit code becomes an exception carrying both captured streams; the outer
            // catch turns it into a 500 CustomHttpException.
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"Build failed.{Environment.NewLine} Output:{Environment.NewLine}{output}{Environment.NewLine}{Environment.NewLine}Error:{Environment.NewLine}{error}");
            }

            // Find the DLL file in the output path
            var assemblyPath = Directory.GetFiles(customBuildOutputPath, "Mimerex.WebApp.Custom*.dll").FirstOrDefault();
            // The pattern Mimerex.WebApp.Custom*.dll can match several files; FirstOrDefault takes
            // whichever one GetFiles lists first.
            if (assemblyPath == null)
            {
                TenantDiagnosticsLog.Get().Info($"No Mimerex.WebApp.Custom.dll found in the output path.");
                return null;
            }

            // The destination is relative to sourcePath, so it resolves to Custom\Build\bin beside
            // the project file.
            var destPath = Path.Combine(sourcePath, "Build\\bin");
            var destAssemblyPath = Path.Combine(destPath, Path.GetFileName(assemblyPath));
            // Old matching DLLs are deleted first; a file that cannot be deleted for lack of
            // access is only logged, and File.Copy with overwrite true still replaces a file with
            // the same name.
            if (copyToDest)
            {
                if (Directory.Exists(destPath))
                {
                    TenantDiagnosticsLog.Get().Info("Cleaning up old custom assembly files in: " + destPath);
                    foreach (var file in Directory.GetFiles(destPath, "Mimerex.WebApp.Custom*.dll"))
                    {
                        try
                        {
                            TenantDiagnosticsLog.Get().Info("Deleting old custom assembly file: " + file);
                            File.Delete(file);
                        }
                        catch (UnauthorizedAccessException exception)
                        {
                            TenantDiagnosticsLog.Get().Info("Could not delete old custom assembly file: " + exception.Message);
                        }
                    }
                }
                else
                {
                    Directory.CreateDirectory(destPath);
                }

                TenantDiagnosticsLog.Get().Info($"Copying new custom assembly file to: {destAssemblyPath}");
                File.Copy(assemblyPath, destAssemblyPath, true);
            }

            TenantDiagnosticsLog.Get().Info("Cleaning up temporary files in: " + customBuildOutputPath);
            // Deleting the whole output folder means the next build starts empty, so the DLL
            // search cannot pick up a file from an earlier run.
            Directory.Delete(customBuildOutputPath, true);

            return destAssemblyPath;
        }
        catch (Exception exception)
        {
            // Every failure reaches callers as an HTTP 500 CustomHttpException built from
            // ExplodeException of the original exception.
            throw new CustomHttpException(System.Net.HttpStatusCode.InternalServerError, exception.ExplodeException());
        }
    }

    /// <summary>
    /// Points the CLI home, NuGet global packages, NuGet HTTP cache and AppData at folders under
    /// the temp directory, creating them first, and turns off first-run setup, telemetry and the
    /// logo banner; both the SDK check and the build use it, so packages already restored there are
    /// reused.
    /// </summary>
    private static void SetDotNetEnvVars(ProcessStartInfo si)
    {
        string buildTempPath = Path.Combine(Path.GetTempPath(), "mimerex-dotnet-build");
        string tempHomeDirectory = Path.Combine(buildTempPath, "dotnet-cli-home");
        string customBuildNuGetPackages = Path.Combine(buildTempPath, "nuget-packages");
        string customBuildNuGetCachePath = Path.Combine(buildTempPath, "nuget-http-cache");
        string customBuildAppData = Path.Combine(buildTempPath, "appdata");

        Directory.CreateDirectory(tempHomeDirectory);
        Directory.CreateDirectory(customBuildNuGetPackages);
        Directory.CreateDirectory(customBuildNuGetCachePath);
        Directory.CreateDirectory(customBuildAppData);

        si.EnvironmentVariables["DOTNET_CLI_HOME"] = tempHomeDirectory;
        si.EnvironmentVariables["NUGET_PACKAGES"] = customBuildNuGetPackages;
        si.EnvironmentVariables["NUGET_HTTP_CACHE_PATH"] = customBuildNuGetCachePath;
        si.EnvironmentVariables["APPDATA"] = customBuildAppData; // avoid file access check for nuget.config files in apps data folder
        si.EnvironmentVariables["DOTNET_SKIP_FIRST_TIME_EXPERIENCE"] = "1";
        si.EnvironmentVariables["DOTNET_CLI_TELEMETRY_OPTOUT"] = "1";
        si.EnvironmentVariables["DOTNET_NOLOGO"] = "1";
    }

    /// <summary>
    /// The file is written only when missing; an existing file at that path is reused as it stands,
    /// whatever it contains.
    /// </summary>
    private static string GetOrCreateNuGetConfig()
    {
        // Create a minimal NuGet.Config in the temp directory
        var configPath = Path.Combine(Path.GetTempPath(), "mimerex-dotnet-build", "NuGet.Config");
        if (!File.Exists(configPath))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(configPath)); // ensure it exists
            File.WriteAllText(configPath, @"<?xml version=""1.0"" encoding=""utf-8""?><configuration><packageSources><clear /></packageSources></configuration>");
        }
        return configPath;
    }

    /// <summary>
    /// Any exception, for example when no dotnet executable can be started, is swallowed and
    /// treated as no SDK; success needs exit code 0 and non-blank output, so a run that lists
    /// nothing counts as not installed.
    /// </summary>
    private static bool IsSdkInstalled()
    { 
        try
        {
            var si = new ProcessStartInfo
            {
                FileName = "dotnet",
                Arguments = "--list-sdks",
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            SetDotNetEnvVars(si);
            var process = new Process { StartInfo = si, EnableRaisingEvents = true };

            process.Start();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode == 0 && !string.IsNullOrWhiteSpace(output))
            {
                TenantDiagnosticsLog.Get().Info(".NET SDK is Installed. \"dotnet --list-sdks\" returned " + output);
                return true;
            }
        }
        catch { }
        TenantDiagnosticsLog.Get().Info("No .NET SDK is Installed. Compilation skipped.");
        return false;
    }

    /// <summary>
    /// Only subfolders count, and Build and Templates are excluded case-insensitively: a Custom
    /// folder holding just Build and Templates yields false, and adding an Orders folder yields
    /// true; loose files in Custom are ignored.
    /// </summary>
    private static bool HasCustomFolders(string sourcePath)
    {
        if (!Directory.Exists(sourcePath))
        {
            TenantDiagnosticsLog.Get().Info("Custom forms source path doesn't exist. Compilation skipped.");
            return false;
        }
        var excludedFolders = new[] { "Build", "Templates" }; // exclude folders that are not relevant for custom pages
        var subdirectories = Directory.GetDirectories(sourcePath);
        var hasCustomFolders = subdirectories.Any(dir => !excludedFolders.Contains(Path.GetFileName(dir), StringComparer.OrdinalIgnoreCase));
        if (!hasCustomFolders)
        {
            TenantDiagnosticsLog.Get().Info("No custom forms found in the source path. Compilation skipped.");
        }
        return hasCustomFolders;
    }
}
