/*
 * Manages numeric id sequences and the classes each sequence is linked to, using Dapper with a
 * fresh ConnectionScope per operation. Links in tIdSeqClass are replaced wholesale by deleting and
 * reinserting them, and an empty class list is stored as a single row with a null class.
 * GetCollisionSequence reads those links back to find other sequences of the same kind that
 * already cover a requested class, or that match the null-class case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Dapper;
using Dapper.Contrib.Extensions;

using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Repository.AM.Interfaces;

namespace Mimerex.WebApp.Repository.AM {
    public class NumericSequenceRepository : INumericSequenceRepository {
        /// <summary>
        /// Returns the key value Dapper.Contrib reports for the inserted row.
        /// </summary>
        public long Create(tblIdSeq model) {
            using (var scope = ConnectionScope.Get())
                return scope.Connection.Insert(model, scope.Transaction);
        }

        public void Delete(tblIdSeq model) {
            using (var scope = ConnectionScope.Get()) {
                // Removes the class links of the sequence before the sequence row itself, within
                // the same scope.
                scope.Connection.Execute("delete from tIdSeqClass where liIdSeqId=@seqId", new { seqId = model.intIdSeqId }, scope.Transaction);
                scope.Connection.Delete(model, scope.Transaction);
            }
        }

        /// <summary>
        /// QueryFirst throws when no wIdSeq row has the id.
        /// </summary>
        public wIdSeq GetbyId(int id) {
            using (var scope = ConnectionScope.Get())
                return scope.Connection.QueryFirst<wIdSeq>("select * from wIdSeq where intIdSeqId=@seqId", new { seqId = id }, scope.Transaction);
        }

        public void Update(tblIdSeq model) {
            using (var scope = ConnectionScope.Get())
                scope.Connection.Update(model, scope.Transaction);
        }

        public void UpdateObjectRelations(IEnumerable<tIdSeqClass> relations, int modelId) {
            // Removing the existing links first makes the insert below replace them rather than
            // add to them.
            DeleteObjectRelations(modelId);

            // An empty list becomes one row with a null class, which GetCollisionSequence matches
            // against other empty lists.
            if (relations.Count() == 0)
                relations = new List<tIdSeqClass>() { new tIdSeqClass() { liIdSeqId = modelId, liClassId = null } };

            using (var scope = ConnectionScope.Get()) {
                scope.Connection.Insert(relations, scope.Transaction);
            }
        }

        public void DeleteObjectRelations(int modelId) {
            using (var scope = ConnectionScope.Get())
                scope.Connection.Execute("delete from tIdSeqClass where liIdSeqId=@Id", new { Id = modelId }, scope.Transaction);
        }

        /// <summary>
        /// Example: relations {5, 7} against rows (5, A), (null, B) and (9, C) gives "A", while an
        /// empty list gives "B". A sequence linked to both 5 and 7 is listed twice.
        /// </summary>
        public string GetCollisionSequence(IEnumerable<int> relations, int kindId, int modelId) {
            using (var scope = ConnectionScope.Get()) {
                string query = @"select liClassId, sName
                    from wIdSeq s
                        right join tIdSeqClass c on s.intIdSeqId=c.liIdSeqId
                    where s.liKindId=@kindId and c.liIdSeqId!=@modelId";

                // The filter on s.liKindId drops links whose sequence has no wIdSeq row, and the
                // second condition excludes the sequence being edited.
                var rows = scope.Connection.Query(query, new { kindId, modelId }, scope.Transaction);

                var errors = new List<string>();
                foreach (var row in rows) {
                    if (row.liClassId == null) {
                        if (relations.Count() == 0) {
                            errors.Add(row.sName);
                        }
                    } else {
                        if (relations.Contains((int)row.liClassId)) {
                            errors.Add(row.sName);
                        }
                    }
                }

                // An empty string means no collision.
                return errors.Any() ? String.Join(", ", errors) : String.Empty;
            }
        }

        public void EnableSequence(int id) {
            using (var scope = ConnectionScope.Get()) {
                scope.Connection.Execute("update tblIdSeq set bUse=1 where intIdSeqId=@seqId", new { seqId = id });
            }
        }

        public void DisableSequence(int id) {
            using (var scope = ConnectionScope.Get()) {
                scope.Connection.Execute("update tblIdSeq set bUse=0 where intIdSeqId=@seqId", new { seqId = id });
            }
        }

        /// <summary>
        /// Returns dynamic rows of Id, Name and IconId for each linked class. IconId is the
        /// smallest icon among that class's template nodes. The inner joins drop classes with no
        /// such node or no tblDict entry, and they also drop null-class links.
        /// </summary>
        public object GetInitialObjects(int id) {
            using (var scope = ConnectionScope.Get())
                return scope.Connection.Query(@"select 
	                    c.intClassId [Id],
	                    d.txtText [Name],
	                    t.IconId [IconId]
                    from tIdSeqClass s 
	                    join tblClass c on s.liClassId=c.intClassId
	                    join tblDict d on d.lintClassId=c.intClassId
	                    inner join (
		                    select
			                    o.lintClassId,
			                    min(o.lintIconId) IconId
		                    from tblNode o
		                    where o.IsTemplate = 1 and o.lintClassId != 3
		                    group by o.lintClassId
	                    ) t on t.lintClassId=c.intClassId
	                where s.liIdSeqId=@seqId", new { seqId = id });
        }
    }
}
