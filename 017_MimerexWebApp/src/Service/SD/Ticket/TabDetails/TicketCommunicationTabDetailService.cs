/*
 * Builds the communication tab from the ticket log. In communication-diary mode, the solver
 * history is also loaded onto the shared ticket model first.
 */
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails
{
	public class TicketCommunicationTabDetailService : ITicketTabDetailService
	{
		private readonly ITicketLogService ticketLogService;
		private readonly ITicketService ticketService;

		public TicketCommunicationTabDetailService(ITicketLogService ticketLogService, ITicketService ticketService)
		{
			this.ticketLogService = ticketLogService;
			this.ticketService = ticketService;
		}

		public string TabName => "communication";

		public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
		{
			// Solver history is set on the ticket model before the log service receives that same
			// model, so it is available while the log is built; other modes skip this query.
			if (model.TicketModel.TabMode == DetailTabMode.CommunicationDiary)
			{
				model.TicketModel.SolverHistory = await ticketService.GetSolverHistoryAsync(model.TicketModel.iHdTicketId, cancellationToken);
			}

			var ticketLog = await ticketLogService.GetTicketLogModelAsync(model.TicketModel, cancellationToken: cancellationToken);
			return new TicketCommunicationTabModel(model.TicketModel.iHdTicketId, ticketLog);
		}
	}
}
