using Riok.Mapperly.Abstractions;
using Mimerex.API.SD.Model.Ticket.TicketRelation;
using Mimerex.WebApp.ViewModels.SD.Ticket.TicketRelation;

namespace Mimerex.WebApp.Mappers.SD.Ticket;

/// <summary>
/// Mapper medzi WebApp modelmi TicketRelation a API modelmi.
/// </summary>
[Mapper]
internal static partial class TicketRelationMapper
{
    #region TicketRelationViewModel <-> TicketRelationModel

    /// <summary>
    /// Mapuje TicketRelationViewModel na TicketRelationModel.
    /// </summary>
    public static partial TicketRelationModel? ToTicketRelationModel(this TicketRelationViewModel? source);

    /// <summary>
    /// Mapuje TicketRelationModel na TicketRelationViewModel.
    /// </summary>
    public static partial TicketRelationViewModel? ToTicketRelationViewModel(this TicketRelationModel? source);

    #endregion

    #region TicketRelationTypeItem Mappers

    /// <summary>
    /// Mapuje TicketRelationTypeItemViewModel na TicketRelationTypeItemModel.
    /// </summary>
    public static partial TicketRelationTypeItemModel? ToTicketRelationTypeItemModel(this TicketRelationTypeItemViewModel? source);

    /// <summary>
    /// Mapuje TicketRelationTypeItemModel na TicketRelationTypeItemViewModel.
    /// </summary>
    public static partial TicketRelationTypeItemViewModel? ToTicketRelationTypeItemViewModel(this TicketRelationTypeItemModel? source);

    #endregion
}
