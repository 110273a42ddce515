/*
 * Declares generic async helpers that run a query string with a typed parameter object. One
 * returns all rows, one returns the first row or a default, and one returns no result.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IRepositoryBase
{
	Task<IEnumerable<TResult>> QueryAsync<TResult, TInput>(string query, TInput model, CancellationToken cancellationToken);
	Task<TResult> QueryFirstOrDefaultAsync<TResult, TInput>(string query, TInput model, CancellationToken cancellationToken);
	Task ExecuteAsync<TInput>(string query, TInput model, CancellationToken cancellationToken);
}
