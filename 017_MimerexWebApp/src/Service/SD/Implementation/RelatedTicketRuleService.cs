/*
 * Manages related ticket rules through a repository and builds a test query that applies a rule's
 * SQL condition to a ticket result kept empty by top 0. The query joins tickets to their section,
 * process, state, SLA and related people. It then joins one generated subselect per custom-field
 * table, so the condition can refer to custom columns. GetCustTableSubselect generates those
 * subselects from tColumn.CustomColumns, and BuildRelatedTicketRuleTestQuery embeds them before
 * appending the condition. The remaining methods forward to the repository, and a zero id selects
 * creation over update.
 */
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Implementation;
using System;
using System.Collections.Generic;
using Mimerex.WebApp.Models;
using System.Text;

namespace Mimerex.WebApp.Service.SD.Implementation
{
    public class RelatedTicketRuleService : IRelatedTicketRuleService
    {
        /// <summary>
        /// Created directly in a public field rather than injected.
        /// </summary>
        public IRelatedTicketRuleRepository relatedTicketRuleRepository = new RelatedTicketRuleRepository();
        
        public RelatedTicketRule GetById(int ruleId)
        {
            var rule = relatedTicketRuleRepository.GetById(ruleId);
            // A missing rule is an error here, whereas DeleteRules skips ids that do not resolve.
            if (rule == null)
            {
                throw new InvalidOperationException($"Related ticket rule with ID {ruleId} not found");
            }

            return rule;
        }

        public int UpdateOrCreate(RelatedTicketRule relatedTicketRule)
        {
            if (relatedTicketRule == null)
            {
                throw new ArgumentNullException(nameof(relatedTicketRule));
            }

            // An id of 0 marks a new rule and returns the id the repository assigns; any other id
            // updates the rule in place and returns that same id.
            if (relatedTicketRule.id == 0) //create
            {
                var ruleId = relatedTicketRuleRepository.Create(relatedTicketRule);
                return ruleId;
            }
            else //update rule
            {
                relatedTicketRuleRepository.Update(relatedTicketRule);
                return relatedTicketRule.id;
            }
        }

        public void UpdateColumns(int ruleId, IEnumerable<int> columnIds)
        {
            relatedTicketRuleRepository.UpdateColumns(ruleId, columnIds);
        }

        public void DeleteRules(IEnumerable<int> ruleIds)
        {
            // Each id is loaded before deletion, so an id with no matching rule is skipped without
            // error.
            foreach (var ruleId in ruleIds)
            {
                var rule = relatedTicketRuleRepository.GetById(ruleId);
                if (rule != null)
                {
                    relatedTicketRuleRepository.Delete(rule);
                }
            }
        }

        public void RunRelatedTicketRuleTestQuery(string whereCondition)
        {
            // Null, empty or whitespace conditions return without running any query.
            if (string.IsNullOrWhiteSpace(whereCondition))
            {
                return;
            }

            relatedTicketRuleRepository.RunRelatedTicketRuleTestQuery(BuildRelatedTicketRuleTestQuery(whereCondition));
        }

