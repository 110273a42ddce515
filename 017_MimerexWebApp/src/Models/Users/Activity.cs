/*
 * User activity states with explicit values 0 to 14, so the numbers stay fixed if members are
 * reordered.
 */
namespace Mimerex.WebApp.Models.Users;

public enum Activity
{
    Available = 0,
    Away = 1,
    BeRightBack = 2,
    Busy = 3,
    DoNotDisturb = 4,
    InACall = 5,
    InAConferenceCall = 6,
    Inactive = 7,
    InAMeeting = 8,
    Offline = 9,
    OffWork = 10,
    OutOfOffice = 11,
    PresenceUnknown = 12,
    Presenting = 13,
    UrgentInterruptionsOnly = 14
}
