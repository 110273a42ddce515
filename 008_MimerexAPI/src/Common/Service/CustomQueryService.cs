/*
 * Builds SQL text for custom person and ticket lists from column, filter and sorting fragments
 * supplied by the caller, and runs query text through the custom query repository. The person
 * builder rejects the wildcard and the password and portrait columns. The ticket builder rejects
 * only the wildcard, maps friendly names onto columns of the joined tables, and can restrict
 * results to tickets a given person may read. Run rejects query text that contains any of a fixed
 * set of substrings before passing it to the repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.Context.DB;
using Mimerex.API.Common.Repository.Interfaces;
using System.Text.RegularExpressions;

namespace Mimerex.API.Common.Service
{
    internal class CustomQueryService : ServiceBase, ICustomQueryService
    {
        private readonly IDbContext dbContext;
        private readonly ICustomQueryRepository customQueryRepository;


        public CustomQueryService(IDbContext dbContext, ICustomQueryRepository customQueryRepository)
        {
            Log.Trace("CustomQueryService created.");
            this.dbContext = dbContext;
            this.customQueryRepository = customQueryRepository;
        }

        /// <summary>
        /// Forbidden names match case-insensitively as whole words, bounded by the start, the end
        /// or a non-word character. "p.sPersonPswd" is rejected, but "sPersonPswdHint" is not. The
        /// escaped \* entry rejects a star such as the one in "p.*".
        /// </summary>
        public string BuildCustomPersonListQuery(string columns, string filterCondition, string sorting)
        {
            Log.Trace("{Columns} {FilterCondition} {Sorting}", columns, filterCondition, sorting);
            var forbiddenColumns = new[] { @"\*", "sPersonPswd", "PersonPortrait", "PersonPortraitHash" };
            foreach (var forbiddenColumn in forbiddenColumns)
            {
                if (Regex.IsMatch(columns, $@"(?:^|\W){forbiddenColumn}(?:$|\W)", RegexOptions.IgnoreCase))
                {
                    throw new System.InvalidOperationException("Forbidden column: " + forbiddenColumn);
                }
            }
            // Removed persons are always excluded. The filter is appended with "and" and the
            // sorting with "order by".
            return "select " + columns + " from tPerson p inner join tPersonCust pc on pc.liPersonId = p.iPersonId where dPersonRemoved is null "
                + (String.IsNullOrEmpty(filterCondition) ? "" : "and " + filterCondition + " ")
                + (String.IsNullOrEmpty(sorting) ? "" : "order by " + sorting);
        }

        public string BuildCustomTicketListQuery(string columns, string filterCondition, string sorting, int localeId, int maxRecords, int? personId)
        {
            Log.Trace("{Columns} {FilterCondition} {Sorting} {LocaleId} {MaxRecords} {PersonId}", columns, filterCondition, sorting, localeId, maxRecords, personId);
            // Only the wildcard is checked here, and this check is case-sensitive.
            if (Regex.IsMatch(columns, $@"(?:^|\W){@"\*"}(?:$|\W)"))
            {
                throw new System.InvalidOperationException("Forbidden column: " + @"\*");
            }
            var columnsB = new StringBuilder(columns);
            // Plain substring replacement, applied in order and identically to columns, filter and
            // sorting. For example, "SolverName" becomes "p.sPerson", and any longer identifier
            // containing one of these words is rewritten as well. A null filter or sorting becomes
            // an empty string.
            columns = columnsB.Replace("SolverName", "p.sPerson").Replace("SolverEmail", "p.sPersonEmail").Replace("TicketPriority", "c.mColumnValue").Replace("SectionName", "sec.sHdSection").Replace("SlaName", "sla.sSla").Replace("FirstActText", "a.ActHtml").ToString();
            var filterConditionB = new StringBuilder(filterCondition);
            filterCondition = filterConditionB.Replace("SolverName", "p.sPerson").Replace("SolverEmail", "p.sPersonEmail").Replace("TicketPriority", "c.mColumnValue").Replace("SectionName", "sec.sHdSection").Replace("SlaName", "sla.sSla").Replace("FirstActText", "a.ActHtml").ToString();
            var sortingB = new StringBuilder(sorting);
            sorting = sortingB.Replace("SolverName", "p.sPerson").Replace("SolverEmail", "p.sPersonEmail").Replace("TicketPriority", "c.mColumnValue").Replace("SectionName", "sec.sHdSection").Replace("SlaName", "sla.sSla").Replace("FirstActText", "a.ActHtml").ToString();

            if (personId.HasValue)
            {
                // The caller's filter is wrapped in parentheses before being joined with "and". An
                // OR inside it therefore cannot reach past the read restriction.
                filterCondition = $"exists (select * from vHdTicketPersonRead where liHdTicketId = t.iHdTicketId and liPersonId = {personId})"
                    + (string.IsNullOrEmpty(filterCondition) ? "" : (" and (" + filterCondition + ")"));
            }

            // Left joins keep tickets that have no solver, priority, section, SLA or first act.
            // The inner join requires a tHdTicketCust row, and maxRecords becomes the top N limit.
            return "select top " + maxRecords + " " + columns + " "
                + "from tHdTicket t "
                + "inner join tHdTicketCust tc on tc.liHdTicketId = t.iHdTicketId "
                + "left join tPerson p on p.iPersonId = t.liHdTicketSolverPersonId "
                + "left join tColumnValue c on c.iColumnValueId = t.Priority "
                + "left join tHdSection sec on sec.iHdSectionId = t.liHdTicketHdSectionId "
                + "left join tSla sla on sla.iSlaId = t.liHdTicketSlaId "
                + "left join tAct a on a.iActId = t.liHdTicketStartingActId "
                + (String.IsNullOrEmpty(filterCondition) ? "" : "where " + filterCondition + " ")
                + (String.IsNullOrEmpty(sorting) ? "" : "order by " + sorting);
        }

        public IEnumerable<object> Run(string query)
        {
            Log.Trace("{Query}", query);
            CheckQueryForSqlInjection(query);
            return customQueryRepository.Query(query);
        }

        /// <summary>
        /// Rejects any query containing ";", "--", a block comment marker or "xp_" anywhere, even
        /// inside string literals. For example, a filter comparing against 'a;b' is refused.
        /// </summary>
        private void CheckQueryForSqlInjection(string query)
        {
            var problematicCharacters = new[] { ";", "--", "/*", "*/", "xp_" };

            foreach (var problematicCharacter in problematicCharacters)
            {
                if (query.Contains(problematicCharacter))
                {
                    throw new Common.Exceptions.SqlInjectionException();
                }
            }
        }
    }
}
