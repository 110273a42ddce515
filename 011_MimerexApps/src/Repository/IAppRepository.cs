/*
 * Reads a single App by id, with a nullable result.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Apps.Repository
{
    internal interface IAppRepository
    {
        App? GetById(int appId);
    }
}
