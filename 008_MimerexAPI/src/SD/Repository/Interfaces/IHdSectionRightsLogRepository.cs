/*
 * Declares a single write of a section-rights log entry.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces;

public interface IHdSectionRightsLogRepository
{
	void Write(HdSectionRightsLog model);
}