        private string BuildRelatedTicketRuleTestQuery(string whereCondition)
        {
            // Because of top 0, the whole query returns no rows whatever the condition, so running
            // it only makes the database parse the condition and resolve its names. The condition
            // can use Query's aliases and custom columns through aliases such as TicketService or
            // TicketRequester. Ticket, section, SLA and requester custom tables are inner joined,
            // so tickets lacking those rows drop out. Solver, requested-for and account custom
            // tables are left joined, matching the optional joins in the inner select.
            StringBuilder sQuery = new StringBuilder($@"
                select * from 
				(
					select top 0
						t.iHdTicketId as TicketID,
						t.sHdTicket as TicketTitle,
						t.sHdTicketMessageTag as TicketMessageTag,
						p.TicketType as TicketServiceProcess,
						t.sHdTicketUserEmail as TicketRequesterEmail,
						t.sHdTicketUser as TicketRequesterName,
						s.sHdSection as TicketService,
						s.sHdSectionPhone as TicketServicePhone,
						solver.sPersonEmail as TicketSolverEmail,
						solver.sPerson as TicketSolverName,
						ts.TicketState as TicketStatus,
						t.FirstReactionDeadline,
						t.dHdTicketDeadline as TicketDeadline,
						t.Impact,
						t.Urgency,
						t.Priority,
						t.RelatedAccountId,
						t.sHdTicketGroup,
						t.sHdTicketDeviceCode,
						[Objects] = (select top 1 txtName from TicketNode join tblNode on intNodeId = NodeId where TicketId = t.iHdTicketId),
						requester.sPersonMobile as TicketRequesterMobile,
						requester.Email2 as TicketRequesterEmail2,
						requester.sPersonPhone as TicketRequesterPhoneToWork,
						requester.Phone2 as TicketRequesterPhoneToWork2,
						requester.mPersonContact as TicketRequesterOtherContacts,
						requester.sPersonDepartment as TicketRequesterDepartment,
						requester.sPersonWorkPosition as TicketRequesterPosition,
						requester.sPersonOffice as TicketRequesterOffice,
						requesterManager.sPerson as TicketRequesterManagerName,
						requester.sPersonPersonalNumber as TicketRequesterPersonalNumber,
						requesterAccount.sAccount as TicketRequesterAccountName,
						solver.sPersonMobile as TicketSolverMobile,
						solver.Email2 as TicketSolverEmail2,
						solver.sPersonPhone as TicketSolverPhoneToWork,
						solver.Phone2 as TicketSolverPhoneToWork2,
						solver.mPersonContact as TicketSolverOtherContacts,
						solver.sPersonDepartment as TicketSolverDepartment,
						solver.sPersonWorkPosition as TicketSolverPosition,
						solver.sPersonOffice as TicketSolverOffice,
						solverManager.sPerson as TicketSolverManagerName,
						solver.sPersonPersonalNumber as TicketSolverPersonalNumber,
						solverAccount.sAccount as TicketSolverAccountName,
						sla.sSla as TicketSLA,
						requestedFor.sPerson as TicketRequestedForName,
						requestedFor.sPersonMobile as TicketRequestedForMobile,
						requestedFor.sPersonEmail as TicketRequestedForEmail,
						requestedFor.Email2 as TicketRequestedForEmail2,
						requestedFor.sPersonPhone as TicketRequestedForPhoneToWork,
						requestedFor.Phone2 as TicketRequestedForPhoneToWork2,
						requestedFor.mPersonContact as TicketRequestedForOtherContacts,
						requestedFor.sPersonDepartment as TicketRequestedForDepartment,
						requestedFor.sPersonWorkPosition as TicketRequestedForPosition,
						requestedFor.sPersonOffice as TicketRequestedForOffice,
						requestedForManager.sPerson as TicketRequestedForManagerName,
						requestedFor.sPersonPersonalNumber as TicketRequestedForPersonalNumber,
						requestedForAccount.sAccount as TicketRequestedForAccountName,
						t.liHdTicketHdSectionId as SectionID,
						t.liHdTicketSlaId as SlaID,
						t.liHdTicketUserPersonId as TicketRequesterID,
						requester.liAccountId as TicketRequesterAccountID,
						t.liHdTicketSolverPersonId as TicketSolverID,
						solver.liAccountId as TicketSolverAccountID,
						t.RequestedForPersonId as RequestedForPersonID,
						requestedFor.liAccountId as TicketRequestedForAccountID
					from tHdTicket t
					inner join tHdSection s on s.iHdSectionId = t.liHdTicketHdSectionId
					inner join TicketType p on p.id = s.TicketTypeId
					inner join TicketState ts on ts.id = t.TicketStateId
					inner join tSla sla on sla.iSlaId = t.liHdTicketSlaId
					inner join tPerson requester on requester.iPersonId = t.liHdTicketUserPersonId
					left join tPerson solver on solver.iPersonId = t.liHdTicketSolverPersonId
					left join tPerson requesterManager on requesterManager.iPersonId = requester.liPersonManagerPersonId
					left join tPerson solverManager on solverManager.iPersonId = solver.liPersonManagerPersonId
					left join tAccount requesterAccount on requesterAccount.iAccountId = requester.liAccountId
					left join tAccount solverAccount on solverAccount.iAccountId = solver.liAccountId
					left join tPerson requestedFor on requestedFor.iPersonId = t.RequestedForPersonId 
					left join tPerson requestedForManager on requestedForManager.iPersonId = requestedFor.liPersonManagerPersonId
					left join tAccount requestedForAccount on requestedForAccount.iAccountId = requestedFor.liAccountId
				) Query
				inner join ({GetCustTableSubselect("tHdTicketCust", "liHdTicketId", "TC")}) as tHdTicketCust on tHdTicketCust.liHdTicketId = Query.TicketID
				inner join ({GetCustTableSubselect("tHdSectionCust", "liHdSectionId", "TS")}) as TicketService on liHdSectionId = Query.SectionID
				inner join ({GetCustTableSubselect("tSlaCust", "liSlaId", "TSLA")}) as TicketSLA on liSlaId = Query.SlaID
				inner join ({GetCustTableSubselect("tPersonCust", "liPersonId", "TR")}) as TicketRequester on TicketRequester.liPersonId = Query.TicketRequesterID
				left join ({GetCustTableSubselect("tAccountCust", "liAccountId", "TRA")}) as TicketRequesterAccount on TicketRequesterAccount.liAccountId = Query.TicketRequesterAccountID
				left join ({GetCustTableSubselect("tPersonCust", "liPersonId", "TSOL")}) as TicketSolver on TicketSolver.liPersonId = Query.TicketSolverID
				left join ({GetCustTableSubselect("tAccountCust", "liAccountId", "TSOLA")}) as TicketSolverAccount on TicketSolverAccount.liAccountId = Query.TicketSolverAccountID
				left join ({GetCustTableSubselect("tPersonCust", "liPersonId", "TRF")}) as TicketRequestedFor on TicketRequestedFor.liPersonId = Query.RequestedForPersonID
				left join ({GetCustTableSubselect("tAccountCust", "liAccountId", "TRFA")}) as TicketRequestedForAccount on TicketRequestedForAccount.liAccountId = Query.TicketRequestedForAccountID
				");

            // The where clause follows the literal's trailing whitespace, and the parentheses keep
            // an OR inside the condition grouped as one clause.
            if (!string.IsNullOrEmpty(whereCondition))
            {
                sQuery.Append($"where ({whereCondition})");
            }

            return sQuery.ToString();
        }

        private string GetCustTableSubselect(string table, string foreignKeyColumn, string prefix)
        {
            // Example: table tSlaCust, key liSlaId, prefix TSLA and one plain column Cost give
            // "select liSlaId, TSLA.[Cost] from tSlaCust as TSLA". With no custom columns the
            // result is just "select liSlaId from tSlaCust as TSLA".
            StringBuilder sQuery = new StringBuilder("select " + foreignKeyColumn);
            var customFields = tColumn.CustomColumns(table);
            if (customFields != null)
            {
                foreach (var item in customFields)
                {
                    // Doubling ] is the SQL Server escape inside [ ] delimiters, so a column name
                    // containing ] stays a single identifier.
                    string sColumn = item.sColumn.Replace("]","]]");

                    // Int columns flagged bUseColumnValue are replaced by their text from
                    // tColumnValue through a scalar subquery that keeps the column name as alias;
                    // in both formats {0} is the column and {1} the prefix.
                    string sCustomFieldSyntax = item.bUseColumnValue && item.Type == "int" ?
                        ", (SELECT mColumnValue FROM tColumnValue WHERE iColumnValueId = {1}.[{0}]) as [{0}]" : ", {1}.[{0}]";

                    sQuery.AppendFormat(sCustomFieldSyntax, sColumn, prefix);
                }
            }

            // Each caller passes a distinct prefix, so one table such as tPersonCust can appear
            // several times in the same query, for requester, solver and requested-for.
            sQuery.AppendFormat(" from {0} as {1}", table, prefix);

            return sQuery.ToString();
        }

        public IEnumerable<vColumnLoc> SuggestColumnsForRelatedTicketRule(int ticketTypeId, int localeId)
        {
            return relatedTicketRuleRepository.SuggestColumnsForRelatedTicketRule(ticketTypeId, localeId);
        }

        public void UpdateDocumentTableIds(int ruleId, string html)
        {
            relatedTicketRuleRepository.UpdateDocumentTableIds(ruleId, html);
        }
    }
}
