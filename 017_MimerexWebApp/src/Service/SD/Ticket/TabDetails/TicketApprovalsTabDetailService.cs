/*
 * Builds the approvals tab of a ticket detail and decides whether the tab is shown. The tab model
 * wraps the ticket model and an approvals grid whose saved state is loaded first. The tab is
 * visible only when the current person holds one of the listed ticket roles and the ticket's
 * section defines at least one approval state.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails
{
	public class TicketApprovalsTabDetailService : ITicketApprovalsTabDetailService
	{
		private readonly ICurrentPersonService currentPersonService;
		private readonly ISectionRepository sectionRepository;

		public TicketApprovalsTabDetailService(ICurrentPersonService currentPersonService, ISectionRepository sectionRepository)
		{
			this.currentPersonService = currentPersonService;
			this.sectionRepository = sectionRepository;
		}

		public string TabName => "approvals";

		public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
		{
			TicketApprovalsGrid grid = CreateGrid(model.TicketModel.iHdTicketId);
			TicketApprovalsTabModel result = new TicketApprovalsTabModel(model.TicketModel, grid);
			// The work is synchronous; Task.FromResult only fits it to the async interface.
			return await Task.FromResult(result);
		}

		private TicketApprovalsGrid CreateGrid(int ticketId)
		{
			TicketApprovalsGrid grid = new TicketApprovalsGrid(ticketId);
			// Grid state is restored before the grid is handed to the tab model.
			grid.LoadState();
			return grid;
		}

		public bool ShowTab(tHdTicket ticket)
		{
			// Both checks must pass. SectionReader and TicketFollower are not in this role set, so
			// those roles alone do not show the tab.
			return currentPersonService.GetCurrentPerson().HaveTicketRole(ticket.iHdTicketId, ticket.liHdTicketHdSectionId,
				tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager |
				tPerson.TicketRoles.TicketSolver | tPerson.TicketRoles.TicketApprovalAuthority | tPerson.TicketRoles.TicketRequesterOrRequesterManager |
				tPerson.TicketRoles.SectionExceptionalSolver | tPerson.TicketRoles.TicketRequestParticipant | tPerson.TicketRoles.TicketReaderDueToSectionSla |
				tPerson.TicketRoles.TicketRequestParticipantManager | tPerson.TicketRoles.TicketSolverGroupMember | tPerson.TicketRoles.TicketReaderDueToParentTicket, checkApplicable: true)
				&& sectionRepository.HasAnyApprovalState(ticket.liHdTicketHdSectionId);
		}
	}
}
