/*
 * Reads the SMTP settings: Dapper.Contrib's GetAll loads every tSmtp row, and Get returns the
 * first one, or null when the table is empty.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using System.Linq;
using Dapper.Contrib.Extensions;

namespace Mimerex.API.Common.Repository
{
    internal class SmtpRepository : RepositoryBase, ISmtpRepository
    {
        public SmtpRepository(IDbContext dbContext) : base(dbContext) { }


        public tSmtp Get()
        {
            Log.Trace("");

            using var scope = dbContext.GetScope();

            return scope.Connection.GetAll<tSmtp>(scope.Transaction).FirstOrDefault();
        }
    }
}
