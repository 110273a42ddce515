using Mimerex.Service.Models.AM.Intune;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for importing hardware inventory from Microsoft Intune into the Mimerex database.
    /// </summary>
    /// <remarks>
    /// This service serializes ManagedDevice and Android FOTA deployment data from the Intune stream, syncs extra attributes for Android FOTA, 
    /// and imports BIOS, OS, and network adapter information, prioritizing Android FOTA data for 
    /// Android and Linux devices when configured. It supports detecting computers, network elements and mobile devices, linking taking into account 
    /// replicated records, and updating device attributes like RAM, BIOS, and OS.
    /// </remarks>
    internal interface IIntuneHardwareService
    {
        /// <summary>
        /// Imports devices into the database and adds the counts to stats.
        /// </summary>
        Task ImportDevicesAsync(IntuneStatsModel stats, CancellationToken cancellationToken);
    }
}
