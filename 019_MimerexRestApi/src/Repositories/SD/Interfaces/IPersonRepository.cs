/*
 * Declares synchronous person lookups by id and by email, both with nullable results.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.RestApi.Repositories.SD.Interfaces;

public interface IPersonRepository
{
    tPerson? GetPersonById(int personId);
    tPerson? GetByEmailUnique(string email);
}
