/*
 * Loads every prefix/suffix pair from HdSectionMessageTag as TicketMessageTag objects, with no
 * filter or ordering, inside a database scope.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using System.Collections.Generic;

namespace Mimerex.API.SD.Repository;
internal class SectionMessageTagRepository : RepositoryBase, ISectionMessageTagRepository
{
    public SectionMessageTagRepository(IDbContext dbContext) : base(dbContext) { }

    public IEnumerable<TicketMessageTag> GetAll()
    {
        Log.Trace();

        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;
            // ISNULL replaces a NULL prefix or suffix with an empty string, so the mapped
            // properties are never null.
            var query = "SELECT ISNULL(Prefix, '') Prefix, ISNULL(Suffix, '') Suffix FROM HdSectionMessageTag";
            return conn.Query<TicketMessageTag>(query, transaction: scope.Transaction);
        }
    }
}
