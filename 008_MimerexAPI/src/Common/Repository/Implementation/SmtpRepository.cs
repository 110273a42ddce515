/*
 * Reads the SMTP settings: GetAll loads every tSmtp row on the scope's connection and transaction,
 * and Get returns the first row, or null when the table is empty.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;
using Dapper.Contrib.Extensions;
using System.Linq;

namespace Mimerex.API.Common.Repository.Implementation;

internal class SmtpRepository : RepositoryBase, ISmtpRepository
{
    public SmtpRepository(IDbContext dbContext) : base(dbContext)
    {
    }

    public tSmtp Get()
    {
        Log.Trace();

        using var scope = dbContext.GetScope();
        var data = scope.Connection.GetAll<tSmtp>(scope.Transaction);

        return data.FirstOrDefault();
    }
}
