/*
 * Declares one method that runs a query string and returns dynamic rows.
 */
using Mimerex.API.Common.Service;
using Mimerex.API.SD.Exceptions;
using Mimerex.Context.DB;
using FastMember;
using Mimerex.API.Common.Repository;

namespace Mimerex.API.Common.Repository.Interfaces;

public interface ICustomQueryRepository
{
    IEnumerable<dynamic> Query(string query);
}
