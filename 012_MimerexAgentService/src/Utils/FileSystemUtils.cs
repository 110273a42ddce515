/*
 * Derives the Update folder and the installer path next to the executing assembly; both outputs
 * are empty strings when the assembly's directory cannot be determined.
 */
using System.IO;
using System.Reflection;

namespace Mimerex.AgentService.Utils;

class FileSystemUtils
{
    public static void GetUpdateFolder(out string folderPath, out string msiPath)
    {
        var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (location == null)
        {
            folderPath = string.Empty;
            msiPath = string.Empty;
            return;
        }

        folderPath = Path.Combine(location, "Update");
        msiPath = Path.Combine(folderPath, "MimerexAssetAgent.msi");
    }
}
