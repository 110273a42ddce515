/*
 * Looks up people: GetById goes through the static Person API and returns its tPerson, while the
 * node lookup and asset count use a PersonRepository instance and return the WebApp tPerson, a
 * different type with the same name.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common;

namespace Mimerex.WebApp.Service.Common.Implementation
{
    public class PersonService : IPersonService
    {
        public IPersonRepository personRepository = new PersonRepository();

        public Mimerex.API.Common.Model.Database.tPerson GetById(int personId)
        {
            return Person.GetById(personId);
        }

        public Mimerex.WebApp.Models.Database.tPerson GetByNodeId(int nodeId)
        {
            return personRepository.GetByNodeId(nodeId);
        }

        public int GetPersonAssetCount(int userNodeId, int personId)
        {
            return personRepository.GetPersonAssetCount(userNodeId, personId);
        }
    }
}
