/*
 * Contract for app code called when an act is created, changed or removed. Each call gets the
 * caller's connection and transaction, plus the act id and person id.
 */
using Mimerex.API.Common.Model.CustomApps;
using Microsoft.Data.SqlClient;
using Rebex.Mail;

namespace Mimerex.Apps.API
{
    public interface IActAutoAction : ICustomWS
    {
        string Name { get; set; }

        // on act created
        void OnActCreated(SqlConnection con, SqlTransaction trans, int actId, int personId);

        // on act changed
        void OnActChanged(SqlConnection con, SqlTransaction trans, int actId, int personId, string properties);

        // on act removed
        void OnActRemoved(SqlConnection con, SqlTransaction trans, int actId, int personId);
    }
}
