/*
 * Declares access to processes, which are TicketType records, and to their states, related-ticket
 * rule columns and section usage. Two TicketType types appear: GetById and FindProcesses use the
 * Mimerex.API.Common.Model.Database one, while Create, Edit, GetBySectionId and
 * GetByTemplateIdAsync use Models.Database. Synchronous and async members are mixed, and some
 * async ones take no token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.CustomItems;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Processes;
using Mimerex.WebApp.ViewModels.Admin.Process;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface IProcessRepository
{
	Task<EditProcessModel> GetAsync(int processId, CancellationToken cancellationToken);
	
	Mimerex.API.Common.Model.Database.TicketType GetById(int processId);
	int Create(Models.Database.TicketType process);
	void CreateDefaultStates(int processId);
	void Edit(Models.Database.TicketType process);
	void UpdateLocalizedProcessName(int processId, string processName);
	IEnumerable<RelatedTicketRuleColumnViewModel> GetColumnsForRelatedTicketRule(int processId, int templateId, int? ruleId);
	Models.Database.TicketType GetBySectionId(int sectionId);
	IEnumerable<Mimerex.API.Common.Model.Database.TicketState> FindStates(string searchQuery, int processId);
	IEnumerable<Mimerex.API.Common.Model.Database.TicketState> FindExpiredState();
	IEnumerable<Mimerex.API.Common.Model.Database.TicketType> FindProcesses(string searchQuery);
	Task<string> GetProcessTypeAsync(int processId, CancellationToken cancellationToken);
	Task<bool> HasTicketsInApprovalStateAsync(int stateId);
	Task<bool> HasOngoingApprovalAsync(int stateId);
	IEnumerable<int> GetSectionUsage(int processId);
	Task<Models.Database.TicketType> GetByTemplateIdAsync(int templateId);
	Task<bool> HasAutoCreationRuleChainRiskAsync(int sourceProcessId, int targetProcessId);
	
	/// <summary>
	/// Takes the EditProcessModel shape that GetAsync returns and returns an int.
	/// </summary>
	Task<int> DuplicateProcessAsync(EditProcessModel process, CancellationToken cancellationToken);
}
