using System.Threading.Tasks;
using System.Threading;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Defines a service for import from Microsoft System Center Configuration Manager (SCCM) into the Mimerex database.
    /// </summary>
    /// <remarks>
    /// This service serializes SCCM data from the stream, imports software and application information, hardware inventory (BIOS, 
    /// OS, network and other relevant HW elements), and assigns software to computers or users based on the SCCM model.
    /// </remarks>
    public interface ISccmService
    {
        /// <summary>
        /// Loads data from SCCM.
        /// </summary>
        Task LoadAsync(CancellationToken cancellationToken);
    }
}
