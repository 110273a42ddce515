/*
 * Synchronous contract for software profile records and per-object exceptions, whose batch members
 * take sequences of object ids.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.AM.Repository.Interfaces
{
    public interface ISoftwareProfileRepository
    {
        tSwProfile GetById(int id);
        IEnumerable<tSwProfile> GetAll();
        /// <summary>
        /// swProfileId is nullable, so null is a valid argument; allSWAllowed is passed with it,
        /// and an int is returned.
        /// </summary>
        int SetProfile(IEnumerable<int> objectIds, int? swProfileId, bool allSWAllowed);
        IEnumerable<ObjectSoftwareProfileException> GetObjectsExceptions(IEnumerable<int> objectIds);
        void RemoveExceptions(IEnumerable<int> objectIds);
        void AddExceptions(IEnumerable<tNodeProduct> exceptions);
        bool IsSwProfileUsedOnAnyComputer();

    }
}
