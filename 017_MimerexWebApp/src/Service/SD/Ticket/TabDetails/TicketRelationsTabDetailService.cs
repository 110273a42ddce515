/*
 * Builds the relations tab from a relations grid with its saved state loaded. The tab is shown to
 * anyone who holds a staff role in any section.
 */
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.WebApp.Models.Database.tPerson;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails
{
	public class TicketRelationsTabDetailService : ITicketRelationsTabDetailService
	{
		private readonly ICurrentPersonService currentPersonService;

		public TicketRelationsTabDetailService(ICurrentPersonService currentPersonService)
		{
			this.currentPersonService = currentPersonService;
		}

		public string TabName => "relations";

		public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
		{
			TicketRelationsTabModel result = new TicketRelationsTabModel(model.TicketModel, CreateGrid(model.TicketModel.iHdTicketId));
			return await Task.FromResult(result);
		}

		private TicketRelationsGrid CreateGrid(int ticketId)
		{
			TicketRelationsGrid grid = new TicketRelationsGrid(ticketId);
			grid.LoadState();
			return grid;
		}

		/// <summary>
		/// No ticket is passed in, so visibility depends only on the person's section roles,
		/// whichever section the ticket belongs to.
		/// </summary>
		public bool ShowTab()
		{
			return currentPersonService.GetCurrentPerson().HaveAnySectionRole(TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager | TicketRoles.SectionReader | TicketRoles.SectionExceptionalSolver);
		}
	}
}
