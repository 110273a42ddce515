/*
 * Reads ticket priority values from the column-value table on the shared connection scope's
 * connection and transaction: a name lookup, the flagged default, and a priority derived from
 * impact and urgency orders.
 */
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    public class TicketPriority
    {
        public static string GetPriorityName(int? id)
        {
            // A missing id yields an empty string without touching the database; an id with no row
            // makes First throw.
            if (!id.HasValue)
            {
                return "";
            }

            using (ScopeInfo context = ConnectionScope.Get())
            {
                return
                    context.Connection.Query<string>("select mColumnValue from tColumnValue where iColumnValueId = @id", new { id = id.Value }, transaction: context.Transaction).First();
            }
        }

        public static int Default()
        {
            using (ScopeInfo context = ConnectionScope.Get())
            {
                // Returns 0 when no Priority value of tHdTicket has sExtra1 set to '1'.
                return context.Connection.Query<int>("select iColumnValueId from tColumnValue where sExtra1 = '1' and liColumnId = (select iColumnId from tColumn where sColumn = N'Priority' and sTable = N'tHdTicket')", null, transaction: context.Transaction).FirstOrDefault();
            }
        }

        public static int PriorityCalculator(int impactColumnValueId, int urgencyColumnValueId)
        {
            tColumnValue impactColVal = ColumnValue.Get(impactColumnValueId);
            tColumnValue urgencyColVal = ColumnValue.Get(urgencyColumnValueId);

            // The impact and urgency orders are added and one is subtracted, so orders 2 and 3
            // give score 4; the id of the Priority row with that order is returned, or 0 if there
            // is none.
            int score = (int)(impactColVal.nOrder + urgencyColVal.nOrder - 1d);

            using (ScopeInfo context = ConnectionScope.Get())
            {
                return context.Connection.Query<int>("select iColumnValueId from tColumnValue where nOrder = @score and liColumnId = (select iColumnId from tColumn where sColumn = N'Priority' and sTable = N'tHdTicket' )", new { score = score }, transaction: context.Transaction).FirstOrDefault();
            }
        }
    }
}
