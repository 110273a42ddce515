/*
 * Declares one synchronous mapping from section ids to a collection of ints.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.SD.Interfaces;

public interface IProcessesRepository
{
	IEnumerable<int> GetBySectionIds(IEnumerable<int> sectionIds);
}
