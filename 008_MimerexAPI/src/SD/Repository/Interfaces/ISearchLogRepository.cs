/*
 * Declares a single create of a SearchLog entry.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface ISearchLogRepository
{
	void Create(SearchLog searchLogModel);
}
