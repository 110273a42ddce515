/*
 * Declares synchronous ticket template lookups, a column name listing for a table, and related
 * ticket rules for a list of template ids.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface ITicketTemplateRepository
{
	IEnumerable<TicketTemplate> FindTemplates(string searchQuery, int? sectionId = null);
	TicketTemplate GetById(int ticketTemplateId);
	IEnumerable<string> GetColumnNamesForTable(string tableName);
	/// <summary>
	/// Returns dynamic, so its members are resolved only at runtime.
	/// </summary>
	dynamic GetTicketTemplateColumns(int ticketTemplateId, string columnNames);
	IEnumerable<RelatedTicketRule> GetAllRelatedTicketRulesForTemplates(List<int> idList);
}
