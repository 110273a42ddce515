/*
 * Declares a single parameterless UpdateAll operation for query views.
 */
namespace Mimerex.API.Common.Service.Interfaces;

internal interface IQueryViewUpdaterService
{
    void UpdateAll();
}
