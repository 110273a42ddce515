/*
 * Looks up software profiles by name for suggestion lists.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Repository.AM.Implementation
{
    public class SoftwareProfileRepository : ISoftwareProfileRepository
    {
        public IEnumerable<tSwProfile> Suggest(string suggest)
        {
            // Returns at most 50 distinct non-member profiles ordered by name; the text from
            // LikeFilterWoDiacritics is appended right after the bMemberSwProfile check and so
            // becomes part of the where clause.
            var sql = @"
                select distinct top 50
                    sw.iSwProfileId,
                    sw.sSwProfile,
                    sw.mDescription
                from tSwProfile sw
                where sw.bMemberSwProfile = 0 " + StringLib.LikeFilterWoDiacritics("sSwProfile", suggest) + @"
                order by sw.sSwProfile";

            using (var scope = ConnectionScope.Get())
            {
                return scope.Connection.Query<tSwProfile>(sql, transaction: scope.Transaction);
            }
        }
    }
}
