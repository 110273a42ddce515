/*
 * Declares synchronous column metadata reads: localized columns of a custom table, ticket columns
 * for named system fields, custom items, and columns with value lists.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Repositories.Common.Interfaces;

public interface IColumnRepository 
{
    /// <summary>
    /// integrationFilter defaults to true.
    /// </summary>
    IEnumerable<vColumnLoc> GetAll(int localeId, string customTableName, bool integrationFilter = true);
    IEnumerable<ColumnBase> GetAllForTickets(IEnumerable<string> systemFields);
    IEnumerable<string> GetCustomItems(string custTable);
    IEnumerable<Column> GetColumnsWithValueLists(string custTable);
}
