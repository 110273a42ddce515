/*
 * Mapperly's source generator writes these method bodies at build time, turning API availability
 * records into internal models and internal models into view models for ticket status changes. The
 * public extension methods are the entry points. The private declarations give the generator
 * mappings it can reuse for nested members of matching types. Nullable and non-nullable versions
 * are declared separately where both shapes are needed.
 */
using Riok.Mapperly.Abstractions;

namespace Mimerex.WebApp.Mappers.SD;

[Mapper]
internal static partial class AvailabilityInfoMapper {
	/// <summary>
	/// Because both source and result are nullable, the generated body returns null for a null
	/// source instead of throwing.
	/// </summary>
	public static partial ViewModels.SD.Ticket.SuggestPersonViewModel? ToSuggestPersonViewModel(this Models.SuggestPersonModel? source);

	public static partial Models.SD.Ticket.AvailabilityInfoModel.OutOfOfficeInfoModel? ToOutOfOfficeInfoModel(this API.SD.Model.SolverAvailability.OutOfOfficeInfoModel? source);

	public static partial Models.SD.Ticket.AvailabilityInfoModel.ShiftInfoModel? ToShiftInfoModel(this API.SD.Model.SolverAvailability.ShiftInfoModel? source);

	public static partial Models.SD.Ticket.AvailabilityInfoModel.EventInfoModel? ToEventInfoModel(this API.SD.Model.SolverAvailability.EventInfoModel? source);

	private static partial ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel MapToAvailabilityInfoViewModel(Models.SD.Ticket.AvailabilityInfoModel source);

	private static partial ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel.OutOfOfficeInfoViewModel MapToOutOfOfficeInfoViewModel(Models.SD.Ticket.AvailabilityInfoModel.OutOfOfficeInfoModel source);

	private static partial ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel.ShiftInfoViewModel MapToShiftInfoViewModel(Models.SD.Ticket.AvailabilityInfoModel.ShiftInfoModel source);

	private static partial ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel.EventInfoViewModel MapToEventInfoViewModel(Models.SD.Ticket.AvailabilityInfoModel.EventInfoModel source);

	private static partial ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel.CalendarInfoViewModel? MapToCalendarInfoViewModel(Models.SD.Ticket.AvailabilityInfoModel.CalendarInfoModel? source);

	/// <summary>
	/// Builds a new list holding one view model per calendar entry, in the collection's enumeration
	/// order; an empty collection yields an empty list.
	/// </summary>
	private static partial List<ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel.CalendarInfoViewModel> MapToListOfCalendarInfoViewModel(IReadOnlyCollection<Models.SD.Ticket.AvailabilityInfoModel.CalendarInfoModel> source);

	/// <summary>
	/// Nullable counterpart of MapToShiftInfoViewModel, so a shift member that may be null maps to
	/// null rather than requiring a non-null source.
	/// </summary>
	private static partial ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel.ShiftInfoViewModel? MapToShiftInfoViewModel1(Models.SD.Ticket.AvailabilityInfoModel.ShiftInfoModel? source);

	private static partial ViewModels.SD.Ticket.TicketStatusChange.AvailabilityInfoViewModel.EventInfoViewModel? MapToEventInfoViewModel1(Models.SD.Ticket.AvailabilityInfoModel.EventInfoModel? source);

}
