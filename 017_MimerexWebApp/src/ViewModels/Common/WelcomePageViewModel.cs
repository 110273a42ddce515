/*
 * Decides, for the signed-in person, whether the welcome page shows and which guide link it
 * offers. The constructor reads the last-seen version setting first and then asks the cache for
 * ShowWelcomePage, using ComputeShowWelcomePage as the factory. With no person signed in, every
 * property keeps its default of false or null.
 */
using Mimerex.API.Common;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Repository.Common;
using Mimerex.WebApp.Repository.Common.Interfaces;
using Mimerex.API.Utils;
using System;

namespace Mimerex.WebApp.ViewModels.Common
{
    public class WelcomePageViewModel
    {
        public bool ShowWelcomePage { get; private set; }
        public string NewFeaturesInfoLastVersion { get; private set; }
        public string GuideUrl { get; private set; }

        private IDbRepository dbRepository = new DbRepository();

        /// <summary>
        /// Keeps the first three characters of the stored version for twelve hours; a version
        /// shorter than three characters makes Substring throw.
        /// </summary>
        private string GetDbVersion()
        {
            // db version rarely changes, no need to always load from db
            return CacheUtil.GetOrCreateCachedItem("DbVersion",
                () => dbRepository.Get().Version // cache only big.small.patch
                    .Substring(0, 3), TimeSpan.FromHours(12));
        }

        public WelcomePageViewModel()
        {
            if (PersonPrincipal.CurrentPersonId > 0)
            {
                // Must be set before ComputeShowWelcomePage runs, since that check compares
                // against it.
                NewFeaturesInfoLastVersion = CurrentUserSettings.NewFeaturesInfoLastVersion.Value;

                ShowWelcomePage = CacheUtil.GetOrCreateCachedItem(CacheIdUtils.CheckDbVersion(), ComputeShowWelcomePage, TimeSpan.FromDays(1));


                string newFeaturesInfoLocale = string.Empty;

                // NewFeaturesInfoLastVersion empty means fresh registration
                if (string.IsNullOrEmpty(NewFeaturesInfoLastVersion))
                {
                    // A fresh registration gets the getting-started help page and skips the
                    // version and locale steps; ShowWelcomePage has already been computed by then.
                    GuideUrl = Help.GetUrl("getting-started");
                    return;
                }

                string dbVersion = GetDbVersion();
                // Splits the three-character version into the first two characters, a dash, then
                // the third, so "705" becomes "70-5".
                string version = dbVersion.Substring(0, 2) + "-" + dbVersion.Substring(2, 1);
                var locale = PersonPrincipal.CurrentPerson.LocaleId();
                // Locale ids 1029 and 1051 both select cs, and any other locale falls back to en.
                switch (locale)
                {
                    case 1029: newFeaturesInfoLocale = "cs"; break; // Czech
                    case 1051: newFeaturesInfoLocale = "cs"; break; // Slovak
                    default: newFeaturesInfoLocale = "en"; break;
                }

                GuideUrl = $"https://www.helpdesk-vendor.example/{newFeaturesInfoLocale}/blog/whats-new-{version}";
            }
        }

        
        /// <summary>
        /// Checks run in order and the first match wins. Each of these hides the page: the welcome
        /// page is disabled, setup is still required with no saved settings, or the last-seen
        /// version equals the database version. Otherwise an empty last-seen version shows the
        /// page, and a non-empty one shows it only to someone who is not only a requester, or who
        /// is an admin, a settings manager or holds any AM role.
        /// </summary>
        private bool ComputeShowWelcomePage()
        {
            string dbVersion = GetDbVersion();
            if (DbProperty.DisableWelcomePage)
                return false;
            if (DbProperty.WebApp_OnUserFirstLogin_RequireSetup && !CurrentUserSettings.HasUserAnySettings())
                return false;
            if (dbVersion == NewFeaturesInfoLastVersion)
                return false;
            // !string.IsNullOrEmpty(NewFeaturesInfoLastVersion) - it's because of fresh regs, new version is saved before user see the page
            // && (is not only requester || has any AM role || admin || setting manager )
            if (string.IsNullOrEmpty(NewFeaturesInfoLastVersion)
                || (!string.IsNullOrEmpty(NewFeaturesInfoLastVersion) &&
                    (!PersonPrincipal.CurrentPerson.IsOnlyRequester()
                    || PersonPrincipal.CurrentPerson.HaveAnyAMRole()
                    || PersonPrincipal.CurrentPerson.IsAdmin()
                    || PersonPrincipal.CurrentPerson.IsSettingsManager())))
            {
                return true;
            }
            return false;
        }
    }
}
