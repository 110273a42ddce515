/*
 * Manages numeric sequences, their object relations and their enabled state.
 */
using Mimerex.API.Common.Model.Database;
using System.Collections.Generic;

namespace Mimerex.WebApp.Service.AM.Interfaces
{
    public interface INumericSequenceService
    {
        /// <summary>
        /// Takes a tblIdSeq and returns a long, while GetById returns a wIdSeq, so reads and writes
        /// use different types.
        /// </summary>
        long CreateOrUpdate(tblIdSeq model);
        void Delete(tblIdSeq model);
        void UpdateObjectRelations(IEnumerable<int>ids, int seqId);
        void DeleteObjectRelations(int seqId);
        /// <summary>
        /// Returns a string built from the relation ids, kind id and model id.
        /// </summary>
        string GetCollisionSequence(IEnumerable<int> relations, int kindId, int modelId);
        wIdSeq GetById(int id);
        void EnableSequence(int id);
        void DisableSequence(int id);
        /// <summary>
        /// Returns object, so callers must know the runtime shape of the result.
        /// </summary>
        object GetInitialObjects(int id);
    }
}
