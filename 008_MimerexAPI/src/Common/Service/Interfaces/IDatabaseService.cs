/*
 * Reads and writes a single column of one record, addressed by table and column name, with values
 * passed as strings and an optional ValueDataType. It also reports full-text search status,
 * database info, a database hash and SQL Server info.
 */
using System.Threading;
using static Mimerex.API.Common.Database;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IDatabaseService
{
    public void WriteColumn(int recordId, string tableName, string columnName, string newValue, ValueDataType newValueDataType = ValueDataType.Default);
    public string ReadColumn(int recordId, string tableName, string columnName);
    public bool IsFulltextSearchEnabled();
    Mimerex.API.Common.Model.Database.tDb GetInfo();
    string GetDbHash();
    Task<Mimerex.API.Common.Model.Database.SqlServerInfo> GetSqlServerInfoAsync(CancellationToken cancellationToken);
}
