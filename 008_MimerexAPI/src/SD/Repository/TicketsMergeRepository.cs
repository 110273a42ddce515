/*
 * Checks and prepares ticket relations for merging tickets into one destination ticket, running
 * SQL Server batches through Dapper on a scope from the database context. A merge rewrites a
 * source ticket's relation endpoints to the destination. The cycle check and the relation rewrite
 * both grow paths in a #TicketRelationTemp table one hop per pass, joining same-type rows end to
 * begin, and stop when a path of a type with Cyclic = 0 returns to its start. The cycle check
 * changes no stored relation, while the two Remove methods edit TicketRelation directly.
 */
using Mimerex.API.Common.Repository;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;
using System.Collections.Generic;
using System.Linq;

namespace Mimerex.API.SD.Repository
{
    /// <summary>
    /// Each method opens its own scope, and the temp-table work needs every statement on that
    /// scope's one connection, where a #table created in one batch stays visible to later batches.
    /// </summary>
    internal class TicketsMergeRepository : RepositoryBase, ITicketsMergeRepository
    {
        public TicketsMergeRepository(IDbContext dbContext)
            : base (dbContext)
        { }

        /// <summary>
        /// Returns true if merging every id in ticketsIds into destinationTicketId would close a
        /// loop in a Cyclic = 0 relation type. Example: merging 5 into 9 with 5-&gt;7 and 7-&gt;9
        /// rewrites the first to 9-&gt;7, one pass yields 9-&gt;9, the loop breaks and a row
        /// remains, so the result is true.
        /// </summary>
        public bool IsThereCyclicRelationBetweenTickets(IEnumerable<int> ticketsIds, int destinationTicketId)
        {
            Log.Trace("{DestinationTicketId}", destinationTicketId);

            bool isError = false;

            using (var scope = this.dbContext.GetScope())
            {
                // The transaction is committed only after the temp table is dropped, so no stored
                // relation changes.
                scope.BeginTransaction();

                string sql = @"CREATE TABLE #TicketRelationTemp
					                    (	id int NOT NULL default(0),
						                    BeginHdTicketId int NOT NULL,
						                    EndHdTicketId int NOT NULL,
						                    TicketRelationTypeId int NOT NULL,
						                    old int NOT NULL default(0));";

                string sql2 = string.Empty;
                foreach (int id in ticketsIds)
                {
                    sql += string.Format("INSERT INTO #TicketRelationTemp SELECT id, BeginHdTicketId, EndHdTicketId, TicketRelationTypeId, 0 FROM vTicketRelation WHERE BeginHdTicketId = {0} OR EndHdTicketId= {0};", id);
                    sql2 += string.Format("UPDATE #TicketRelationTemp SET BeginHdTicketId={0} WHERE BeginHdTicketId={1};" +
                        "UPDATE #TicketRelationTemp SET EndHdTicketId={0} WHERE EndHdTicketId={1};", destinationTicketId, id);
                }
                // The updates run after all inserts so that a relation between two merged tickets,
                // copied once for each, has both endpoints rewritten in every copy.
                sql += sql2;

                // Each pass marks rows old and extends each path by a same-type relation that is
                // either a temp row or a stored relation not touching a merged ticket, whose
                // rewritten form is already in the temp table. It then deletes the old rows. On a
                // self-loop, all other rows of Cyclic = 0 types are deleted before the break.
                // Otherwise the loop ends when a pass adds nothing, leaving the table empty.
                sql += @"
                    DECLARE @cnt int
				    WHILE (SELECT COUNT(*) FROM #TicketRelationTemp WHERE old = 0) > 0
				    BEGIN
					    UPDATE #TicketRelationTemp SET old = 1
				    	INSERT INTO #TicketRelationTemp
					    	SELECT 0, tmpBId, nrEId, tmpTRTId, 0 FROM (
							    SELECT tmp.BeginHdTicketId AS tmpBId, nrEId, tmp.TicketRelationTypeId AS tmpTRTId FROM #TicketRelationTemp AS tmp
						    	INNER JOIN 
									(SELECT BeginHdTicketId AS nrBId, EndHdTicketId AS nrEId, TicketRelationTypeId AS nrTRTId FROM vTicketRelation AS tr WHERE tr.BeginHdTicketId NOT IN (" + string.Join(", ", ticketsIds) + ") AND tr.EndHdTicketId NOT IN (" + string.Join(", ", ticketsIds) + @")
									UNION
									SELECT BeginHdTicketId AS nrBId, EndHdTicketId AS nrEId, TicketRelationTypeId AS nrTRTId FROM #TicketRelationTemp
								) AS newResult ON tmp.EndHdTicketId = newResult.nrBId AND tmp.TicketRelationTypeId = newResult.nrTRTId
						) AS nt
						WHERE nt.tmpTRTId IN (SELECT id FROM TicketRelationType WHERE Cyclic = 0)
					
					DELETE FROM #TicketRelationTemp WHERE old = 1
					
					SELECT @cnt = COUNT(*) FROM #TicketRelationTemp WHERE BeginHdTicketId = EndHdTicketId AND TicketRelationTypeId IN (SELECT id FROM TicketRelationType WHERE Cyclic = 0)
					
					IF @cnt > 0
					BEGIN
						DELETE FROM #TicketRelationTemp WHERE BeginHdTicketId <> EndHdTicketId AND TicketRelationTypeId IN (SELECT id FROM TicketRelationType WHERE Cyclic = 0)
						BREAK
					END
					
				END
                ";

                scope.Connection.Execute(sql, null, scope.Transaction);

                // Rows remain only after a break on a self-loop.
                isError = scope.Connection.Query<int>("SELECT count(*) as cnt FROM #TicketRelationTemp", null, scope.Transaction).FirstOrDefault<int>() > 0;

                // CREATE TABLE fails on an existing #table, so dropping it lets a later call on
                // the same connection run again.
                scope.Connection.Execute("DROP TABLE #TicketRelationTemp", null, scope.Transaction);
                scope.CommitTransaction();
            }

            return isError;
        }

        /// <summary>
        /// Deletes source relations that, once rewritten to the destination, would repeat an
        /// existing destination relation or link the destination to itself.
        /// </summary>
        public void RemoveDuplicityRelationBeforeMergingTickets(int sourceTicketId, int destinationTicketId)
        {
            Log.Trace("{SourceTicketId} {DestinationTicketId}", sourceTicketId, destinationTicketId);

            using (var scope = this.dbContext.GetScope())
            {
                // A direct source-destination relation would become destination-to-destination
                // after the merge.
                scope.Connection.Execute(@"DELETE FROM TicketRelation 
                            WHERE (BeginHdTicketId = @dst AND EndHdTicketId = @src) 
                            OR (BeginHdTicketId = @src AND EndHdTicketId = @dst)", new { src = sourceTicketId, dst = destinationTicketId }, scope.Transaction);

                // For non-directional types any orientation counts as a match, and for directional
                // types only the rewritten one does. Example: a directional 7->src is deleted when
                // 7->dst exists.
                scope.Connection.Execute(@"
                            DECLARE @id int, @BeginHdTicketId int, @EndHdTicketId int, @TicketRelationTypeId int
					        DECLARE cursorTR CURSOR for
						        SELECT id, BeginHdTicketId, EndHdTicketId, TicketRelationTypeId FROM vTicketRelation
						        WHERE BeginHdTicketId = @src OR EndHdTicketId = @src
						        OPEN cursorTR
						        FETCH NEXT FROM cursorTR
						        INTO @id, @BeginHdTicketId, @EndHdTicketId, @TicketRelationTypeId
						        While @@FETCH_STATUS = 0
						        Begin
							        IF EXISTS (
								        SELECT 1
								        FROM vTicketRelation
								        LEFT JOIN TicketRelationType ON vTicketRelation.TicketRelationTypeId = TicketRelationType.id 
								        WHERE TicketRelationTypeId = @TicketRelationTypeId
								        AND (	(Directional = 0 AND ((BeginHdTicketId = @dst AND EndHdTicketId = @BeginHdTicketId) OR (BeginHdTicketId = @dst AND EndHdTicketId = @EndHdTicketId)
																        OR (BeginHdTicketId = @BeginHdTicketId AND EndHdTicketId = @dst) OR (BeginHdTicketId = @EndHdTicketId AND EndHdTicketId = @dst)))
										        OR (Directional = 1 AND ((BeginHdTicketId = @dst AND EndHdTicketId = @EndHdTicketId) OR (BeginHdTicketId = @BeginHdTicketId AND EndHdTicketId = @dst)))
								        )
							        )
							        BEGIN
								        DELETE FROM TicketRelation WHERE id = @id;
							        END
								      
							        FETCH NEXT FROM cursorTR
							        INTO @id, @BeginHdTicketId, @EndHdTicketId, @TicketRelationTypeId
						        End;
					        CLOSE cursorTR;
					        DEALLOCATE cursorTR;
                        ", new { src = sourceTicketId, dst = destinationTicketId }, scope.Transaction);
            }
        }

        /// <summary>
        /// Rewrites each source relation to the destination in turn, and deletes a rewritten
        /// relation that closes a Cyclic = 0 loop among all relations rewritten so far.
        /// </summary>
        public void RemoveRelationBeforeMergingTickets(int sourceTicketId, int destinationTicketId)
        {
            Log.Trace("{SourceTicketId} {DestinationTicketId}", sourceTicketId, destinationTicketId);

            using (var scope = this.dbContext.GetScope())
            {
                scope.Connection.Execute(@"CREATE TABLE #TicketRelationTemp
					                    (	id int NOT NULL default(0),
						                    BeginHdTicketId int NOT NULL,
						                    EndHdTicketId int NOT NULL,
						                    TicketRelationTypeId int NOT NULL,
						                    old int NOT NULL default(0));", null, scope.Transaction);

                // The endpoint updates come before the path search, so the search sees the merged
                // graph. On a self-loop, the temp table is emptied so the next relation starts
                // clean.
                scope.Connection.Execute(@"
                                DECLARE @id int, @cnt int
						        DECLARE cursorTR CURSOR FOR SELECT id FROM TicketRelation WHERE BeginHdTicketId = @src OR EndHdTicketId = @src
						        OPEN cursorTR
						        FETCH NEXT FROM cursorTR INTO @id
						        While @@FETCH_STATUS = 0
						        BEGIN
							        UPDATE TicketRelation SET BeginHdTicketId=@dst WHERE BeginHdTicketId=@src AND id = @id;
							        UPDATE TicketRelation SET EndHdTicketId=@dst WHERE EndHdTicketId=@src AND id = @id;
							        
							        INSERT INTO #TicketRelationTemp SELECT id, BeginHdTicketId, EndHdTicketId, TicketRelationTypeId, 0 FROM TicketRelation WHERE id = @id
							        
							        WHILE (SELECT COUNT(*) FROM #TicketRelationTemp WHERE old = 0) > 0
							        BEGIN
								        UPDATE #TicketRelationTemp SET old = 1
								        
								        INSERT INTO #TicketRelationTemp
									        SELECT 0, tmpBId, nrEId, tmpTRTId, 0 FROM (
										        SELECT tmp.BeginHdTicketId AS tmpBId, nrEId, tmp.TicketRelationTypeId AS tmpTRTId FROM #TicketRelationTemp AS tmp
										        INNER JOIN 
												        (SELECT BeginHdTicketId AS nrBId, EndHdTicketId AS nrEId, TicketRelationTypeId AS nrTRTId FROM TicketRelation AS tr
												        UNION
												        SELECT BeginHdTicketId AS nrBId, EndHdTicketId AS nrEId, TicketRelationTypeId AS nrTRTId FROM #TicketRelationTemp
											        ) AS newResult ON tmp.EndHdTicketId = newResult.nrBId AND tmp.TicketRelationTypeId = newResult.nrTRTId
									        ) AS nt
									        WHERE nt.tmpTRTId IN (SELECT id FROM TicketRelationType WHERE Cyclic = 0)
								        
								        DELETE FROM #TicketRelationTemp WHERE old = 1
								        
								        SELECT @cnt = COUNT(*) FROM #TicketRelationTemp WHERE BeginHdTicketId = EndHdTicketId AND TicketRelationTypeId IN (SELECT id FROM TicketRelationType WHERE Cyclic = 0)
								        
								        IF @cnt > 0
								        BEGIN
									        DELETE FROM TicketRelation WHERE id = @id;
									        DELETE FROM #TicketRelationTemp;
									        BREAK
								        END
							        END
							        FETCH NEXT FROM cursorTR INTO @id
						        END;
						        CLOSE cursorTR;
						        DEALLOCATE cursorTR;
                            ", new { src = sourceTicketId, dst = destinationTicketId }, scope.Transaction);

                // Dropped so a later call on the same connection can create the table again.
                scope.Connection.Execute("DROP TABLE #TicketRelationTemp", null, scope.Transaction);
            }
        }
    }
}
