/*
 * Declares reads and writes of tColumnValue entries. Single values come back by id pair, by column
 * and id, or by text, the last two optionally scoped to a ticket. Lists cover all values of a
 * column or one level under an optional parent. Writes are insert and asynchronous delete, plus
 * reordering and path rebuilds, the latter in both synchronous and asynchronous forms. Localized
 * listings and suggestions are capped by top, which defaults to 100.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model;
using Mimerex.Global;
using Mimerex.API.Common.Model.Database;
using Mimerex.Context.DB;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface IColumnValueRepository
{
    tColumnValue? Get(int columnValueId, int columnValueLocaleId);

    tColumnValue GetById(int columnId, int columnValueId, int? ticketId = null);

    tColumnValue GetByTextValue(int columnId, string textValue, int? ticketId = null);

    IEnumerable<tColumnValue> Get(int columnId);

    IEnumerable<tColumnValue> GetValuesLevel(int columnId, int? parentValueId = null);

    int Insert(tColumnValue model);

    Task DeleteAsync(int columnValueId, CancellationToken cancellationToken);

    Task UpdateOrderAsync(int columnId, CancellationToken cancellationToken);

    void UpdateValuePaths(int columnId);

    Task UpdateValuePathsAsync(int columnId, CancellationToken cancellationToken);

    IEnumerable<vColumnValueLoc> LocalizedValues(int columnId, int localeId);

    IEnumerable<vColumnValueLoc> SuggestValues(int columnId, int? sectionId, string query, int localeId, int top = 100);
}
