/*
 * Contract for a view with a lowercase id and name that returns a string for a ticket and person.
 */
using Microsoft.Data.SqlClient;

namespace Mimerex.Apps.API
{
    public interface IView : ICustomWS
    {
        public int id { get; set; }
        public string name { get; set; }
        public string Show(SqlConnection con, SqlTransaction trans, int ticketId, int personId);
    }
}
