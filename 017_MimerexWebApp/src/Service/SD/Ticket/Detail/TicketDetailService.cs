/*
 * Gathers the small decisions behind the ticket detail page: loading the ticket's display text,
 * choosing the tab name and the default tab mode, and picking the command set for a tab. The
 * methods do not call each other and share only the injected repository, command wrapper service
 * and current person service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Mimerex.WebApp.Service.Common.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Detail.Interfaces;

namespace Mimerex.WebApp.Service.SD.Ticket.Detail;

/// <summary>
/// Service class for managing ticket detail operations, including CRUD operations and ticket detail retrieval.
/// </summary>
public class TicketDetailService (
    ITicketRepository ticketRepository,
    ICommandsWrapperService commandsWrapperService,
    ICurrentPersonService currentPersonService)
    : ITicketDetailService
{
    private readonly ITicketRepository _ticketRepository = ticketRepository;
    private readonly ICommandsWrapperService _commandsWrapperService = commandsWrapperService;
    private readonly ICurrentPersonService _currentPersonService = currentPersonService;

    #region Public methods

    /// <inheritdoc />
    public async Task<TicketDetailModel> GetTicketDetailModelAsync(
        int? id,
        string tab,
        DetailTabMode tabMode,
        CancellationToken cancellationToken)
    {
        var text = string.Empty;
        // A null id means no ticket is loaded and the text stays empty; the repository is queried
        // only when an id is given.
        var ticket = id.HasValue ? await _ticketRepository.GetByIdAsync(id.Value, cancellationToken) : null;
        if (id != null)
        {
            // An id that matches no ticket throws InvalidOperationException, with the localized
            // message formatted with that id, instead of returning an empty model.
            if (ticket is null)
                throw new InvalidOperationException(string.Format(Localization.TicketDoesntExistsText, id));

            text = ticket.ToString();
        }

        return new TicketDetailModel(
            id,
            tab,
            tabMode,
            text);
    }

    /// <inheritdoc />
    public string GetActualTabOrDefault(string tab, string viewBagTab)
    {
        // Precedence is the explicit tab, then viewBagTab, then "communication": (null, "general")
        // gives "general", and (null, null) or ("", "") gives "communication".
        if (string.IsNullOrEmpty(tab))
        {
            tab = string.IsNullOrEmpty(viewBagTab) ?
                "communication"
                : viewBagTab;
        }

        return tab;
    }

    /// <inheritdoc />
    public CommandsWrapper GetCommandsWrapper(string tab, int ticketId, object ticketModel, bool openInPopup)
    {
        // The relations, objects and approvals tabs get their own command sets, built from the
        // ticket id and a TicketIndexHelper. Every other tab name falls back to the TicketIndex
        // commands, built from the ticket model.
        return tab switch
        {
            "relations" => _commandsWrapperService.SetCommands(CommandsForPage.TicketIndexRelationsTab, ticketId, new TicketIndexHelper(openInPopup)),
            "objects" => _commandsWrapperService.SetCommands(CommandsForPage.TicketsIndexObjectsTab, ticketId, new TicketIndexHelper(openInPopup)),
            "approvals" => _commandsWrapperService.SetCommands(CommandsForPage.TicketsIndexApprovalsTab, ticketId, new TicketIndexHelper(openInPopup)),
            _ => _commandsWrapperService.SetCommands(CommandsForPage.TicketIndex, ticketModel, openInPopup)
        };
    }

    /// <inheritdoc />
    public async Task<DetailTabMode> GetDefaultTabNameAsync(DetailTabMode tabMode, bool isOutlookAddin, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();

        // Only DetailTabMode.None is resolved. It becomes Latest when the request is not from the
        // Outlook add-in and the current person has insider preview enabled, and Communication
        // otherwise; any other mode passes through unchanged.
        return tabMode == DetailTabMode.None ?
            await Task.FromResult(!isOutlookAddin && _currentPersonService.HasInsiderPreviewEnabled() ?
                DetailTabMode.Latest : DetailTabMode.Communication)
            : tabMode;
    }
    #endregion
}
