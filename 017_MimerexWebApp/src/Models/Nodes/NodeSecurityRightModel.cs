/*
 * Loads and saves one user-node security right whose member is either a person or a role. Get
 * reads the row by key, or returns a fresh model when there is no key or no matching row. Execute
 * then turns MemberId and IsPerson back into the person and role ids before it adds or updates
 * through ObjectRight.
 */
using Mimerex.API.AM;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;

namespace Mimerex.WebApp.Models.Nodes
{
	public class NodeSecurityRightModel : API.Common.Model.Database.tblUserNodeRight
	{
		public int MemberId { get; set; }
		public bool IsPerson { get; set; }

		public NodeSecurityRightModel()
		{
		}

		/// <summary>
		/// A positive personId selects a person member; otherwise the role is used. For example,
		/// (0, 7) gives a role member 7.
		/// </summary>
		public NodeSecurityRightModel(int personId, int roleId)
		{
			IsPerson = personId > 0;
			MemberId = (IsPerson) ? personId : roleId;

			lintClassId = 0;
		}


		public static NodeSecurityRightModel Get(int id, int personId, int roleId)
		{
			NodeSecurityRightModel model = new NodeSecurityRightModel(personId, roleId);

			// An id of zero or less skips the database and returns the new model.
			if (id > 0)
			{
				using ScopeInfo scopeInfo = ConnectionScope.Get();

				// A lookup by key returns one row at most; a missing id keeps the new model built
				// from personId and roleId.
				NodeSecurityRightModel found = scopeInfo.Connection.Query<NodeSecurityRightModel>("select * from  tblUserNodeRight where intUserNodeRightId = @id", new { id }, transaction: scopeInfo.Transaction).SingleOrDefault();
				if (found == null)
					return model;
				model = found;
				// A row with no person id is assumed to have a role id, because .Value is read
				// without a check.
				model.IsPerson = (model.liPersonId != null);
				model.MemberId = (model.liPersonId ?? model.liRoleId.Value);
				model.lintClassId = model.lintClassId ?? 0;
			}

			return model;

		}


		public static void Execute(NodeSecurityRightModel model)
		{
			// Exactly one of the two ids is set and the other is cleared. A positive key updates
			// the row; otherwise a new one is added under the current person.
			model.liPersonId = (!model.IsPerson) ? (int?)null : model.MemberId;
			model.liRoleId = (model.IsPerson) ? (int?)null : model.MemberId;

			if (model.intUserNodeRightId > 0)
				ObjectRight.Update(model, PersonPrincipal.CurrentPersonId);
			else
				ObjectRight.Add(model, PersonPrincipal.CurrentPersonId);
		}
	}
}
