/*
 * Holds only a data query's id and its display name.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Models.Admin.DataQueries
{
    public class DataQueryDetail
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
