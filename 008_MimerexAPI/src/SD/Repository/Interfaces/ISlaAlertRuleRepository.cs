using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD.Model;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository.Interfaces
{
    /// <summary>
    /// Repositry for SLA ALert Rule items.
    /// </summary>
    internal interface ISlaAlertRuleRepository
    {
        /// <summary>
        /// Gets all SLA ALert Rule items.
        /// </summary>
        IEnumerable<tSlaAlertRule> GetAll();

        /// <summary>
        /// Gets items of tickets, where exists any SLA Deadline alert.
        /// </summary>
        /// <param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsDeadline(int ruleId);

        /// <summary>
        /// Gets items of tickets, where exists any SLA Deadline alert for summary type notification.
        /// </summary>
        /// <param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertDeadlineSummary> GetExpiredTicketsDeadlineSummary(tSlaAlertRule rule);

        /// <summary>
        /// Gets items of tickets, where exists any SLA First RActionalert.
        /// </summary>
        /// <param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsFirstReaction(int ruleId);

        /// <summary>
        /// Gets items of tickets, where exists any SLA First Reaction alert for summary type notification.
        /// </summary>
        /// <param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertFirstReactionSummary> GetExpiredTicketsFirstReactionSummary(tSlaAlertRule rule);

        /// <summary>
        /// Gets items of tickets, where alert Inactive approvers exists.
        /// </summary>
        /// <param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveApprovers(int ruleId);

        /// <summary>
        /// Gets items of tickets, where alert Inactive approvers exists for summary type notification.
        /// </summary>
        /// <param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveApproversSummary(tSlaAlertRule rule);

        /// <summary>
        /// Gets items of tickets, where alert Inactive operators exists.
        /// </summary>
        ///<param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveOperators(int ruleId);

        /// <summary>
        /// Gets items of tickets, where alert Inactive operators exists for summary type alerts.
        /// </summary>
        ///<param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveOperatorsSummary(tSlaAlertRule rule);

        /// <summary>
        /// Gets items of tickets, where alert Inactive requesters exists.
        /// </summary>
        /// <param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveRequesters(int ruleId);

        /// <summary>
        /// Gets items of tickets, where alert Inactive requesters exists for summary type alerts.
        /// </summary>
        /// <param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveRequestersSummary(tSlaAlertRule rule);

        /// <summary>
        /// Gets items of tickets, where alert Inactive solver groups exists.
        /// </summary>
        /// <param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveSolverGroups(int ruleId);

        /// <summary>
        /// Gets items of tickets, where alert Inactive solver gropus exists for summary type alerts.
        /// </summary>
        /// <param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveSolverGroupsSummary(tSlaAlertRule rule);

        /// <summary>
        /// Gets items of tickets, where alert Inactive solvers exists.
        /// </summary>
        /// <param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInactiveSolvers(int ruleId);

        /// <summary>
        /// Gets items of tickets, where alert Inactive solvers exists for summary type alerts.
        /// </summary>
        /// <param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertInactiveUsersSummary> GetExpiredTicketsInactiveSolversSummary(tSlaAlertRule rule);

        /// <summary>
        /// Gets items of tickets, where alert Internal target exists.
        /// </summary>
        /// <param name="ruleId">ID of rule which is checked</param>
        IEnumerable<SlaAlertExpiredTicket> GetExpiredTicketsInternalTarget(int ruleId);

        /// <summary>
        /// Gets items of tickets, where alert Internal target exists for summary type alert.
        /// </summary>
        /// <param name="rule">SLA Alert Rule which is checked</param>
        IEnumerable<SlaAlertInternalTargetSummary> GetExpiredTicketsInternalTargetSummary(tSlaAlertRule rule);

        /// <summary>
        /// Updates one SLA Alert Rule item.
        /// </summary>
        /// <param name="rule">SLA Alert Rule item</param>
        void Update(tSlaAlertRule rule);
    }
}
