/*
 * Adds or removes a person's subscription to a ticket in the Subscriber table, each inside its own
 * transaction on the current connection scope.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.AspNetCore.Http;
using System.Transactions;

namespace Mimerex.WebApp.Models
{
    public class SubscriberModel : Subscriber
    {

        public static void GetNotifications(int personId, int ticketId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                // Inserts the person, the ticket, the current UTC time and the person again as the
                // fourth value. Because no column list is given, this depends on the table's
                // column order.
                var delete = scope.Connection.Execute(@"INSERT INTO [dbo].[Subscriber] VALUES (@personId, @ticketId, GETUTCDATE(), @personId);"
                , new { personId, ticketId }, scope.Transaction);

                scope.CommitTransaction();
            }
        }

        public static void CancelNotifications(int personId, int ticketId)
        {
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                // Removes every subscription row for this person and ticket pair. Finding no
                // matching row is not an error.
                var delete = scope.Connection.Execute(@"DELETE FROM [dbo].[Subscriber] WHERE PersonId = @personId AND TicketId = @ticketId;"
                , new { personId, ticketId }, scope.Transaction);

                scope.CommitTransaction();
            }
        }
    }
}
