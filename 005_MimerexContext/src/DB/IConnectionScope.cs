using System;
using System.Data;
using Microsoft.Data.SqlClient;

namespace Mimerex.Context.DB
{
	public interface IConnectionScope : IDisposable
	{
		/// <summary>
		/// The first call on a context opens the real transaction; later calls from other scopes
		/// join it and may set a savepoint.
		/// </summary>
		void BeginTransaction(IsolationLevel? level = null, bool useSavePoint = false);

		void CommitTransaction();

		IDbConnection Connection { get; }

		void RollbackTransaction();

		IDbTransaction Transaction { get; }

		/// <summary>
		/// Closest not-null savepoint. Or null if no savepoint exists
		/// </summary>
		string ClosestSavePointName { get; }

		SqlConnection LegacyConnection { get; }

		SqlTransaction LegacyTransaction { get; }
	}
}
