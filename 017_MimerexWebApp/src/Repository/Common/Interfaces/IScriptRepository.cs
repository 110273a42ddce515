/*
 * Declares synchronous create, read, update and delete for Script entities, plus lookups by app id
 * and a name check.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IScriptRepository
{
	Script GetById(int id);
	Script GetLibraryByAppId(int appId);
	IEnumerable<Script> GetByAppId(int appId);

	void Delete(Script model);
	bool IsNameAlreadyUsed(object appId, int? scriptId, string name);
	void Update(Script scriptModel);
	void Create(Script scriptModel);
}
