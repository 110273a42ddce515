/*
 * Builds the assistant tab and decides whether it is visible. The assistant service supplies the
 * base model with similar knowledge articles. When the entity has keywords and an external
 * knowledge base is active, matching external articles are searched for and merged into the list,
 * which is capped at about five tiles. Visibility needs the module, the Azure OpenAI property, a
 * section staff role and an enabled assistant feature column on the ticket's section.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.AI.Model;
using Mimerex.API.AI.Service.Interfaces;
using Mimerex.API.Common.Model.Article;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Models.Ticket;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.TabDetails.Interfaces;

namespace Mimerex.WebApp.Service.SD.Ticket.TabDetails;

public class TicketAssistantTabDetailService : ITicketAssistantTabDetailService
{
	private readonly IKnowledgeBaseService knowledgeBaseService;
	private readonly ICurrentPersonService currentPersonService;
	private readonly IAssistantService assistantService;
	private readonly IPropertyRepository propertyRepository;
	private readonly IActivationKeyService activationKeyService;

	public TicketAssistantTabDetailService(
		IKnowledgeBaseService knowledgeBaseService, 
		ICurrentPersonService currentPersonService,
		IAssistantService assistantService,
		IPropertyRepository propertyRepository,
		IActivationKeyService activationKeyService)
	{
		this.knowledgeBaseService = knowledgeBaseService;
		this.currentPersonService = currentPersonService;
		this.assistantService = assistantService;
		this.propertyRepository = propertyRepository;
		this.activationKeyService = activationKeyService;
	}

	public string TabName => "assistant";

	public async Task<DetailBaseTabDetailModel> CreateTabDetailAsync(TicketDetailContentModel model, CancellationToken cancellationToken)
	{
		AssistantTicketTabModel assistantTicketTabModel = await assistantService.GetModelAsync(model.TicketModel.iHdTicketId, cancellationToken);
		TicketAssistantTabModel result = new TicketAssistantTabModel(model.TicketModel, assistantTicketTabModel);

		// Without keywords or an external knowledge base, the model is returned unchanged.
		if (string.IsNullOrEmpty(result.Data.EntityInfo.Keywords) || !knowledgeBaseService.IsExternalKnowledgeBaseActive())
		{
			return result;
		}

		// Keywords "vpn, printer,," become "(vpn) OR (printer)". Empty entries are dropped and
		// each term is trimmed.
		var partials = result.Data.EntityInfo.Keywords
			.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Select(s => $"({s})");
		var searchExpression = string.Join(" OR ", partials);

		int similarCount = result.Data.SimilarKnowledgeArticles.Count;
		int totalNeeded = 5;
		// At least two external slots are always requested. With 4 similar articles, 5 - 4 = 1,
		// which is raised to 2.
		int freeSlots = totalNeeded - similarCount;
		if (freeSlots < 2) freeSlots = 2;

		var articles = knowledgeBaseService.GetExternalKnowledgeArticles(new ArticleSearchSetting
		{
			SearchText = searchExpression,
			PersonId = currentPersonService.GetCurrentPersonId(),
			SearchInRoot = true,
			TopCount = freeSlots
		});

		int articlesCount = articles.Count();
		if (articlesCount > 0)
		{
			// Similar articles are trimmed so that the external ones fit into five. With 4 similar
			// articles and 2 external results, maxSimilar = 5 - 2 = 3, so 1 is removed and the
			// total is 5. With 1 similar article, 4 slots and 3 results, maxSimilar = 2, nothing
			// is removed and the total is 4.
			int maxSimilar = totalNeeded - Math.Min(articlesCount, freeSlots);
			if (maxSimilar < result.Data.SimilarKnowledgeArticles.Count)
			{
				result.Data.SimilarKnowledgeArticles.RemoveRange(maxSimilar, result.Data.SimilarKnowledgeArticles.Count - maxSimilar);
			}

			// External articles are appended after the kept similar ones, with the annotation used
			// as the tile description.
			result.Data.SimilarKnowledgeArticles.AddRange(articles.Select(a => new KnowledgeTile
			{
				Name = a.Name,
				Url = a.Url,
				Description = a.Annotation
			}));
		}

		return result;
	}

	public bool ShowTab(tHdTicket ticket)
	{
		// Any failed gate hides the tab before the section's custom columns are read.
		if (!activationKeyService.IsModuleActivated(1498) || !propertyRepository.AzureOpenAI_Enabled.Value ||
			!currentPersonService.GetCurrentPerson().HaveAnySectionRole(tPerson.TicketRoles.SectionSolver |
			tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.SectionExceptionalSolver))
		{
			return false;
		}

		var customColumns = new CustomColumns(ticket.liHdTicketHdSectionId, "tHdSectionCust");
		var columnsValues = customColumns.GetValues();
		// The tab shows if any section custom column named in AssistantFeatures holds the boolean
		// true; a null or non-boolean value does not count.
		var hasFeatures = columnsValues.Any(v => TicketDetailsModel.AssistantFeatures.Contains(v.Column.sColumn) && v.Value is true);
		return hasFeatures;
	}
}
