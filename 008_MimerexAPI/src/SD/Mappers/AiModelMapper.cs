/*
 * Mapperly generates the body of this TicketTile-to-TicketTile extension method at build time.
 */
using Mimerex.API.AI.Model;
using global::Riok.Mapperly.Abstractions;

namespace Mimerex.API.SD.Mappers;

[Mapper]
internal static partial class AiModelMapper
{
    public static partial TicketTile? CloneTicketTile(this TicketTile? source);
}
