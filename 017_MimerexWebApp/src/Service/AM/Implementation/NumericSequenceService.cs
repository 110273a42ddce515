/*
 * Thin layer over the numeric sequence repository. It creates, updates, deletes, enables and
 * disables sequences, and manages which classes each sequence applies to.
 */
using Mimerex.API.AM;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Implementation;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.WebApp.Service.AM.Implementation
{
    public class NumericSequenceService : INumericSequenceService
    {
        public INumericSequenceRepository numericSequenceRepository = new NumericSequenceRepository();

        /// <summary>
        /// Id 0 means a new sequence, and the created id is returned; any other id updates that row
        /// and returns the same id.
        /// </summary>
        public long CreateOrUpdate(tblIdSeq model)
        {
            if (model.intIdSeqId == 0)
            {
                return numericSequenceRepository.Create(model);
            }
            else
            {
                numericSequenceRepository.Update(model);
                return model.intIdSeqId;
            }
        }

        public void Delete(tblIdSeq model)
        {
            numericSequenceRepository.Delete(model);
        }

        public wIdSeq GetById(int id)
        {
            return numericSequenceRepository.GetbyId(id);
        }

        /// <summary>
        /// Builds one class relation per id. When the list is empty, a single row with a null class
        /// id is sent instead. So ids [] give the repository one row {null, seqId}, and ids [3, 5]
        /// give two rows.
        /// </summary>
        public void UpdateObjectRelations(IEnumerable<int> ids, int seqId)
        {
            List<tIdSeqClass> relations = new List<tIdSeqClass>();
            foreach (int id in ids)
            {
                relations.Add(new tIdSeqClass() { liClassId = id, liIdSeqId = seqId });
            }

            if (!relations.Any())
            {
                relations.Add(new tIdSeqClass() { liClassId = null, liIdSeqId = seqId });
            }

            numericSequenceRepository.UpdateObjectRelations(relations, seqId);
        }

        public void DeleteObjectRelations(int seqId)
        {
            numericSequenceRepository.DeleteObjectRelations(seqId);
        }

        public string GetCollisionSequence(IEnumerable<int> relations, int kindId, int modelId)
        {
            return numericSequenceRepository.GetCollisionSequence(relations, kindId, modelId);
        }

        public void EnableSequence(int id)
        {
            numericSequenceRepository.EnableSequence(id);
        }

        public void DisableSequence(int id)
        {
            numericSequenceRepository.DisableSequence(id);
        }
        public object GetInitialObjects(int id)
        {
            return numericSequenceRepository.GetInitialObjects(id);
        }
    }
}
