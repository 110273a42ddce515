/*
 * Carries a background image id, the selected locale id and the list of enabled locales; the
 * parameterless constructor leaves EnabledLocales null and both ids at 0.
 */
using System.Collections.Generic;

namespace Mimerex.WebApp.ViewModels.Common
{
    public class UserFirstLoginViewModel
    {
        public int BackgroundImageId { get; set; }
        public int LocaleId { get; set; } 
        public IEnumerable<LocaleItemViewModel> EnabledLocales { get; set; }

        /// <summary>
        /// user first login Modal in Settings partial view
        /// </summary>
        public UserFirstLoginViewModel(int backgroundImageId,
            int localeId,
            IEnumerable<LocaleItemViewModel> enabledLocales)
        {
            BackgroundImageId = backgroundImageId;
            LocaleId = localeId;
            EnabledLocales = enabledLocales;
        }

        /// <summary>
        /// Lets the type be created without arguments alongside the full constructor.
        /// </summary>
        public UserFirstLoginViewModel() { }
    }
}
