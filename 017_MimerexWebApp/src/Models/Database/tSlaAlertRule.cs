/*
 * Saves SLA alert rules and the persons and groups they are sent to, using Dapper on the
 * connection and transaction of a ConnectionScope that every statement passes along.
 * RuleIsNotAlreadyInDatabase looks for another rule of the same SLA with the same trigger hours.
 * CreateOrUpdate writes the rule row first, so that a new rule has its identity before any
 * receiver rows refer to it. It then deletes the listed receivers and inserts the new ones, in
 * that order.
 */
using Dapper;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// An SLA alert rule (008's table class) with the saving the SLA alert-rule editor does: the
    /// rule row and the persons and groups it is sent to (SlaAlertRuleReceiver).
    /// </summary>
    public class tSlaAlertRule : API.Common.Model.Database.tSlaAlertRule
    {
        /// <summary>
        /// True when no other rule of the same SLA fires on the same condition: the same inactive
        /// hours (and inactive role), first-reaction, deadline and internal-target hours.
        /// </summary>
        public static bool RuleIsNotAlreadyInDatabase(API.Common.Model.Database.tSlaAlertRule rule)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Each column matches when the values are equal or both are NULL, because NULL =
                // NULL is not true in SQL. The id <> @id test keeps an edited rule from counting
                // as its own duplicate. Severity, repeat, summary hour and receivers are not
                // compared.
                return !scope.Connection.ExecuteScalar<bool>(@"
SELECT CASE WHEN EXISTS (
    SELECT 1 FROM tSlaAlertRule
    WHERE id <> @id AND liSlaId = @liSlaId
        AND (fInactiveHours = @fInactiveHours OR (fInactiveHours IS NULL AND @fInactiveHours IS NULL))
        AND (liInactiveRoleStringId = @liInactiveRoleStringId OR (liInactiveRoleStringId IS NULL AND @liInactiveRoleStringId IS NULL))
        AND (FirstReactionExpireHours = @FirstReactionExpireHours OR (FirstReactionExpireHours IS NULL AND @FirstReactionExpireHours IS NULL))
        AND (fDeadlineExpireHours = @fDeadlineExpireHours OR (fDeadlineExpireHours IS NULL AND @fDeadlineExpireHours IS NULL))
        AND (InternalTargetExpireHours = @InternalTargetExpireHours OR (InternalTargetExpireHours IS NULL AND @InternalTargetExpireHours IS NULL))
) THEN 1 ELSE 0 END",
                    new { rule.id, rule.liSlaId, rule.fInactiveHours, rule.liInactiveRoleStringId, rule.FirstReactionExpireHours, rule.fDeadlineExpireHours, rule.InternalTargetExpireHours },
                    scope.Transaction);
            }
        }

        /// <summary>
        /// Inserts the rule (id 0) or updates it, then takes the persons and groups of the
        /// comma-separated "remove" lists off its receivers and adds those of the "create" lists.
        /// </summary>
        public static void CreateOrUpdate(API.Common.Model.Database.tSlaAlertRule rule, string userReceiversRemove, string groupReceiversRemove, string userReceiversCreate, string groupReceiversCreate)
        {
            using (var scope = ConnectionScope.Get())
            {
                // One parameter object serves both statements; the INSERT ignores its id.
                var values = new
                {
                    rule.id, rule.liSlaId, rule.TicketAlertSeverityId, rule.SendByEmail, rule.fDeadlineExpireHours, rule.FirstReactionExpireHours,
                    rule.InternalTargetExpireHours, rule.liInactiveRoleStringId, rule.liToRoleStringId, rule.fInactiveHours, rule.fRepeatEveryHours, rule.fSummarySendHour
                };

                if (rule.id == 0)
                {
                    // SCOPE_IDENTITY in the same batch returns the identity this INSERT created.
                    // Storing it in rule.id lets the receiver statements below, and the caller,
                    // use the new id.
                    rule.id = scope.Connection.ExecuteScalar<int>(@"
INSERT INTO tSlaAlertRule (liSlaId, TicketAlertSeverityId, SendByEmail, fDeadlineExpireHours, FirstReactionExpireHours, InternalTargetExpireHours,
    liInactiveRoleStringId, liToRoleStringId, fInactiveHours, fRepeatEveryHours, fSummarySendHour)
VALUES (@liSlaId, @TicketAlertSeverityId, @SendByEmail, @fDeadlineExpireHours, @FirstReactionExpireHours, @InternalTargetExpireHours,
    @liInactiveRoleStringId, @liToRoleStringId, @fInactiveHours, @fRepeatEveryHours, @fSummarySendHour);
SELECT CAST(SCOPE_IDENTITY() AS int);", values, scope.Transaction);
                }
                else
                {
                    scope.Connection.Execute(@"
UPDATE tSlaAlertRule SET liSlaId = @liSlaId, TicketAlertSeverityId = @TicketAlertSeverityId, SendByEmail = @SendByEmail,
    fDeadlineExpireHours = @fDeadlineExpireHours, FirstReactionExpireHours = @FirstReactionExpireHours, InternalTargetExpireHours = @InternalTargetExpireHours,
    liInactiveRoleStringId = @liInactiveRoleStringId, liToRoleStringId = @liToRoleStringId, fInactiveHours = @fInactiveHours,
    fRepeatEveryHours = @fRepeatEveryHours, fSummarySendHour = @fSummarySendHour
WHERE id = @id", values, scope.Transaction);
                }

                var personsRemoved = (userReceiversRemove ?? string.Empty).ToIntList(',');
                var rolesRemoved = (groupReceiversRemove ?? string.Empty).ToIntList(',');
                // The DELETE runs only when at least one remove list holds ids.
                if (personsRemoved.Any() || rolesRemoved.Any())
                {
                    // DefaultIfEmpty(0) stands in for a list with no ids, so both IN lists get a
                    // value. For example, persons "5,7" with no groups gives PersonId IN (5,7) OR
                    // RoleId IN (0).
                    scope.Connection.Execute(@"
DELETE FROM SlaAlertRuleReceiver
WHERE SlaAlertRuleId = @ruleId AND (PersonId IN @personsRemoved OR RoleId IN @rolesRemoved)",
                        new { ruleId = rule.id, personsRemoved = personsRemoved.DefaultIfEmpty(0), rolesRemoved = rolesRemoved.DefaultIfEmpty(0) }, scope.Transaction);
                }

                // Removals ran first, so an id in both the remove and the create list ends up as a
                // receiver. Each person becomes its own row with RoleId NULL.
                foreach (int personId in (userReceiversCreate ?? string.Empty).ToIntList(','))
                {
                    scope.Connection.Execute(@"INSERT INTO SlaAlertRuleReceiver (PersonId, RoleId, SlaAlertRuleId) VALUES (@personId, NULL, @ruleId)",
                        new { personId, ruleId = rule.id }, scope.Transaction);
                }

                foreach (int roleId in (groupReceiversCreate ?? string.Empty).ToIntList(','))
                {
                    // A group receiver row has PersonId NULL, the mirror of the person rows above.
                    scope.Connection.Execute(@"INSERT INTO SlaAlertRuleReceiver (PersonId, RoleId, SlaAlertRuleId) VALUES (NULL, @roleId, @ruleId)",
                        new { roleId, ruleId = rule.id }, scope.Transaction);
                }
            }
        }
    }
}
