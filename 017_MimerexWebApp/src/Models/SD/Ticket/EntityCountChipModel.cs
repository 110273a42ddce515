/*
 * Pairs a count with tooltip text; the tooltip starts as an empty string.
 */
namespace Mimerex.WebApp.Models.SD.Ticket;

public class EntityCountChipModel
{
    public int EntityCount { get; set; }
    public string Tooltip { get; set; } = string.Empty;
}
