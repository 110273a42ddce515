/*
 * Looks up tDocument records by a column name paired with a column id.
 */
using Mimerex.WebApp.Models.Database;

namespace Mimerex.WebApp.Service.Common.Interfaces
{
    public interface IDocumentService
    {
        IEnumerable<tDocument> GetDocumentsByColumnName(string columnName, int columnId);
    }
}
