using Riok.Mapperly.Abstractions;
using Mimerex.API.Common.Model.Database;
using Mimerex.WebApp.ViewModels.SD.Ticket;

namespace Mimerex.WebApp.Mappers.SD;

/// <summary>
/// Mapper medzi WebApp modelmi TicketTask a API/DB modelmi.
/// Používa Mapperly – všetok mapping kód sa generuje pri kompile.
/// </summary>
[Mapper]
internal static partial class TicketTaskMapper
{
    #region TicketTask -> CreateOrEditTicketTaskViewModel

    /// <summary>
    /// Mapuje TicketTask na CreateOrEditTicketTaskViewModel.
    /// </summary>
    [MapProperty(source: nameof(TicketTask.id), target: nameof(CreateOrEditTicketTaskViewModel.Id))]
    public static partial CreateOrEditTicketTaskViewModel? ToCreateOrEditTicketTaskViewModel(this TicketTask? source);

    #endregion

    #region CreateOrEditTicketTaskViewModel -> TicketTask

    /// <summary>
    /// Mapuje CreateOrEditTicketTaskViewModel na TicketTask.
    /// </summary>
    [MapProperty(source: nameof(CreateOrEditTicketTaskViewModel.Id), target: nameof(TicketTask.id))]
    public static partial TicketTask? ToTicketTask(this CreateOrEditTicketTaskViewModel? source);

    #endregion
}
