/*
 * Synchronous tPerson lookups by person id and by email address.
 */
using Mimerex.API.Common.Model.Database;

namespace Mimerex.Rest.Api.Repositories.SD
{
    public interface IPersonRepository
    {
        tPerson GetPersonById(int personId);
        tPerson GetByEmailUnique(string email);
    }
}
