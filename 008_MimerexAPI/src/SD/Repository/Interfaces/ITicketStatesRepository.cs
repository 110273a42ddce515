/*
 * Declares read-only queries over ticket states: one synchronous list by ticket type and six
 * asynchronous counts. Each count requires a CancellationToken and filters states by a different
 * form, comment, notification or script trait.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Model.Database;

namespace Mimerex.API.SD.Repository.Interfaces
{
    using TicketState = Mimerex.API.Common.Model.Database.TicketState;
    public interface ITicketStatesRepository
    {
        IEnumerable<TicketState> GetByTicketTypeId(int ticketTypeId);

        Task<int> GetStatesCountWithMandatoryFieldsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// These two non-mandatory counts split on resolved states, one excluding them and one
        /// limited to them.
        /// </summary>
        Task<int> GetStatesCountWithNonMandatoryFieldsExcludingResolvedAsync(CancellationToken cancellationToken);

        Task<int> GetStatesCountWithNonMandatoryFieldsResolvedOnlyAsync(CancellationToken cancellationToken);

        Task<int> GetStatesCountWithNotificationForRequestersAsync(CancellationToken cancellationToken);

        Task<int> GetStatesCountWithCommentForRequesterAsync(CancellationToken cancellationToken);

        Task<int> GetStatesCountWithCustomJavascriptAsync(CancellationToken cancellationToken);
    }
}
