/*
 * Fetches up to 100 suggested values for a custom column and maps each one to the REST ColumnValue
 * model.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Mappers.Common;
using Mimerex.RestApi.Models.Common;
using System.Collections.Generic;
using System.Linq;
using Mimerex.RestApi.Services.Common.Interfaces;

namespace Mimerex.RestApi.Services.Common
{
    public class ColumnService : BaseService, IColumnService
    {
        public IEnumerable<ColumnValue> SuggestValues(int id, int? sectionId, string query, int localeId)
        {
            var suggestedColumnValues = CustomColumn.SuggestValues(id, sectionId, query, localeId, maxResults: 100);

            // Select is deferred, so the mapping runs only when the caller enumerates the result.
            return suggestedColumnValues.Select((v) => ColumnMapper.ToColumnValue(v));
        }
    }
}
