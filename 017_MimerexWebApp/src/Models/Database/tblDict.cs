/*
 * Runs read-only Dapper queries over the class dictionary tblDict and related node tables to feed
 * class pickers and lookups. Each static method opens a scope from ConnectionScope.Get and passes
 * scope.Transaction, so its query runs inside whatever transaction that scope holds. The search
 * methods share one filter: a case- and accent-insensitive substring match on txtText, skipped
 * when the sample is null or empty. Results come back as dynamic rows with Id, Name and sometimes
 * IconId columns, except GetClassById, which maps to vClass.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Dapper;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Infrastructure;
using System.Linq;

namespace Mimerex.WebApp.Models.Database
{
    public class tblDict
	{
		public class SuggestDictModel
		{
			public int? Id { get; set; }
			public string Name { get; set; }
			/// <summary>
			/// Built on every read from IconId and the cached object-icons access token.
			/// </summary>
			public string Icon { get { return UrlHelper.DefaultAction(
				"Icon",
				"Object",
				new { iconId = IconId, accessToken = CacheParams.ObjectIcons.Value }); } }

			public int? IconId { get; set; }
        }

		/// <summary>
		/// Returns both classes and all-class object entries, and isnull turns the Id of rows
		/// without lintClassId into 0. The hideAllClasses flag is written into the SQL text rather
		/// than passed as a parameter, and it drops those rows.
		/// </summary>
		public static async Task<IEnumerable<dynamic>> GetAllClassesSuggestionAsync(string suggest, bool hideAllClasses = false, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
		{
			using (ScopeInfo scope = ConnectionScope.Get())
			{
				return await scope.Connection.QueryAsync(
					new CommandDefinition(
						$@"select isnull(lintClassId, 0) [Id], txtText [Name] from tblDict
where (lintClassId is not null or lintAllClassObjId is not null)
    and (txtText LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
    {(hideAllClasses? "AND lintClassId IS NOT NULL" : "")}
order by txtText",
						new { sample = suggest },
						scope.Transaction,
						null,
						commandType: null,
						flags: CommandFlags.Buffered,
						cancellationToken: cancellationToken));
			}
		}

		/// <summary>
		/// Lists only classes with at least one template node outside class 3, each with the
		/// smallest icon id among those templates. computerOnly also limits the result to classes
		/// with bComputer = 1.
		/// </summary>
		public static IEnumerable<dynamic> GetClassesWithTemplateSuggestion(string suggest, bool computerOnly = false)
		{
			using (var scope = ConnectionScope.Get())
			{
				return scope.Connection.Query(
					$@"select
    c.intClassId [Id],
    d.txtText [Name],
    t.IconId [IconId]
from tblClass c
    join tblDict d on d.lintClassId=c.intClassId
    inner join (
        select
            o.lintClassId,
            min(o.lintIconId) IconId
        from tblNode o
        where o.IsTemplate = 1 and o.lintClassId != 3
        group by o.lintClassId
    ) t on t.lintClassId=c.intClassId
where (d.txtText LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')
{(computerOnly ? " AND c.bComputer = 1" : "")}",
					new { sample = suggest },
					scope.Transaction);
			}
		}

		/// <summary>
		/// Matches id against either the class id or the all-class object id and prefers the class
		/// id as Id. The left join leaves IconId null when no template exists, and the method
		/// returns null when nothing matches.
		/// </summary>
		public static async Task<dynamic> GetSpecificClassSuggestionAsync(int? id, System.Threading.CancellationToken cancellationToken = new System.Threading.CancellationToken())
		{
			using (var scope = ConnectionScope.Get())
			{
				return (await scope.Connection.QueryAsync(
					new CommandDefinition(
						@"
				select ISNULL(td.lintClassId,lintAllClassObjId) [Id], txtText [Name], t.IconId [IconId] 
				from tblDict td
				left join (
					select
						o.lintClassId,
						min(o.lintIconId) IconId
					from tblNode o
					where o.IsTemplate = 1 and o.lintClassId != 3
					group by o.lintClassId
				) t on t.lintClassId = td.lintClassId
				where td.lintAllClassObjId = @id or td.lintClassId = @id",
						new { id },
						scope.Transaction,
						null,
						commandType: null,
						flags: CommandFlags.Buffered,
						cancellationToken: cancellationToken))).FirstOrDefault();
			}
		}

		/// <summary>
		/// Returns null when no vClass row has this id.
		/// </summary>
		public static vClass GetClassById(int id)
		{
			using (var scope = ConnectionScope.Get())
			{
				return scope.Connection.Query<vClass>(@"
                select intClassId, txtClass, bComputer from vClass where intClassId = @id",
				new { id }, scope.Transaction).FirstOrDefault();
			}
		}

		/// <summary>
		/// Finds distinct classes of child nodes under root nodes of class 3, limited by kind
		/// through ClassKind and by the name sample.
		/// </summary>
		public static IEnumerable<dynamic> GetClassesForPropertyDefinition(int kindId, string sample)
		{
			using (var scope = ConnectionScope.Get())
			{
				return scope.Connection.Query($@"select distinct
		o.lintClassId as id,
		dc.txtText Name,
		o.lintIconId as IconId
	from tblNode p
	join tblNodeParent np on np.lintParentNodeId = p.intNodeId
	join tblNode o on o.intNodeId = np.lintNodeId
	join tblDict dc on dc.lintClassId = o.lintClassId
	join ClassKind ck on ck.ClassId = o.lintClassId
	WHERE p.lintParentId is null and p.lintClassId = 3 and ck.KindId = @kindId and (dc.txtText LIKE N'%' + @sample + N'%' COLLATE Latin1_General_CI_AI OR @sample IS NULL OR @sample = '')",
				new { kindId, sample}, scope.Transaction);
			}
		}
	}
}
