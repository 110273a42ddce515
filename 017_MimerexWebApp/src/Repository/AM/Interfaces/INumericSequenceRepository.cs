/*
 * Data-access contract for numeric id sequences. It supports create, update, delete, enable and
 * disable, manages the class relations a sequence applies to, and checks for a colliding sequence,
 * returned as a string.
 */
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.Model.Database.MimerexModule;

namespace Mimerex.WebApp.Repository.AM.Interfaces
{
    public interface INumericSequenceRepository
    {
        wIdSeq GetbyId(int id);
        long Create(tblIdSeq model);
        void UpdateObjectRelations(IEnumerable<tIdSeqClass> relations, int modelId);
        void DeleteObjectRelations(int modelId);
        string GetCollisionSequence(IEnumerable<int> relations, int kindId, int modelId);
        void Update(tblIdSeq model);
        void Delete(tblIdSeq model);
        void EnableSequence(int id);
        void DisableSequence(int id);
        object GetInitialObjects(int id);
    }
}
