using System.Data;
using Microsoft.Data.SqlClient;

namespace Mimerex.Hd
{
    public class TicketIdGenerator
    {
        public static int GetNextTicketId(SqlConnection connection, SqlTransaction transaction)
        {
            // All statements run in the caller's transaction, so the read and the advance commit
            // or roll back together.
            using (var cmd = new SqlCommand("UPDATE TicketSequence SET NextTicketId = NextTicketId; SELECT dbo.fnGetNextTicketId() nextId", connection, transaction))
            {
                // A NULL result throws on this cast.
                var id = (int)cmd.ExecuteScalar();

                cmd.CommandText = "UPDATE TicketSequence SET NextTicketId = @nextTicketId";
                cmd.Parameters.Add("@nextTicketId", SqlDbType.Int).Value = id + 1;
                cmd.ExecuteNonQuery();

                return id;
            }
        }
    }
}
