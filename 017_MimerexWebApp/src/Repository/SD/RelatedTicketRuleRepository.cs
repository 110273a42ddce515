/*
 * Stores related-ticket rules and their linked data through the ambient ConnectionScope.
 * Dapper.Contrib handles single-row get, insert, update and delete of RelatedTicketRule by key.
 * Plain SQL keeps the rule's column set in sync, lists the columns a ticket type can use, and
 * links embedded images in rule HTML to the rule. Each call runs on the scope's connection and
 * transaction.
 */
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Repository.SD
{
    public class RelatedTicketRuleRepository : IRelatedTicketRuleRepository
    {
        public RelatedTicketRule GetById(int id)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Get<RelatedTicketRule>(id, scope.Transaction);
        }

        /// <summary>
        /// Dapper.Contrib's Insert returns the new identity as a long, which is cast here to an int
        /// id.
        /// </summary>
        public int Create(RelatedTicketRule relatedTicketRule)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
                return (int)scope.Connection.Insert(relatedTicketRule, scope.Transaction);
        }

        public void Update(RelatedTicketRule relatedTicketRule)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
                scope.Connection.Update(relatedTicketRule, scope.Transaction);
        }

        /// <summary>
        /// Makes the rule's column links equal to columnIds: missing pairs are inserted, and this
        /// rule's links that are not in the list are deleted. For example, existing {1,2} with a
        /// new list {2,3} inserts 3 and deletes 1. Ids not found in tColumn are ignored. The extra
        /// ruleId condition on the delete keeps other rules' rows untouched.
        /// </summary>
        public void UpdateColumns(int ruleId, IEnumerable<int> columnIds)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                string query = $@"
                    MERGE RelatedTicketRuleColumn AS tgt  
                    USING (SELECT @ruleId, iColumnId FROM tColumn WHERE iColumnId IN @columnIds) as src (RuleId, ColumnId)  
                    ON (tgt.RelatedTicketRuleId = src.RuleId AND tgt.ColumnId = src.ColumnId)
                    WHEN NOT MATCHED BY TARGET THEN  
                        INSERT (RelatedTicketRuleId, ColumnId)  
                        VALUES (src.RuleId, src.ColumnId)
                    WHEN NOT MATCHED BY SOURCE AND tgt.RelatedTicketRuleId = @ruleId THEN
	                    DELETE;";

                scope.Connection.Execute(query, new { ruleId, columnIds }, scope.Transaction);
            }
        }

        public void Delete(RelatedTicketRule relatedTicketRule)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
                scope.Connection.Delete(relatedTicketRule, scope.Transaction);
        }
        /// <summary>
        /// Executes the given SQL text unchanged, with no parameters, inside the scope's
        /// transaction, and returns nothing.
        /// </summary>
        public void RunRelatedTicketRuleTestQuery(string query)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
                scope.Connection.Execute(query, null, scope.Transaction);
        }


        /// <summary>
        /// Returns the localized, non-removed columns for the ticket type from two sources: those
        /// assigned directly and those placed on its new-ticket form sections. UNION removes any
        /// column found in both.
        /// </summary>
        public IEnumerable<vColumnLoc> SuggestColumnsForRelatedTicketRule(int ticketTypeId, int localeId)
        {
            string query = @"
SELECT C.*
FROM TicketTypeColumn AS TTC
JOIN vColumnLoc AS C ON C.iColumnId = TTC.ColumnId 
WHERE C.Removed IS NULL AND TTC.TicketTypeId = @ticketTypeId AND C.ColumnLocaleId = @localeId

UNION

SELECT C.*
FROM NewTicketFormColumn AS NTFC
JOIN vColumnLoc AS C ON C.iColumnId = NTFC.ColumnId
WHERE C.Removed IS NULL AND C.ColumnLocaleId = @localeId 
	AND NTFC.SectionId IN (SELECT iHdSectionId FROM tHdSection WHERE TicketTypeId = @ticketTypeId)";

            using (ScopeInfo scope = ConnectionScope.Get())
                return scope.Connection.Query<vColumnLoc>(query, new { ticketTypeId, localeId }, scope.Transaction);
        }

        /// <summary>
        /// Finds image ids in the HTML through AttachmentHelper and marks those tDocument rows as
        /// embedded images of the rule. When no ids are found, no query runs.
        /// </summary>
        public void UpdateDocumentTableIds(int ruleId, string html)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                IEnumerable<int> documentIds = AttachmentHelper.GetIntextImgCIDsFromHtml(html);
                if (documentIds.Any())
                {
                    string query = "update tDocument set RelatedTicketRuleId=@ruleId, EmbededImage=1 where iDocumentId in @documentIds";
                    scope.Connection.Execute(query, new { ruleId, documentIds }, scope.Transaction);
                }
            }
        }
    }
}
