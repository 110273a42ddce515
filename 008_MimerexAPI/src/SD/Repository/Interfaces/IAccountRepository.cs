/*
 * Declares account lookup by id or name, creation returning an int, and suggestions matching a
 * pattern string.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IAccountRepository
{
	tAccount GetById(int accountId);

	tAccount GetByName(string name);

	int Create(tAccount company);

	IEnumerable<tAccount> Suggest(string pattern);
}
