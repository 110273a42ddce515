/*
 * Queues an outgoing mail by inserting the MailMessage as a row through Dapper.Contrib, inside a
 * db-context scope.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Repository.Implementation
{
    internal class MailRepository : RepositoryBase, IMailRepository
    {
        public MailRepository(IDbContext dbContext)
            : base(dbContext)
        {
        }


        public void Queue(MailMessage message)
        {
            // Only the message length and priority are logged; a null message or body logs 0 and
            // null.
            Log.Trace("{EmlMailLength} {Priority}", message?.EmlMail?.Length ?? 0, message?.Priority);
            using var scope = dbContext.GetScope();
            scope.Connection.Insert(message, scope.Transaction);
        }
    }
}
