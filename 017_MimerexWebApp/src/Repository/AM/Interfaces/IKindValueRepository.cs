/*
 * Reads, clears and inserts the value-list entries belonging to one property kind id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface IKindValueRepository
    {
        IEnumerable<tblKindValue> GetValueListValues(int kindId);
        void DeleteValues(int kindId);
        void InsertValue(tblKindValue value);
    }
}
