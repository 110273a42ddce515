using System;
using System.Collections.Generic;

namespace Mimerex.API.Common.Model.CustomApps;

/// <summary>
/// A certified application as exchanged with the add-in server's api/applications endpoints:
/// sent as an installed app (UniqueId, Name, Version), received back as a change to make
/// (install, update or delete, and the file to download).
/// </summary>
public class RemoteApplication
{
    /// <summary>Local App id once installed or updated (not sent by the server).</summary>
    public int Id { get; set; }

    /// <summary>Guid.Empty when the app has none.</summary>
    public Guid UniqueId { get; set; }

    public string Name { get; set; }

    public int Version { get; set; }

    /// <summary>Application package file to download from the server.</summary>
    public string FileName { get; set; }

    /// <summary>The app is not installed here and should be.</summary>
    public bool Install { get; set; }

    /// <summary>A newer version of an installed app is available.</summary>
    public bool Update { get; set; }

    /// <summary>The installed app should be removed.</summary>
    public bool Delete { get; set; }

    /// <summary>The server asks for the app to be enabled after installing.</summary>
    public bool Enabled { get; set; }

    /// <summary>"Delete", "Install", "Update" or "" — the change this entry stands for, for display.</summary>
    public string Operation => Delete ? "Delete" : Install ? "Install" : Update ? "Update" : "";
}

/// <summary>
/// Body of the ApplicationsStatus request: the Mimerex version and the certified apps installed.
/// </summary>
public class UsedApplications
{
    public Version MimerexVersion { get; set; }

    /// <summary>Tenant the request is for; null for an on-premises installation.</summary>
    public string TenantId { get; set; }

    public List<RemoteApplication> Installed { get; set; } = new List<RemoteApplication>();
}
