/*
 * Carries the savepoint name of an inner commit or savepoint rollback; null for a full commit or
 * rollback.
 */
using System;

namespace Mimerex.Context.DB
{
	public class TransactionEventArgs : EventArgs
	{
		public static readonly TransactionEventArgs Empty = new TransactionEventArgs();

		public string SavePointName { get;}

		public TransactionEventArgs(string savePointName = null)
		{
			SavePointName = savePointName;
		}
	}
}
