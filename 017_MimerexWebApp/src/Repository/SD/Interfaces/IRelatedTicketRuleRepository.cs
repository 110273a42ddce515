/*
 * Declares synchronous storage for RelatedTicketRule records, plus column assignment, running a
 * test query, column suggestions by ticket type and locale, and updating document table ids from
 * an HTML string.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface IRelatedTicketRuleRepository
{
	RelatedTicketRule GetById(int id);
	int Create(RelatedTicketRule relatedTicketRule);
	void Update(RelatedTicketRule relatedTicketRule);
	void Delete(RelatedTicketRule relatedTicketRule);
	void UpdateColumns(int ruleId, IEnumerable<int> columnIds);
	void RunRelatedTicketRuleTestQuery(string query);
	IEnumerable<vColumnLoc> SuggestColumnsForRelatedTicketRule(int ticketTypeId, int localeId);
	void UpdateDocumentTableIds(int ruleId, string html);
}
