/*
 * Mapperly generates two ToViewModel overloads that turn ticket state-change and resolve models
 * into view models, returning null when given null.
 */
using Mimerex.WebApp.ViewModels;
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.SD;

[Mapper]
internal static partial class ChangeTicketStateMapper {
	public static partial ViewModels.SD.Ticket.TicketStatusChange.ChangeTicketStateViewModel? ToViewModel(this Models.SD.Ticket.ChangeTicketStateModel? source);

	public static partial ViewModels.SD.Ticket.TicketStatusChange.TicketResolveViewModel? ToViewModel(this Models.TicketResolveModel? source);
}
