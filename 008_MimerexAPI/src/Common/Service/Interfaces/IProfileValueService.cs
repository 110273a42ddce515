/*
 * Stores named profile values per person, each with a string part, an optional int part and a
 * backup flag. It also reads and writes a cached TableDisplayMode per person and value name.
 * Delete filters by value name, with optional string, person and int criteria.
 */
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Service.Interfaces;

public interface IProfileValueService
{
    void InsertOrUpdate(int personId, string valueName, string stringValue, int? intValue, bool backup = false);
    TableDisplayMode GetDisplayModeForTableCache(int personId, string valueName);
    void SetDisplayModeForTableCache(int personId, string valueName, TableDisplayMode value);
    ProfileValue Get(int personId, string valueName, bool backup = false);
    void Delete(string valueName, string stringValue = null, int? personId = null, int? intValue = null, bool backup = false);
}
