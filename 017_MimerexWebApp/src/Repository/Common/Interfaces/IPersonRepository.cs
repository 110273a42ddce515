/*
 * Declares reads and updates for tPerson records: lookups by id, node id and Azure object id,
 * asset counts, preferred language, and absence and out-of-office changes. Only the absence and
 * out-of-office updates are asynchronous.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IPersonRepository
{
	/// <summary>
	/// The return type is nullable, so callers must handle a null result. GetByNodeId carries no
	/// such annotation.
	/// </summary>
	tPerson? GetById(int personId);
	int GetPersonAssetCount(int userNodeId, int personId);
	tPerson GetByNodeId(int nodeId);
	IEnumerable<tPerson> GetByAzureObjectId(string azureAdObjectId);
	
	void UpdatePreferredLanguage(int? localeId, int personId);

	IEnumerable<tPerson> GetDefaultSettingsUsers();

	bool HasUserWithEntra();

	Task UpdateAbsenceModelDelegateAsync(AbsenceModel model, int personId, CancellationToken cancellationToken);

	Task SetOutOfOfficeAsync(int personId, DateTime? outOfOfficeSince, DateTime? outOfOfficeUntil, CancellationToken cancellationToken);
}
