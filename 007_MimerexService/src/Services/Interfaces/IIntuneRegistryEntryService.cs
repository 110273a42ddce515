using Mimerex.API.Common.Model.Database;
using Mimerex.Service.Models.AM.Intune;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for managing registry entries for uninstall information fetched from Microsoft Intune.
    /// </summary>
    internal interface IIntuneRegistryEntryService
    {
        /// <summary>
        /// The hash identifies a registry entry, so that unchanged entries can be found and
        /// skipped.
        /// </summary>
        byte[] CalculateHash(IntuneRegistryEntryModel intuneRegistryEntry);
        /// <summary>
        /// Maps an Intune entry to a tblRegUninstall row.
        /// </summary>
        tblRegUninstall ToTableModel(IntuneRegistryEntryModel intuneRegistryEntry);
    }
}
