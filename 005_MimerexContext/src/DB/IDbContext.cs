/*
 * Creates nested connection scopes and raises transaction commit and rollback notifications.
 */
using System;

namespace Mimerex.Context.DB
{
	public interface IDbContext
	{
		event EventHandler TransactionCommited;

		event EventHandler<TransactionEventArgs> InnerTransactionCommited;

		event EventHandler<TransactionEventArgs> TransactionRolledBack;

		IConnectionScope GetScope();
	}
}
