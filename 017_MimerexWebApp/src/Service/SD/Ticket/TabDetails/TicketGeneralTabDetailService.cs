/*
 * Builds the general tab by wrapping the ticket model, with no extra data loaded.
 */
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails
{
	public class TicketGeneralTabDetailService : ITicketTabDetailService
	{
		public string TabName => "general";

		public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
		{
			TicketGeneralTabModel result = new TicketGeneralTabModel(model.TicketModel);
			// The work is synchronous; Task.FromResult only satisfies the async signature.
			return await Task.FromResult(result);
		}
	}
}
