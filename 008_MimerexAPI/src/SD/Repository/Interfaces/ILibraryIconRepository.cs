/*
 * Declares icon read by id, insert returning an int, and id lookup by name.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface ILibraryIconRepository
{
	LibraryIcon GetById(int iconId);
	int Insert(LibraryIcon icon);
	int GetIdByName(string name);
}
