/*
 * Builds the HTML icon for an object tree node and decides whether a warning overlay is drawn over
 * it.
 */
using Mimerex.WebApp.Infrastructure;

namespace Mimerex.WebApp.Models.Objects
{
    internal static class ObjectsTreeHelper
    {
        public static string BuildIconHtml(string iconId, bool showOverlay)
        {
            // The URL points at the Icon action of the Object controller, with the icon id and the
            // current object-icon cache value as route values.
            string url = UrlHelper.DefaultAction("Icon", "Object", new { id = iconId, updateParam = CacheParams.ObjectIcons.Value });
            string overlay = showOverlay ? "<i class='tree-requiredAlertIcon icon-ic_fluent_error_circle_20_filled'></i>" : string.Empty;
            return $"<i class='wb-icon' style='background: url(\"{url}\") center center no-repeat; background-size: 16px 16px; position: relative;'>{overlay}</i>";
        }

        public static bool ShouldShowOverlay(dynamic node)
        {
            // Each alert counts only when its matching hide flag is false. The duplicate-import
            // alert has no hide flag and always shows the overlay when set.
            return (node.requiredPropertyAlert && !node.hideRequiredPropertyAlert) || (node.requiredRelationFieldAlert && !node.hideRequiredRelationFieldAlert) || node.importDuplicateAlert;
        }
    }
}
