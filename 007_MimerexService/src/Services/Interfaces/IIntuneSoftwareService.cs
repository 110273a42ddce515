using Mimerex.Service.Models.AM.Intune;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for importing software inventory from Microsoft Intune into the Mimerex database.
    /// </summary>
    /// <remarks>
    /// This service serializes Windows-side registry data (Detected Apps) and MDM data (Device Apps) from the Intune stream, imports software 
    /// information, and assigns it to computers either through registry files or user-software assignments (MDM-specific).
    /// It supports updating existing records, creating new applications and registry files, and logging assignments in tblAttach.
    /// </remarks>
    internal interface IIntuneSoftwareService
    {
        /// <summary>
        /// Imports software and adds the counts to the same stats object the hardware import uses.
        /// </summary>
        Task ImportSoftwareAsync(IntuneStatsModel stats, CancellationToken cancellationToken);
    }
}
