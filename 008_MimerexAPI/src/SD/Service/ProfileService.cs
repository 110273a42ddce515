namespace Mimerex.API.SD.Service;

/// <summary>
/// Values of the person profile setting "Service Desk\SendNotificationByEmail".
/// </summary>
internal static class ProfileService
{
    /// <summary>0 is the only value the notifications treat as "no e-mail"; a missing value reads as -1.</summary>
    public enum NotificationsType
    {
        OS = 0
    }
}
