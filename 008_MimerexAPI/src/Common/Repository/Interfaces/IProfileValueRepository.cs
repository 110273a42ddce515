/*
 * Declares per-person named profile values that hold a string and an optional int, with a backup
 * flag on insert, read and delete.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Repository.Interfaces
{
    public interface IProfileValueRepository
    {
        void InsertOrUpdate(int personId, string valueName, string stringValue, int? intValue, bool backup = false);

        int? GetIntValue(int personId, string valueName);

        ProfileValue Get(int personId, string valueName, bool backup = false);

        /// <summary>
        /// Every filter but valueName is optional, and where takes a string condition.
        /// </summary>
        void Delete(string valueName, string stringValue = null, int? personId = null, int? intValue = null, bool backup = false, string where = null);
    }
}
