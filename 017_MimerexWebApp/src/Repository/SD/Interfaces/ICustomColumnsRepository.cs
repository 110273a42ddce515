/*
 * Declares one lookup of ticket custom columns as tColumn. excludeIds defaults to null, so callers
 * may leave it out.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface ICustomColumnsRepository
{
	IEnumerable<tColumn> GetAllTicketCustomColumns(IEnumerable<int> excludeIds = null);
}
