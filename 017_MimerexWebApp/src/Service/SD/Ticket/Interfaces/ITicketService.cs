using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.Feedback;
using Mimerex.WebApp.Models.SD.Act;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Service.SD.Ticket.Interfaces;

/// <summary>
/// Core ticket operations: creation, approvals, access checks, caching and guest access through
/// feedback links.
/// </summary>
public interface ITicketService
{
    void CancelApproval(int ticketId, IEnumerable<int> approvalItemIds);
    IEnumerable<TicketTagType> GetTicketTagTypes(tPerson person);
    /// <summary>
    /// Creates a ticket from the service catalog form and returns an int result.
    /// </summary>
    Task<int> CreateTicketAsync(NewTicketFromCatalogViewModel viewModel, CustomColumns customColumns, CancellationToken cancellationToken);
    /// <summary>
    /// Overload that creates a ticket from the record form.
    /// </summary>
    Task<int> CreateTicketAsync(RecordTicketViewModel viewModel, CustomColumns customColumnsl, CancellationToken cancellationToken);
    string FormatTicketTranslatedMessageForCKE(string message, string infoText);
    /// <summary>
    /// Takes a string of object ids and returns only those the caller can access, again as a
    /// string.
    /// </summary>
    string GetAccessibleObjectIds(string objectIdsString);

    /// <summary>
    /// Gets initial list of tickets for ticket widget
    /// </summary>
    /// <param name="ticketId">Ticket Id</param>
    /// <returns>IEnumerable<ChildTicketModel></returns>
    Task<IEnumerable<ChildTicketModel>> GetChildTicketsAsync(int ticketId, CancellationToken cancellationToken);

    /// <summary>
    /// Loads count of unresolved approvals
    /// </summary>
    /// <param name="ticketId">Ticket id</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>int</returns>
    Task<int> GetApprovalsCountAsync(int ticketId, CancellationToken cancellationToken);

    /// <summary>
    /// Finds a ticket by its tag.
    /// </summary>
    Task<tHdTicket> GetByTagAsync(string tag, CancellationToken cancellationToken);
    Task<IEnumerable<object>> GetSuggestionsAsync(string searchText, IEnumerable<int> similarTicketIds, string whereCondition, string orderBy, int? limit, CancellationToken cancellationToken);

    /// <summary>
    /// Gets ticket detail from role service or cache
    /// </summary>
    /// <param name="id">Ticket id</param>
    /// <param name="person">Person model</param>
    /// <returns>Ticket detail model</returns>
    Task<TicketDetailsModel> GetTicketDetailCachedAsync(int id, tPerson person, CancellationToken cancellationToken);

    /// <summary>
    /// Cached check of whether the person can read the ticket.
    /// </summary>
    Task<bool> CanPersonReadTicketCachedAsync(int ticketId, int personId, CancellationToken cancellationToken);
    /// <summary>
    /// Locates the first unread log entry for the person, for the given tab mode.
    /// </summary>
    Task<TicketUnreadInfo> GetLastUnreadActPositionAsync(int ticketId, int personId, DetailTabMode tabMode, int localeId, CancellationToken cancellationToken);

    /// <summary>
    /// Create ticket without having to set up the process
    /// </summary>
    /// <param name="serviceId">Service id</param>
    /// <param name="requesterId">Requester person id</param>
    /// <param name="ticketName">Ticket name</param>
    /// <param name="ticketDescription">Ticket description</param>
    /// <param name="noteSubject">Act note text</param>
    /// <returns></returns>
    int CreateTicketSimplified(int serviceId, int requesterId, string ticketName, string ticketDescription, string noteSubject);

    /// <summary>
    /// Gets Guest ticket access (for feedback)
    /// </summary>
    /// <param name="feedbackLinkId">Feedback link Id</param>
    /// <param name="currentPersonId">Current person Id</param>
    /// <returns></returns>
    Task<GuestTicketAccessModel> GetGuestTicketAccessAsync(Guid feedbackLinkId, int currentPersonId, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a guest person id when the ticket and guid authorize access. Both arguments are
    /// nullable.
    /// </summary>
    int GetGuestPersonIdIfAuthorized(int? ticketId, Guid? guid);

    /// <summary>
    /// Reports whether guests of the section may see tickets.
    /// </summary>
    bool SectionGuestCanSeeTickets(int sectionId);

    Mimerex.API.Common.Model.Database.tHdTicket GetByFeedbackLinkId(Guid feedbackLinkId);

    /// <summary>
    /// Returns the history of solvers assigned to the ticket.
    /// </summary>
    Task<IEnumerable<TicketSolverHistoryModel>> GetSolverHistoryAsync(int ticketId, CancellationToken cancellationToken);
}
