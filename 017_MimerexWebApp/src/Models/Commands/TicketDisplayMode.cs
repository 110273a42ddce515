/*
 * Ways a ticket list can be shown, numbered from 1, so the enum's default value 0 matches no
 * member.
 */
using System.Diagnostics.CodeAnalysis;

namespace Mimerex.WebApp.Models.Commands
{
    [SuppressMessage("Naming", "CA1720:Identifier contains type name", Justification = "The enum value does not represent a C# type but an HTML element. Also the Type.GetType method is not used on this type.")]
    public enum TicketDisplayMode
    { 
        Tickets = 1,
        Tiles = 2,
        Dashboard = 3
    }
}
