/*
 * Declares an async pass that takes a list of person suggestions, with an optional ticket id, and
 * returns them with availability information.
 */
using Mimerex.WebApp.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.Interfaces;

public interface ISolversAvailabilityService
{
    Task<List<SuggestPersonModel>> GetAvailabilityInfoAsync(List<SuggestPersonModel> suggests, int? ticketId, CancellationToken cancellationToken);
}
