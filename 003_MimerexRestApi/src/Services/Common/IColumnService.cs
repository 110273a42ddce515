/*
 * Synchronously suggests values for a column id, optional section, query text and locale.
 */
using Mimerex.Rest.Api.Models.Common;
using System.Collections.Generic;

namespace Mimerex.Rest.Api.Services.Common
{
    public interface IColumnService
    {
        IEnumerable<ColumnValue> SuggestValues(int id, int? sectionId, string query, int localeId);        
    }
}
