/*
 * Keeps one lazily created context per asynchronous flow in a static AsyncLocal. Child flows
 * inherit the parent's context and connection. StartNewContextAfterFork clears it so the forked
 * flow gets a fresh one, and SyncContext installs a given context.
 */
using System;
using System.Threading;
using Mimerex.Context.Configuration;
using Mimerex.Context.DB;

namespace Mimerex.Context.Provider
{
	public class AsyncDbContextProvider : IDbContextProvider
	{
		private readonly Func<string> connectionStringCreator;

		public AsyncDbContextProvider(Func<string> connectionStringCreator)
		{
			this.connectionStringCreator = connectionStringCreator;
		}

		/// <summary>
		/// Static, so all provider instances share it; whichever instance first creates a flow's
		/// context supplies its connection string.
		/// </summary>
		static AsyncLocal<IDbContext> currentScope = new AsyncLocal<IDbContext>();

		public IDbContext GetCurrentContext()
		{
			if (currentScope.Value == null)
				currentScope.Value = new DbContext(connectionStringCreator);

			return currentScope.Value;
		}

		public void StartNewContextAfterFork()
		{
			currentScope.Value = null;
		}

		public void SyncContext(IDbContext dbContext)
		{
			currentScope.Value = dbContext;
		}
	}
}
