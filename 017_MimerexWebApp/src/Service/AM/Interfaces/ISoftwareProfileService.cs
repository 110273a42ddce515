/*
 * Turns a suggest string into a sequence of matching tSwProfile records through a single lookup.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface ISoftwareProfileService
    {
        IEnumerable<tSwProfile> GetSuggestion(string suggest);
    }
}
