/*
 * Builds query strings for custom person and ticket lists from column, filter and sorting text. It
 * also runs a query string, returning IEnumerable<object>.
 */
namespace Mimerex.API.Common.Service.Interfaces;

internal interface ICustomQueryService
{
    string BuildCustomPersonListQuery(string columns, string filterCondition, string sorting);
    string BuildCustomTicketListQuery(string columns, string filterCondition, string sorting, int localeId, int maxRecords, int? personId);
    IEnumerable<object> Run(string query);
}
