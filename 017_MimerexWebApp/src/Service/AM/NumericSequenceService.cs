/*
 * Forwards numeric sequence operations to a repository created in a public field, adding logic in
 * only two places. CreateOrUpdate picks create or update by whether intIdSeqId is 0 and returns
 * the record's id either way. UpdateObjectRelations turns class ids into tIdSeqClass rows for one
 * sequence and hands them to the repository along with the sequence id.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Repository.AM;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Mimerex.WebApp.Service.AM.Interfaces;
using System.Collections.Generic;
using System.Linq;
namespace Mimerex.WebApp.Service.AM
{
    public class NumericSequenceService : INumericSequenceService
    {
        public INumericSequenceRepository numericSequenceRepository = new NumericSequenceRepository();

        /// <summary>
        /// For example, with intIdSeqId 0 the long returned by Create is passed back; with
        /// intIdSeqId 7, Update runs and 7 is returned.
        /// </summary>
        public long CreateOrUpdate(tblIdSeq model)
        {
            if (model.intIdSeqId == 0)
            {
                return numericSequenceRepository.Create(model);
            }
            else
            {
                this.numericSequenceRepository.Update(model);
                return model.intIdSeqId;
            }
        }
        public void Delete(tblIdSeq model)
        {
             numericSequenceRepository.Delete(model);
        
        }

        public wIdSeq GetById(int id)
        {
            return this.numericSequenceRepository.GetbyId(id);
        }

        public void UpdateObjectRelations(IEnumerable<int> ids, int seqId)
        {
            List<tIdSeqClass> relations = new List<tIdSeqClass>();
            foreach(int id in ids)
            {
                // Duplicate ids in the input produce duplicate rows.
                relations.Add(new tIdSeqClass() { liClassId = id, liIdSeqId = seqId });
            }
            // With ids {3,5} and seqId 9, the rows are (3,9) and (5,9). With no ids, a single row
            // (null,9) is sent, so the repository still receives one row naming the sequence.
            if (!relations.Any())
            {
                relations.Add(new tIdSeqClass() { liClassId = null, liIdSeqId = seqId });
            }
            this.numericSequenceRepository.UpdateObjectRelations(relations, seqId);
        }

        public void DeleteObjectRelations(int seqId)
        {
            this.numericSequenceRepository.DeleteObjectRelations(seqId);
        }

        public string GetCollisionSequence(IEnumerable<int> relations, int kindId, int modelId)
        {
            return this.numericSequenceRepository.GetCollisionSequence(relations, kindId, modelId);
        }

        public void EnableSequence(int id)
        {
            this.numericSequenceRepository.EnableSequence(id);
        }

        public void DisableSequence(int id)
        {
            this.numericSequenceRepository.DisableSequence(id);
        }

        public object GetInitialObjects(int id)
        {
            return this.numericSequenceRepository.GetInitialObjects(id);
        }
    }
}
