/*
 * Finds the built service from the test assembly's folder: the build configuration is the name of
 * that folder's parent, and the root is the nearest ancestor that holds the service project.
 */
namespace Mimerex.Service.Tests;

/// <summary>Where the built service is, from the test's output folder.</summary>
internal static class Paths
{
    public static string Configuration => new DirectoryInfo(AppContext.BaseDirectory).Parent!.Name;

    public static string Root
    {
        get
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // If no ancestor holds the project, dir ends as null and the getter throws.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "007_MimerexService", "Mimerex.Service.csproj")))
                dir = dir.Parent;
            return dir!.FullName;
        }
    }

    public static string ServiceFolder => Path.Combine(Root, "007_MimerexService");

    public static string ServiceDll => Path.Combine(ServiceFolder, "bin", Configuration, "net10.0", "Mimerex.Service.dll");
}
