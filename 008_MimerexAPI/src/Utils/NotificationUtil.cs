/*
 * Returns the profile setting path that decides whether notifications go by Teams or by e-mail.
 */
namespace Mimerex.API.Utils
{
    public static class NotificationUtil
    {
        public static string GetProfileValueItemName(bool teams)
        {
            return teams ? @"Software\ALC\Service Desk\SendNotificationByTeams" : @"Software\ALC\Service Desk\SendNotificationByEmail";
        }
    }
}
