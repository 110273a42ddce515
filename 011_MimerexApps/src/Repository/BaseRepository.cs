/*
 * Base for repositories; it hands each call a fresh connection from AppsConfig's connection
 * provider.
 */
using System.Data;

namespace Mimerex.Apps.Repository
{
    internal abstract class BaseRepository()
    {
        protected IDbConnection GetDbConnection()
        {
            return AppsConfig.ConnectionProvider.GetDbConnection();
        }
    }
}
