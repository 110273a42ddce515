/*
 * Person helpers: portrait hashing, lookups by email or ID, guest and system persons, email usage
 * recording and culture lookup.
 */
using Mimerex.API.Common.Model.Database;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace Mimerex.Service.Services.Interfaces
{
    /// <summary>
    /// Interface for person-related business logic operations.
    /// </summary>
    public interface IPersonService
    {
        string CalculatePortraitHash(byte[] img);
        /// <summary>
        /// The tPerson result is nullable, so callers must handle null.
        /// </summary>
        Task<tPerson?> GetByEmailAsync(string email, CancellationToken cancellationToken);
        tPerson? GetById(int personId);
        tPerson GetGuest();
        tPerson GetSystem();
        void InsertToEmailUsage(int personId, string email);
        /// <summary>
        /// personId is nullable and may be passed as null.
        /// </summary>
        CultureInfo GetCultureInfoOrDefaultFromId(int? personId);
    }
}
