/*
 * Synchronous listing of vColumnLoc rows for a locale and a custom table name.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.Rest.Api.Repositories.Common
{
    public interface IColumnRepository
    {
        IEnumerable<vColumnLoc> GetAll(int localeId, string customTableName);
    }
}
