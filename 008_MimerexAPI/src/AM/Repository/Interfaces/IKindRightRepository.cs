/*
 * Exposes one delete operation for kind rights, keyed by role id.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces;

public interface IKindRightRepository
{
    void DeleteByRoleId(int roleId);
}
