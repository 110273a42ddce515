/*
 * Reads ticket relation types: a localized list for one locale, in async and sync forms that share
 * one SQL text, and a single raw row by id. Each method opens a ConnectionScope, runs its query on
 * the scope's connection and transaction, and disposes the scope when it returns.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.SD.Ticket.TicketRelation;
using Mimerex.WebApp.Repository.SD.Ticket.Interfaces;
using Dapper;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Repository.SD.Ticket
{
    public class TicketRelationTypeRepository : ITicketRelationTypeRepository
    {
        /// <summary>
        /// Both localized reads use this text, so they return the same columns in the same
        /// MenuOrder sort. Columns map by name onto TicketRelationTypeModel, and id is aliased to
        /// Id for that mapping.
        /// </summary>
        private readonly string GetLocalizedSql = @"select
    id as Id,
    LocalizedBeginName,
    LocalizedEndName,
    BeginName,
    EndName,
    Directional,
    Cyclic,
    OneToMany,
    MenuOrder,
    TicketRelationTypeBehaviorId,
    CustomField1
from vTicketRelationTypeLoc
where RelationTypeLocaleId = @localeId
order by MenuOrder";

        public async Task<IEnumerable<TicketRelationTypeModel>> GetLocalizedAsync(int localeId, CancellationToken cancellationToken)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            var items = await scope.Connection.QueryAsync<TicketRelationTypeModel>(new(GetLocalizedSql, new { localeId }, cancellationToken: cancellationToken, transaction: scope.Transaction, flags: CommandFlags.Pipelined));
            return items;
        }
        public IEnumerable<TicketRelationTypeModel> GetLocalized(int localeId)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // Dapper's Query buffers by default, so every row is read before the scope is disposed
            // on return.
            return scope.Connection.Query<TicketRelationTypeModel>(GetLocalizedSql, new { localeId }, transaction: scope.Transaction);
        }

        public TicketRelationType GetById(int id)
        {
            using ScopeInfo scope = ConnectionScope.Get();
            // Maps the whole row onto TicketRelationType. Returns null when no row has this id.
            return scope.Connection.QueryFirstOrDefault<TicketRelationType>("select * from TicketRelationType where id=@id", new { id }, transaction: scope.Transaction);
        }
    }
}
