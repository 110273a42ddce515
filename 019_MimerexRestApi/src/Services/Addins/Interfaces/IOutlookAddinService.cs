/*
 * Declares add-in operations: ticket detail for a person and locale, finding a ticket id in text
 * or from an internet message id, preparing an act or ticket, and reading mail recipients.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.RestApi.Models;
using Mimerex.RestApi.Models.Common;
using Mimerex.RestApi.Models.SD;
using Mimerex.API.SD.Model;

namespace Mimerex.RestApi.Services.Addins.Interfaces;

public interface IOutlookAddinService
{
    /// <summary>
    /// preferredLocaleId is nullable.
    /// </summary>
    Task<TicketOutlookDetailModel> GetTicketDetailAsync(int ticketId, tPerson person, int? preferredLocaleId, CancellationToken cancellationToken);
    Task<int> GetTicketIdFromTextAsync(string text, CancellationToken cancellation);
    Task<CreateAct> PrepareActAsync(string messageId);
    Task<NewTicketModel> PrepareTicketAsync(CreateTicket ticket);    
    Task<GraphMailRecipients> GetMailRecipientsAsync(string messageId);
    /// <summary>
    /// dateTimeCreated arrives as a string here, while the ticket repository lookup takes a
    /// DateTime.
    /// </summary>
    Task<int> GetIdFromInternetMessageIdAsync(string internetMessageId, string dateTimeCreated, CancellationToken cancellationToken);
    /// <summary>
    /// Takes both a message id and an internet message id.
    /// </summary>
    Task<bool> MessageExistsInTicketAsync(int ticketId, string messageId, string internetMessageId, CancellationToken cancellationToken);
}
