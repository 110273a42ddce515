using Dapper;
using Dapper.Contrib.Extensions;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using System.Linq;

namespace Mimerex.WebApp.Models.ReceivedMessageRules
{
    /// <summary>
    /// The static changes 017's callers make on the ReceivedMessageRule table class (which 008 holds).
    /// Rules are applied in OrderNum order, 1 first, with no gaps.
    /// </summary>
    public static class ReceivedMessageRuleTable
    {
        extension(ReceivedMessageRule)
        {
            /// <summary>A new rule (id 0) goes last; the model gets its new id.</summary>
            public static void CreateOrUpdate(ReceivedMessageRule model)
            {
                using (var scope = ConnectionScope.Get())
                {
                    if (model.id == 0)
                    {
                        model.OrderNum = scope.Connection.ExecuteScalar<int>("select isnull(max(OrderNum), 0) + 1 from ReceivedMessageRule", transaction: scope.Transaction);
                        model.id = (int)scope.Connection.Insert<ReceivedMessageRule>(model, scope.Transaction);
                    }
                    else
                    {
                        scope.Connection.Update<ReceivedMessageRule>(model, scope.Transaction);
                    }
                }
            }

            /// <summary>Swaps the rule at one place with the rule at another; nothing moves when either place is empty.</summary>
            public static void MoveRule(int position, int newPosition)
            {
                using (var scope = ConnectionScope.Get())
                {
                    scope.Connection.Execute(@"if exists (select 1 from ReceivedMessageRule where OrderNum = @position)
                        and exists (select 1 from ReceivedMessageRule where OrderNum = @newPosition)
                        update ReceivedMessageRule
                        set OrderNum = case when OrderNum = @position then @newPosition else @position end
                        where OrderNum in (@position, @newPosition)", new { position, newPosition }, scope.Transaction);
                }
            }

            /// <summary>
            /// Deletes the rules of the comma-separated ids; orders are their places, highest first, so
            /// each place closes up the rules after it.
            /// </summary>
            public static void RemoveRules(string ids, int[] orders)
            {
                var ruleIds = ids.Split(',').Select(int.Parse).ToArray();
                using (var scope = ConnectionScope.Get())
                {
                    scope.BeginTransaction();
                    scope.Connection.Execute("delete from ReceivedMessageRule where id in @ruleIds", new { ruleIds }, scope.Transaction);
                    foreach (var order in orders)
                    {
                        scope.Connection.Execute("update ReceivedMessageRule set OrderNum = OrderNum - 1 where OrderNum > @order", new { order }, scope.Transaction);
                    }
                    scope.CommitTransaction();
                }
            }
        }
    }
}
