/*
 * Synchronous lookup of vKindLoc rows for a locale, with useCache defaulting to true.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.Rest.Api.Repositories.AM
{
    public interface IObjectKindRepository
    {
        IEnumerable<vKindLoc> GetByLocale(int localeId, bool useCache = true);
    }
}
