using Mimerex.API.AM.Model.Detection;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Service;

namespace Mimerex.API.AM.Service
{
    public class ComputerIdentificationService : ServiceBase, IComputerIdentificationService
    {
        private readonly IComputerRepository computerRepository;

        public ComputerIdentificationService(IComputerRepository computerRepository)
        {
            this.computerRepository = computerRepository;
        }

        public int FindByMacAddress(string[] macAddresses)
        {
            // Only the count is logged, not the addresses; a null array is logged as 0.
            Log.Trace("{MacAddressesCount}", macAddresses?.Length ?? 0);

            var result = 0;
            if (macAddresses != null)
            {
                foreach (var mac in macAddresses)
                {
                    // Each address is checked on its own; an address that matches several
                    // computers yields 0 and the search moves on to the next address.
                    result = ValidateAndReturnOneId(computerRepository.GetByMacAddress(mac));

                    // stop at the first MAC address that identifies exactly one computer
                    if (result > 0)
                        break;
                }
            }

            // 0 means no address matched exactly one visible, active computer, including when the
            // array is null or empty.
            return result;
        }

        /// <summary>
        /// Find computer in repository.
        /// WARNING: Only objects they are not hidden and not discarded (for keepHidden exception).
        /// </summary>
        /// <param name="computers">List of computers from repository</param>
        /// <param name="keepHidden">Include hidden computers</param>
        /// <returns>Id of first object or zero when not exist or more as one</returns>
        public int ValidateAndReturnOneId(IEnumerable<Computer> computers, bool keepHidden = false)
        {
            Log.Trace("{KeepHidden}", keepHidden);

            int result = 0;

            if (computers != null && computers.Any())
            {
                // Discarded computers are always excluded; hidden ones are kept only when
                // keepHidden is true.
                computers = computers.Where(
                            s => s != null
                            && (keepHidden || !s.Hidden)
                            && !s.Discarded);

                // if found only one and it's not hidden then Done!
                if (computers.Count() == 1)
                {
                    // Count() and FirstOrDefault() each re-run the filter over the source
                    // sequence.
                    result = computers.FirstOrDefault()?.ObjectId ?? 0;
                }
                // else 0 - not found, or ambiguity, Drop It!
            }

            return result;
        }
    }
}
