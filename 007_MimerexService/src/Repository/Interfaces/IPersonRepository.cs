using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.Service.Repository.Interfaces
{
    /// <summary>
    /// Interface for person-related database operations.
    /// </summary>
    public interface IPersonRepository
    {
        /// <summary>
        /// Gets all active Microsoft Entra ID users.
        /// </summary>
        Task<IEnumerable<tPerson>> GetActiveMsEntraUsersAsync(CancellationToken cancellationToken, int? tenantId = null);

        /// <summary>
        /// Gets all persons with the specified email address, including impersonated and historical users.
        /// </summary>
        Task<IEnumerable<tPerson>> GetAllByEmailAsync(string email, CancellationToken cancellationToken);

        /// <summary>
        /// Updates the portrait data for a specific person.
        /// </summary>
        Task UpdatePortraitDataAsync(int personId, byte[] portrait, string portraitETag, string portraitHash, CancellationToken cancellationToken);

        /// <summary>
        /// Gets the email address of a specific person.
        /// </summary>
        string GetPersonEmailAddress(int personId);
    }
}
