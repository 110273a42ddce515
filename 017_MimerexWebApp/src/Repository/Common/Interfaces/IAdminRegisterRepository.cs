/*
 * Declares a lookup of the role ids for administrators.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IAdminRegisterRepository
{
    IEnumerable<int> GetRoleIdsForAdmin();
}
