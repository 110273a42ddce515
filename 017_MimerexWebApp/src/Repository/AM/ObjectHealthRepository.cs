/*
 * Reads node health data with Dapper: the whole ticket-type impact table, and the health status of
 * one node with its description in a given locale.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.AM.Health;
using Mimerex.WebApp.Repository.AM.Interfaces;
using Dapper;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.AM;

public class ObjectHealthRepository : IObjectHealthRepository {
    public IEnumerable<TicketTypeNodeHealthImpact> GetAllTicketTypeNodeHealthImpacts() {
        var query = "select * from TicketTypeNodeHealthImpact";

        using (var scope = ConnectionScope.Get()) {
            // Dapper buffers the rows by default, so the list is read before the scope is
            // disposed.
            return scope.Connection.Query<TicketTypeNodeHealthImpact>(query, null, scope.Transaction);
        }
    }

    public async Task<ObjectHealthModel> GetObjectHealthAsync(int objectId, int localeId, CancellationToken cancellationToken) {
        // The left join keeps the status when no description exists for the locale, leaving
        // Description null.
        var query = @"select vnh.NodeHealthStatusId HealthId, nhsl.Description Description from vNodeHealth vnh
                            left join NodeHealthStatusLoc nhsl on nhsl.NodeHealthStatusId = vnh.NodeHealthStatusId and nhsl.LocaleId = @localeId
                            where vnh.NodeId = @objectId";

        using (var scope = ConnectionScope.Get()) {
            var cmd = new CommandDefinition(query, new { objectId, localeId }, scope.Transaction, cancellationToken: cancellationToken);
            // Awaiting inside the using keeps the scope alive until the query completes. The
            // result is null when the node has no vNodeHealth row.
            var health = await scope.Connection.QueryFirstOrDefaultAsync<ObjectHealthModel>(cmd);

            return health;
        }
    }
}
