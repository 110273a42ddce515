using Microsoft.Data.SqlClient;
using System;

namespace Mimerex.Apps.API
{
    /// <summary>
    /// Same shape as IGeneralCommand, but every call also receives a ticketId.
    /// </summary>
    public interface ICommand : ICustomWS
    {
        CommandDesc CommandDesc { get; set; }

        // on show
        bool Show(SqlConnection con, int ticketId, int personId);

        // on run - retuns item1 - success, item2 - message, item3 - text for output
        Tuple<bool, string, string> Run(SqlConnection con, int ticketId, int personId);
    }
}
