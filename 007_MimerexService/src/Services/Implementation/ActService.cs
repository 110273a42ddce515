using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.API.SD.Model;
using Microsoft.Extensions.Logging;

namespace Mimerex.Service.Services.Implementation
{
    /// <summary>
    /// Forwards act creation to the static Act API so it can be injected and substituted in tests.
    /// </summary>
    public class ActService : ServiceBase, IActService
    {
        public ActService(ILogger<ActService> logger) : base(logger) { }

        /// <summary>
        /// Creates and saves new act.
        /// </summary>
        public tAct Create(int ticketId, string subject, HtmlTextModel message, tPerson fromPerson, tPerson toPerson, tActKind.ActKind actKind, ActCreateSettings settings)
        {
            // All arguments, including the two persons and the settings, go through unchanged;
            // validation is left to Act.Create.
            return Mimerex.API.SD.Act.Create(ticketId, subject, message, fromPerson, toPerson, actKind, settings);
        }

        /// <summary>
        /// Creates "New bound ticket" Act
        /// </summary>
        /// <param name="ticketId">Ticket Id</param>
        /// <param name="ticketMark">New bound <see cref="Ticket"/> mark</param>
        public void CreateActAboutNewBoundTicket(int ticketId, string ticketMark)
        {
            // Only the mark of the new ticket is passed, not its id, so the act is built from the
            // mark alone.
            Mimerex.API.SD.Act.CreateAboutNewBoundTicket(ticketId, ticketMark);
        }
    }
}
