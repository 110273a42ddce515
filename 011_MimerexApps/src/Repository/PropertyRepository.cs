/*
 * Passes DbProperty.StoreEveryNthRecord through unchanged behind the IPropertyRepository contract.
 */
using Mimerex.API.Common;
using Dapper;

namespace Mimerex.Apps.Repository
{
    internal class PropertyRepository : IPropertyRepository
    {
        public int StoreEveryNthRecord()
        {
            return DbProperty.StoreEveryNthRecord;
        }
    }
}
