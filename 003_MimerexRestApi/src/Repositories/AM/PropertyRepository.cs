/*
 * Reads object properties and localized kind names with Dapper, each query on a connection scope
 * from the shared db context and inside its transaction. GetAllByObjects loads the requested ids
 * into a temporary table, joins each property to its localized kind and, when the caller may not
 * read everything, keeps only kinds the current person's roles may read; GetNonLocalizedName maps
 * a localized kind name back to its base name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Mimerex.Context.DB;
using Mimerex.Rest.Api.Infrastructure;
using Mimerex.Rest.Api.Infrastructure.Helpers;
using Mimerex.Rest.Api.Models.AM;
using Mimerex.Rest.Api.Repositories.Common.Implementation;
using Dapper;


namespace Mimerex.Rest.Api.Repositories.AM
{
    public class PropertyRepository : BaseRepository, IPropertyRepository
    {
        #region Public methods
        public PropertyRepository(IDbContext dbContext) : base(dbContext)
        {
        }

        /// <summary>
        /// Returns one row per property of the given nodes, with Name taken from the kind's name in
        /// the current person's locale; canReadAll decides whether the per-role read filter is
        /// spliced into the SQL.
        /// </summary>
        public async Task<IEnumerable<ObjectProperty>> GetAllByObjects(IEnumerable<int> objectIds, bool canReadAll)
        {

            // An empty id list returns an empty list at once, so no temporary table is built and
            // the database is not queried.
            if(!objectIds.Any())
            {
                return new List<ObjectProperty>();
            }

            // Without canReadAll, the cross apply keeps a property only if some role of the
            // current person has a KindRight row for its kind whose ClassId is null or equals the
            // node's class with CanRead 1; with one granting role (CanRead 1) and one denying role
            // (CanRead 0), max is 1 and the property is kept.
            string sql = $@"

                {SqlQueryHelper.CreateAndFillTempTable("objectIds", objectIds)}

                select 
                p.txtValue as Value,
                k.LocalizedName as Name, 
                p.intNameOrder as NameOrder,
                p.intPropertyId as Id,
                k.intKindCode as KindCode,
                p.lintNodeId as ObjectId
            from tblProperty p
            join vPropertyKindInherited pk on p.intPropertyId = pk.intPropertyId 
		    join #objectIds ids on p.lintNodeId=ids.id
            {(canReadAll?"":
            $@"join tblNode n on p.lintNodeId=n.intNodeId
            cross apply (
			    select
				    kr.KindId
			    from KindRight kr 
				    join tRolePerson rp on rp.liRolePersonRoleId=kr.RoleId and rp.liRolePersonPersonId=@personId
			    where kr.KindId=pk.lintKindId and (kr.ClassId is null or kr.ClassId=n.lintClassId)
			    group by kr.KindId
			    having max(kr.CanRead)=1
		    ) kr
            ")}

            join vKindLoc k on p.lintKindId = k.intKindId and k.KindLocaleId = @localeId 
            left join vPropertyFromAD pAD on p.intPropertyId = pAD.intPropertyId

            drop table #objectIds;
            ";
            
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // personId is always bound but only referenced when the rights filter is in the
                // SQL.
                IEnumerable<ObjectProperty> properties = await scope.Connection.QueryAsync<ObjectProperty>(sql
                    , new { localeId = PersonPrincipal.CurrentPersonLocaleOrDefault, personId = PersonPrincipal.CurrentPersonId } , scope.Transaction);
                return properties;
            }
        }

        public async Task<string> GetNonLocalizedName(string localizedName, int localeId)
        {
            using (IConnectionScope scope = dbContext.GetScope())
            {
                // ExecuteScalarAsync takes the first column of the first matching row, so the
                // result is null when no kind has this localized name in that locale.
                string nonLocalizedName = await scope.Connection.ExecuteScalarAsync<string>(@"select txtName from vKindLoc where LocalizedName=@localizedName and KindLocaleId=@localeId"
                    , new { localizedName, localeId }, scope.Transaction);
                return nonLocalizedName;
            }
        }

        #endregion
    }
}
