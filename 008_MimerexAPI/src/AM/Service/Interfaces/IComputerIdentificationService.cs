/*
 * Resolves computers to one int id, either from MAC addresses or by validating a candidate set.
 */
using Mimerex.API.AM.Model.Detection;

namespace Mimerex.API.AM.Service.Interfaces
{
    public interface IComputerIdentificationService
    {
        int FindByMacAddress(string[] macAddresses);
        /// <summary>
        /// keepHidden defaults to false.
        /// </summary>
        int ValidateAndReturnOneId(IEnumerable<Computer> computers, bool keepHidden = false);
    }
}
