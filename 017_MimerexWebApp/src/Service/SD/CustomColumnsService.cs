/*
 * Passes requests for all ticket custom columns to a repository created with each service
 * instance, forwarding the optional exclusion ids unchanged, with null as the default.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;

namespace Mimerex.WebApp.Service.SD
{
	public class CustomColumnsService : ICustomColumnsService
	{
		public ICustomColumnsRepository customColumnsRepository = new CustomColumnsRepository();

		public IEnumerable<tColumn> GetAllTicketCustomColumns(IEnumerable<int>? excludeIds = null) => customColumnsRepository.GetAllTicketCustomColumns(excludeIds);
	}
}
