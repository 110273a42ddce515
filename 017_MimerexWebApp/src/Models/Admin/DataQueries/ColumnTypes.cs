/*
 * Describes one column of a data query's result: its name, reported type, position and any error
 * found while reading it. DbType maps the reported type to the SqlDbType the grid uses.
 */
using System.Data;

namespace Mimerex.WebApp.Models.Admin.DataQueries;

public class ColumnTypes
{
    public string Name { get; set; }
    public string Type { get; set; }
    public int Order { get; set; }
    public int TypeId { get; set; }
    public bool HasError { get; set; }
    public string ErrorMessage { get; set; }
    public SqlDbType DbType
    {
        get 
        {
            // Type must be set, since it is lowercased here. bigint and tinyint both become Int,
            // and any unlisted type, such as decimal, falls to NVarChar.
            switch (Type.ToLower())
            {
                case "int": case "bigint" : case "tinyint": 
                    return SqlDbType.Int;
                case "bit": 
                    return SqlDbType.Bit;
                case "float":
                    return SqlDbType.Float;
                case "datetime": 
                    return SqlDbType.DateTime;
                case "date":
                    return SqlDbType.Date;
                default:
                    return SqlDbType.NVarChar;
            }            
        }
    }
}
