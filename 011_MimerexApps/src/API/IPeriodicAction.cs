/*
 * Contract for named app code run with a database connection on each scheduled period.
 */
using Microsoft.Data.SqlClient;
using Rebex.Mail;

namespace Mimerex.Apps.API
{
    public interface IPeriodicAction : ICustomWS
    {
        string Name { get; set; }

        // on scheduled period
        void OnPeriod(SqlConnection con);
    }
}
