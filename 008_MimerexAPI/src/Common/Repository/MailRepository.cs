/*
 * Queues outgoing mail by inserting a MailMessage row through Dapper.Contrib in the context's
 * current transaction. The trace records only the EML length and the priority, and tolerates a
 * null message.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using System.Collections.Generic;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using System.Text.Json;
using Newtonsoft.Json;

namespace Mimerex.API.Common.Repository
{
    class MailRepository : RepositoryBase, IMailRepository
    {
        public MailRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        

        public void Queue(MailMessage message)
        {
            Log.Trace("{EmlMailLength} {Priority}", message?.EmlMail?.Length ?? 0, message?.Priority);
            using var scope = dbContext.GetScope();
            scope.Connection.Insert(message, scope.Transaction);
        }
    }
}
