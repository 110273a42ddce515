using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Utils;

namespace Mimerex.API.Common;

/// <summary>
/// Static entry points for the database as a whole; calls resolve IDatabaseService through
/// ActionInvoker.
/// </summary>
public static class Database
{
    /// <summary>
    /// How the value of a ColumnValue written to a custom column (…Cust tables) is to be read.
    /// Only the names are used in code; the numbers are not stored.
    /// </summary>
    public enum ValueDataType
    {
        /// <summary>Read the value as the target column's own type (e.g. a string to be parsed).</summary>
        Default = 0,

        /// <summary>Display text, e.g. the localized name of a list value, to be resolved to what the column stores.</summary>
        Text = 1,

        /// <summary>A plain string already meant as the stored value.</summary>
        String = 2,

        /// <summary>A value already of the column's type (number, date, id...).</summary>
        Other = 3,

        /// <summary>A number; for a list column, the id of its value.</summary>
        Number = 4
    }

    /// <summary>Whether the server's full-text search answers (probed, cached for an hour).</summary>
    public static bool GetFTSEnabled()
    {
        return ActionInvoker<IDatabaseService>.InvokeAction(Service => Service.IsFulltextSearchEnabled());
    }

    /// <summary>The tDb row: database locale, version and the like.</summary>
    public static tDb GetDbInfo()
    {
        return ActionInvoker<IDatabaseService>.InvokeAction(Service => Service.GetInfo());
    }
}
