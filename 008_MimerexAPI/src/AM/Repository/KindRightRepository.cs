/*
 * Removes kind-right rows from the KindRight table.
 */
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.Common.Repository;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.AM.Repository;

internal class KindRightRepository : RepositoryBase, IKindRightRepository
{
	public KindRightRepository(IDbContext dbContext)
		: base(dbContext)
	{ }

	/// <summary>
	/// Deletes every KindRight row for the role; a role with no rows is a no-op.
	/// </summary>
	public void DeleteByRoleId(int roleId)
	{
		Log.Trace("{RoleId}", roleId);

		using var scope = dbContext.GetScope();
		scope.Connection.Execute("DELETE FROM KindRight WHERE RoleId = @roleId;", new { roleId }, scope.Transaction);
	}
}
