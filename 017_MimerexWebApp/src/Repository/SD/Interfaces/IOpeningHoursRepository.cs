/*
 * Declares synchronous tOpeningHours lookups by id and by search text, plus a cache update for one
 * opening hours id.
 */
using System.Collections.Generic;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface IOpeningHoursRepository
{
	void UpdateCache(int openingHoursId);
	IEnumerable<tOpeningHours> FindOpeningHours(string searchQuery);
	tOpeningHours GetById(int openingHoursId);
}
