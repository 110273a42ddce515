/*
 * Declares reading a tDb record; Get takes no arguments.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.WebApp.Repository.Common.Interfaces;

public interface IDbRepository
{
    tDb Get();
}
