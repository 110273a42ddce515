/*
 * Suggests up to 50 distinct software profiles with bMemberSwProfile = 0, filtered on sSwProfile
 * by the LikeFilterWoDiacritics clause and ordered by name.
 */
using System.Collections.Generic;
using Dapper;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;

namespace Mimerex.WebApp.Repository.AM
{
    public class SoftwareProfileRepository : ISoftwareProfileRepository
    {
        public IEnumerable<tSwProfile> Suggest(string suggest)
        {
            var query = $@"
                select distinct top 50
                    sw.iSwProfileId,
                    sw.sSwProfile,
                    sw.mDescription
                from tSwProfile sw
                where sw.bMemberSwProfile = 0 {StringLib.LikeFilterWoDiacritics("sSwProfile", suggest)}
                order by sw.sSwProfile";
            using (var scope = ConnectionScope.Get())
            {
                // Dapper buffers Query results by default, so the rows are read before the scope
                // is disposed on return.
                return scope.Connection.Query<tSwProfile>(query, transaction: scope.Transaction);
            }
        }
    }
}
