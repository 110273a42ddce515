/*
 * Holds a selection count that the constructor starts at zero.
 */
namespace Mimerex.WebApp.Models.Commands
{
    public class AdvancedSettingsHelper
    {
        public int SelectedCount { get; set; }

        public AdvancedSettingsHelper()
        {
            this.SelectedCount = 0;
        }
    }
}
