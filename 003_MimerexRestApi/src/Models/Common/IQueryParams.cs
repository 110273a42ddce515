/*
 * Query options passed to lookups; only Id and Search have setters, so callers can change just
 * those two.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Rest.Api.Models.Common
{
    public interface IQueryParams
    {
        bool Count { get; }
        string Expand { get; }
        int? Id { get; set; }
        string OrderBy { get; }
        string Search { get; set; }
        int Skip { get; }
        SqlFilter SqlFilter { get; }
        int Top { get; }
    }
}
