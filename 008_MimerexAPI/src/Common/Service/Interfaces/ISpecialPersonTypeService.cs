/*
 * Returns the special guest person and the special system person as tPerson records.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.Common.Service.Interfaces;

public interface ISpecialPersonTypeService
{
    tPerson GetGuest();

    tPerson GetSystem();
}
