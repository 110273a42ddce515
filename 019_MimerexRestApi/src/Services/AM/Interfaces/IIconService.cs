/*
 * Declares an asynchronous icon lookup for an object, with a nullable result.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IIconService
{
    Task<tblIcon?> GetByObjectId(int objectId);
}
