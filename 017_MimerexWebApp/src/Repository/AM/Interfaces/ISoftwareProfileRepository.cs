/*
 * Declares suggestion of software profiles from a search string.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.AM.Interfaces;

public interface ISoftwareProfileRepository
{
    IEnumerable<tSwProfile> Suggest(string suggest);
}
