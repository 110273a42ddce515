/*
 * Exposes the StoreEveryNthRecord setting as an integer.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Apps.Repository
{
    internal interface IPropertyRepository
    {
        int StoreEveryNthRecord();
    }
}
