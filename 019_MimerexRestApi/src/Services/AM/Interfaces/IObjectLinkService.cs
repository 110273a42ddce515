/*
 * Declares an asynchronous read of an object's links, plus synchronous creation and deletion of
 * one link that return nothing.
 */
using Mimerex.RestApi.Models.AM;
using Mimerex.RestApi.Models.Common;

namespace Mimerex.RestApi.Services.AM.Interfaces;

public interface IObjectLinkService
{
    Task<IEnumerable<QueryResult<ObjectLink>>> GetById(int objectId);
    void Create(int objectId, ObjectLink objectLink);
    void Delete(int objectId, int linkId);
}
