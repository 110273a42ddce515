/*
 * Declares a synchronous read of localized property kinds for a locale, with useCache defaulting
 * to true.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.RestApi.Repositories.AM.Interfaces;

public interface IPropertyKindRepository
{
    IEnumerable<vKindLoc> GetByLocale(int localeId, bool useCache = true);
}
