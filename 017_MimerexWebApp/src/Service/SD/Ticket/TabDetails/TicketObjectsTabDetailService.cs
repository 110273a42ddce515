/*
 * Builds the objects tab from a state-restored objects grid and decides whether to show it. The
 * ticket type must carry the Objects column. Staff roles then see the tab outright. Requester-side
 * roles see it only when the section lists the objects field among the fields shown to users.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails
{
	public class TicketObjectsTabDetailService : ITicketObjectsTabDetailService
	{
		private readonly ICurrentPersonService currentPersonService;

		public TicketObjectsTabDetailService(ICurrentPersonService currentPersonService)
		{
			this.currentPersonService = currentPersonService;
		}

		public string TabName => "objects";

		public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
		{
			TicketObjectsTabModel result = new TicketObjectsTabModel(model.TicketModel, CreateGrid(model.TicketModel.iHdTicketId));
			return await Task.FromResult(result);
		}

		private TicketObjectsGrid CreateGrid(int ticketId)
		{
			TicketObjectsGrid grid = new TicketObjectsGrid(ticketId);
			grid.LoadState();
			return grid;
		}

		public bool ShowTab(tHdTicket ticket)
		{
			var person = currentPersonService.GetCurrentPerson();
			// Staff roles: holding any one of these is enough to see the tab, provided the type
			// has the column.
			const tPerson.TicketRoles staffRights = tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator |
				tPerson.TicketRoles.SectionManager |
				tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketSolver |
				tPerson.TicketRoles.TicketApprovalAuthority | tPerson.TicketRoles.SectionExceptionalSolver |
				tPerson.TicketRoles.TicketFollower | tPerson.TicketRoles.TicketSolverGroupMember;
			// Requester-side roles: these count only when the section exposes the objects field.
			const tPerson.TicketRoles requesterRights = tPerson.TicketRoles.TicketRequesterOrRequesterManager |
				tPerson.TicketRoles.TicketRequestParticipant | tPerson.TicketRoles.TicketReaderDueToSectionSla |
				tPerson.TicketRoles.TicketRequestParticipantManager | tPerson.TicketRoles.TicketReaderDueToParentTicket;
			const string objectsKeyword = "tHdTicket.Objects";

			// Without the Objects column on the ticket type, no role can show the tab.
			if (!ticket.Type.HaveColumn("tHdTicket", "Objects", true))
			{
				return false;
			}

			// The field check is a case-insensitive substring search in sHdSectionUserShowFields.
			// A null value means the field is not exposed, so requester roles do not qualify.
			return person.HaveTicketRole(ticket.iHdTicketId, ticket.liHdTicketHdSectionId, staffRights, checkApplicable: true)
				|| (ticket.Section.sHdSectionUserShowFields != null && ticket.Section.sHdSectionUserShowFields.Contains(objectsKeyword, StringComparison.CurrentCultureIgnoreCase)
				&& person.HaveTicketRole(ticket.iHdTicketId, ticket.liHdTicketHdSectionId, requesterRights, checkApplicable: true));
		}
	}
}
