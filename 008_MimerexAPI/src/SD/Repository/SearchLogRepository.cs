/*
 * Saves one SearchLog entry per call, storing its time stamp, query text and person id with a
 * hand-written insert that runs inside the scope's transaction.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.SD.Repository;
internal class SearchLogRepository : RepositoryBase, ISearchLogRepository
{
    public SearchLogRepository(IDbContext dbContext) : base(dbContext) { }

    public void Create(SearchLog searchLogModel)
    {
        using (var scope = dbContext.GetScope())
        {
            var conn = scope.Connection;
            var query = @"
insert into SearchLog ([TimeStamp], [Query], [PersonId])
values (@TimeStamp, @Query, @PersonId);";
            // The model's _Query property fills the Query column. Query is used only to run the
            // insert, and its empty result is discarded.
            conn.Query(query, 
                new { TimeStamp = searchLogModel.TimeStamp, Query = searchLogModel._Query, PersonId = searchLogModel.PersonId }, 
                transaction: scope.Transaction);
        }
    }
}
