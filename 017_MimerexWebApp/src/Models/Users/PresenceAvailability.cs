/*
 * User availability states with explicit values 0 to 8, fixed regardless of member order.
 */
namespace Mimerex.WebApp.Models.Users;

public enum PresenceAvailability
{
    Available = 0,
    AvailableIdle = 1,
    Away = 2,
    BeRightBack = 3,
    Busy = 4,
    BusyIdle = 5,
    DoNotDisturb = 6,
    Offline = 7,
    PresenceUnknown = 8
}
