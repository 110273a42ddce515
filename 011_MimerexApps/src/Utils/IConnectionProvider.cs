/*
 * Supplies an IDbConnection on request; the repositories here dispose each one they get.
 */
using System.Data;

namespace Mimerex.Apps.Utils
{
    public interface IConnectionProvider
    {
        public IDbConnection GetDbConnection();
    }
}
