using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.WebApp.Service.Common.Person.Interfaces;

namespace Mimerex.WebApp.Service.Common.Person
{
    /// <summary>
    /// Provides general person operations.
    /// </summary>
    public class PersonService : IPersonService
    {
        #region Fields

        private readonly IPersonRepository personRepository;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="PersonService"/> class.
        /// </summary>
        /// <param name="personRepository">Person repository.</param>
        public PersonService(IPersonRepository personRepository)
        {
            this.personRepository = personRepository;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets a person by node ID.
        /// </summary>
        /// <param name="nodeId">Node identifier.</param>
        /// <returns>tPerson instance.</returns>
        public tPerson GetByNodeId(int nodeId)
        {
            // Passes straight through to the repository. A node with no person gives whatever the
            // repository returns for it.
            return personRepository.GetByNodeId(nodeId);
        }

        /// <summary>
        /// Gets the asset count for the person and node.
        /// </summary>
        /// <param name="userNodeId">User node identifier.</param>
        /// <param name="personId">Person identifier.</param>
        /// <returns>Asset count.</returns>
        public int GetPersonAssetCount(int userNodeId, int personId)
        {
            // Passes straight through to the repository; the count's scope is defined there by
            // both the node and the person.
            return personRepository.GetPersonAssetCount(userNodeId, personId);
        }

        #endregion
    }
}
