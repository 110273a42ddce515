/*
 * Holds rule command state: selected ids as one string, visibility of enable, disable, move-up and
 * move-down, and certification.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class ObjectRuleHelper
    {
        public string SelectedIds { get; set; }
        public bool ShowEnable { get; set; }
        public bool ShowDisable { get; set; }
        public bool ShowMoveUp { get; set; }
        public bool ShowMoveDown { get; set; }
        public bool IsCertified { get; set; }
    }
}
