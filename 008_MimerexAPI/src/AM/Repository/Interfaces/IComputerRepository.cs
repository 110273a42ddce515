/*
 * Finds computers by agent device id, BIOS serial number, MAC address or hostname, each in a sync
 * and an async form. Every lookup returns a sequence, so one key can match several computers or
 * none. The repository also finds or creates the folder for new computers, serves computer
 * templates, and reads, disables or configures the automatic object type change app.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Repository.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.AM.Model.Detection;

namespace Mimerex.API.AM.Repository.Interfaces
{
    public interface IComputerRepository
    {
        Task<IEnumerable<Computer>> GetByMimerexAgentDeviceIdAsync(string mimerexAgentDeviceId, CancellationToken cancellationToken);
        Task<IEnumerable<Computer>> GetByBiosSerialNumberAsync(string biosSerialNumber, CancellationToken cancellationToken);
        Task<IEnumerable<Computer>> GetByMacAddressAsync(string macAddress, CancellationToken cancellationToken);
        IEnumerable<Computer> GetByMimerexAgentDeviceId(string mimerexAgentDeviceId);
        IEnumerable<Computer> GetByBiosSerialNumber(string biosSerialNumber);
        IEnumerable<Computer> GetByMacAddress(string macAddress);
        /// <summary>
        /// Takes both fqdnHostname and a plain hostname.
        /// </summary>
        IEnumerable<Computer> GetByHostname(string fqdnHostname, string hostname);
        Task<IEnumerable<Computer>> GetByHostnameAsync(string fqdnHostname, string hostname, CancellationToken cancellationToken);
        Task<Folder> FindOrCreateFolderForNewComputersAsync(CancellationToken cancellationToken);
        /// <summary>
        /// Maps a computer class id to the template id of its set.
        /// </summary>
        Task<int> GetComputerSetTemplateIdAsync(int computerClassId, CancellationToken cancellationToken);
        Task<IEnumerable<tblClass>> GetAllComputerTemplatesAsync(CancellationToken cancellationToken);
        IEnumerable<tblClass> GetAllComputerTemplates();
        int GetIdOfAutomaticObjectTypeChangeApp();
        void DisableAutomaticObjectTypeChangeApp(int appId);
        string GetAutomaticObjectTypeChangePropertySettings(string propertyName);
    }
}
