/*
 * Declares a ticket relation type lookup by id and a localized listing. The listing is offered
 * both synchronously and as an awaitable call with cancellation.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.Models.SD.Ticket.TicketRelation;

namespace Mimerex.WebApp.Repository.SD.Ticket.Interfaces;

public interface ITicketRelationTypeRepository
{
	TicketRelationType GetById(int id);
	IEnumerable<TicketRelationTypeModel> GetLocalized(int localeId);
	Task<IEnumerable<TicketRelationTypeModel>> GetLocalizedAsync(int localeId, CancellationToken cancellationToken);
}
