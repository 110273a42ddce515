using Microsoft.Data.SqlClient;
using System;

namespace Mimerex.Apps.API
{
    /// <summary>
    /// Command not tied to a ticket. GeneralCommandCached wraps it to cache Show per person.
    /// </summary>
    public interface IGeneralCommand : ICustomWS
    {
        CommandDesc CommandDesc { get; set; }

        // on show
        bool Show(SqlConnection con, int personId);

        // on run - retuns item1 - success, item2 - message, item3 - text for output
        Tuple<bool, string, string> Run(SqlConnection con, int personId);
    }
}
