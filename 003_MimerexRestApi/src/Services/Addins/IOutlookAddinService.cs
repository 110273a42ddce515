/*
 * Mail add-in operations: a ticket detail for a person with an optional preferred locale, a ticket
 * id parsed from text, act and ticket models prepared from a message id or a CreateTicket,
 * GraphMailRecipients for a message id, ticket id resolution from an internet message id, and a
 * check that a message exists in a ticket.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.Rest.Api.Models;
using Mimerex.Rest.Api.Models.Common;
using Mimerex.Rest.Api.Models.SD;
using Mimerex.API.SD.Model;
using System.Threading.Tasks;
using Microsoft.Graph;

namespace Mimerex.Rest.Api.Services.Addins
{
    public interface IOutlookAddinService
    {
        TicketOutlookDetailModel GetTicketDetail(int ticketId, tPerson person, int? preferredLocaleId);
        int GetTicketIdFromText(string text);
        Task<CreateAct> PrepareAct(string messageId);
        Task<NewTicketModel> PrepareTicket(CreateTicket ticket);
        Task<GraphMailRecipients> GetMailRecipients(string messageId);
        /// <summary>
        /// dateTimeCreated is a string here, whereas ITicketRepository's method of the same name
        /// takes a DateTime.
        /// </summary>
        Task<int> GetIdFromInternetMessageId(string internetMessageId, string dateTimeCreated, System.Threading.CancellationToken cancellationToken);
        Task<bool> MessageExistsInTicket(int ticketId, string messageId, string internetMessageId, System.Threading.CancellationToken cancellationToken);
    }
}
