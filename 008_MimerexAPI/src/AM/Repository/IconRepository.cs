/*
 * Looks up and stores icon rows in tblIcon by id, by description, or through a class's default
 * template node.
 */
using Dapper;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;

namespace Mimerex.API.AM.Repository;

internal class IconRepository : RepositoryBase, IIconRepository
{
	public IconRepository(IDbContext dbContext)
		: base(dbContext)
	{
	}

	/// <summary>
	/// The discarded scope stays open for the whole of the base-class Get call.
	/// </summary>
	public tblIcon GetById(int id)
	{
		Log.Trace("{Id}", id);
		using var _ = dbContext.GetScope();
		return Get<tblIcon>(id);
	}

	/// <summary>
	/// Returns null when no description matches; top 1 returns a single id even if several icons
	/// share the description.
	/// </summary>
	public int? GetIdByName(string name)
	{
		Log.Trace("{Name}", name);
		using var scope = dbContext.GetScope();
		return scope.Connection.QueryFirstOrDefault<int?>("select top 1 intIconId from tblIcon where txtDesc = @name", new { name }, scope.Transaction);
	}

	public int Insert(tblIcon icon)
	{
		return (int)Create(icon);
	}

	/// <summary>
	/// Returns null when the class does not exist or has no default template node;
	/// QuerySingleOrDefault throws if the join yields more than one row.
	/// </summary>
	public int? GetIdByObjectClass(int classId)
	{
		Log.Trace("{ClassId}", classId);
		using var scope = dbContext.GetScope();
		return scope.Connection.QuerySingleOrDefault<int?>(
			@"
                    select 
                        n.lintIconId
                    from tblClass c
                        join tblNode n on c.DefaultObjectTemplateNodeId = n.intNodeId
                    where c.intClassId = @classId
                ",
			new { classId }, scope.Transaction);
	}
}
