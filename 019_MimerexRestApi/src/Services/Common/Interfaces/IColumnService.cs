/*
 * Declares synchronous value suggestions for a column id and locale, in which sectionId may be
 * null.
 */
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.Common.Interfaces
{
    public interface IColumnService
    {
        IEnumerable<ColumnValue> SuggestValues(int id, int? sectionId, string query, int localeId);
    }
}
