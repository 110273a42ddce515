using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Model.Detection.Software;

/// <summary>
/// Registry values of a software scan outside the uninstall entries, by key path and value name
/// (both without regard to case); stored as tblRegValue rows of the scan.
/// </summary>
public class DetRegValues
{
    private readonly Dictionary<string, Dictionary<string, string>> keys = new(StringComparer.OrdinalIgnoreCase);

    public void Set(string path, string name, string value)
    {
        if (!keys.TryGetValue(path ?? string.Empty, out var values))
        {
            keys[path ?? string.Empty] = values = new(StringComparer.OrdinalIgnoreCase);
        }
        values[name ?? string.Empty] = value;
    }

    public string Get(string path, string name)
    {
        return keys.TryGetValue(path, out var values) && values.TryGetValue(name, out var value) ? value : null;
    }

    public void Store(int detectId, IDetectionRepository detectionRepository)
    {
        foreach (var key in keys)
        {
            foreach (var value in key.Value)
            {
                detectionRepository.InsertRegValue(new tblRegValue { lintDetectId = detectId, txtPath = key.Key, txtName = value.Key, txtValue = value.Value });
            }
        }
    }
}
