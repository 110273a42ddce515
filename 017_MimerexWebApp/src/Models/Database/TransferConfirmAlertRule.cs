using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Dapper.Contrib.Extensions;
using System.Collections.Generic;
using RuleType = Mimerex.API.Common.Model.Database.TransferConfirmAlertRule.RuleType;

namespace Mimerex.WebApp.Models.Database
{
    /// <summary>
    /// A row of the handover-form reminder rules as the web app's settings page and handover mail
    /// read and write it: the row's id is the rule (RuleType), AlertRoleId only on the team rule.
    /// </summary>
    [Table("dbo.TransferConfirmAlertRule")]
    public class TransferConfirmAlertRule
    {
        [Key]
        public virtual int id { get; set; }
        public virtual bool Active { get; set; }
        public virtual int? AlertAfterDays { get; set; }
        public virtual int? AlertRoleId { get; set; }

        public static IEnumerable<TransferConfirmAlertRule> GetAllRules()
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<TransferConfirmAlertRule>("SELECT * FROM TransferConfirmAlertRule", transaction: scope.Transaction, buffered: true);
            }
        }

        public static void UpdateRule(RuleType rule, bool active, int alertAfterDays, int? alertRoleId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.Connection.Execute(@"
                    UPDATE TransferConfirmAlertRule
                        SET Active = @active,
                        AlertAfterDays = @alertAfterDays,
                        AlertRoleId = @alertRoleId
                    WHERE id = @id", new
                {
                    id = (int)rule,
                    active,
                    alertAfterDays,
                    alertRoleId
                }, scope.Transaction);
            }
        }
    }
}
