/*
 * Declares related-ticket rule storage: copy columns per rule, rules per state, subject data, and
 * insert or update.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IRelatedTicketRuleRepository
{
	IEnumerable<tColumn> GetCopyColumns(int ruleId);
	/// <summary>
	/// includeResolvedRulesForClosedState is false unless the caller passes true.
	/// </summary>
	IEnumerable<RelatedTicketRuleModel> GetAllByStateId(int stateId, bool includeResolvedRulesForClosedState = false);
	/// <summary>
	/// Takes a ticket id and a query string, and returns a nullable MessageDataBaseModel.
	/// </summary>
	MessageDataBaseModel? GetSubjectDataModel(int ticketId, string query);
	int Insert(RelatedTicketRule relatedTicketRule);
	void Update(RelatedTicketRule relatedTicketRule);
	int InsertCopyColumn(RelatedTicketRuleColumn relatedTicketRuleColumn);
}
