using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// A certified application downloaded from the add-in server, ready to import: the app record
/// and its scripts (neither saved yet).
/// </summary>
public class DownloadedApplication
{
    public DownloadedApplication(App app, List<Script> scripts)
    {
        App = app;
        Scripts = scripts ?? new List<Script>();
    }

    public App App { get; }

    public List<Script> Scripts { get; }
}
