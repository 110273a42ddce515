/*
 * Builds the workflow tab model. It uses the current person's rights on the ticket, the
 * status-change warning setting and knowledge base data. A count of knowledge articles for the
 * ticket's section is loaded only when no external knowledge base is active.
 */
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.WebApp.Models.Database.tPerson;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails
{
	public class TicketWorkflowTabDetailService : ITicketTabDetailService
	{
		private readonly ICurrentPersonService currentPersonService;
		private readonly ITicketStatusChangeService ticketStatusChangeService;
		private readonly IKnowledgeBaseService knowledgeBaseService;

		public TicketWorkflowTabDetailService(ICurrentPersonService currentPersonService, ITicketStatusChangeService ticketStatusChangeService,
			IKnowledgeBaseService knowledgeBaseService)
		{
			this.currentPersonService = currentPersonService;
			this.ticketStatusChangeService = ticketStatusChangeService;
			this.knowledgeBaseService = knowledgeBaseService;
		}

		public string TabName => "workflow";

		public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
		{
			var ticketModel = model.TicketModel;
			// The model is built even when showTab is false; the flag is passed into both the
			// workflow model and the tab model.
			bool showTab = ShowTab(ticketModel.iHdTicketId);
			var workflowTicketModel = TicketWorkflowModel.GetTicketWorkflowModel(ticketModel.iHdTicketId, showTab);
			var externalKbActive = knowledgeBaseService.IsExternalKnowledgeBaseActive();

			var result = new TicketWorkflowTabModel(ticketModel.iHdTicketId, showTab, ticketModel.liHdTicketHdSectionId, workflowTicketModel, ticketStatusChangeService.GetDontShowWarningStatus(), externalKbActive);

			// When an external knowledge base is active, KbArticlesCount is left at its default
			// and no count is queried.
			if (!externalKbActive)
			{
				result.KbArticlesCount = await knowledgeBaseService.GetKnowledgeCountForSpecificServiceAsync(ticketModel.liHdTicketHdSectionId, currentPersonService.GetCurrentPersonId(), cancellationToken);
			}

			return result;
		}

		public bool ShowTab(int ticketId)
		{
			// A null section id is passed, so HaveTicketRole works from the ticket id alone.
			return currentPersonService.GetCurrentPerson().HaveTicketRole(ticketId, null, TicketRoles.SectionSolver | TicketRoles.SectionOperator | TicketRoles.SectionManager |
				TicketRoles.SectionReader | TicketRoles.TicketSolver | TicketRoles.SectionExceptionalSolver | TicketRoles.TicketFollower | TicketRoles.TicketSolverGroupMember, checkApplicable: true);
		}
	}
}
