/*
 * Declares reading, saving and deleting related-ticket rules and the data kept per rule, namely
 * column ids and document table ids taken from HTML, plus a test run of a where condition.
 */
using Mimerex.WebApp.Models.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.SD.Interfaces;

public interface IRelatedTicketRuleService
{
    RelatedTicketRule GetById(int ruleId);
    int UpdateOrCreate(RelatedTicketRule relatedTicketRule);
    void UpdateColumns(int ruleId, IEnumerable<int> columnIds);
    void UpdateDocumentTableIds(int ruleId, string html);
    void DeleteRules(IEnumerable<int> ruleIds);
    void RunRelatedTicketRuleTestQuery(string whereCondition);
    IEnumerable<vColumnLoc> SuggestColumnsForRelatedTicketRule(int ticketTypeId, int localeId);
}
