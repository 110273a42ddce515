/*
 * Counts active, non-sample nodes for settings checks: one query counts those whose class is
 * flagged as a computer, the other counts the rest, leaving out nodes listed in vPersonalMonitors.
 */
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.Context.DB;
using Dapper;

namespace Mimerex.API.Common.Repository
{
    internal class CheckSettingsRepository(IDbContext dbContext) : RepositoryBase(dbContext), ICheckSettingsRepository
    {
        public int GetComputersCount(TimeSpan? timeout = null)
        {
            Log.Trace("{Timeout}", timeout);

            using var connectionScope = dbContext.GetScope();

            // The READUNCOMMITTED hints let the count read rows from transactions that are not yet
            // committed, so the result may not match a committed snapshot.
            const string sql = @"
                    SELECT count(*)
                    FROM tblNode n WITH (READUNCOMMITTED)
                    WHERE n.IsActive = 1
                    AND n.IsSample = 0
                    AND n.lintClassId IN
                        (
                            SELECT intClassId
                            FROM tblClass WITH (READUNCOMMITTED)
                            WHERE bComputer = 1
                        )";

            // A null timeout passes null, which keeps Dapper's default; otherwise the seconds are
            // truncated, so 90.7 s becomes 90.
            return connectionScope.Connection.ExecuteScalar<int>(sql, transaction: connectionScope.Transaction,
                commandTimeout: (int?)timeout?.TotalSeconds);
        }

        public int GetOtherObjectsCount(TimeSpan? timeout = null)
        {
            Log.Trace("{Timeout}", timeout);

            using var connectionScope = dbContext.GetScope();

            // The left join with pm.NodeId IS NULL keeps only nodes that have no personal-monitor
            // row, so each node is counted at most once.
            const string sql = @"SELECT count(*)
FROM tblNode n WITH (READUNCOMMITTED)
LEFT JOIN vPersonalMonitors pm ON pm.NodeId = n.intNodeId
WHERE n.IsActive = 1
    AND n.IsSample = 0
    AND n.lintClassId NOT IN
        (
            SELECT intClassId
            FROM tblClass WITH (READUNCOMMITTED)
            WHERE bComputer = 1
        )
    AND pm.NodeId IS NULL";

            return connectionScope.Connection.ExecuteScalar<int>(sql, param: new { }, transaction: connectionScope.Transaction,
                commandTimeout: (int?)timeout?.TotalSeconds);
        }
    }
}
