/*
 * An initial setup section for user provisioning. Its constructor copies the Entra sign-in flag
 * and text, wraps five feature models in EntraFeatureViewModel and copies the five matching
 * enabled flags. It also copies the SCIM token state and URL and builds the additional settings
 * links. Every property is init-only or get-only, so the view model is fixed once it is
 * constructed.
 */
using System.Collections.Generic;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Admin.InitialSetup;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Shared.Enums;
using System.Text.Json;

namespace Mimerex.WebApp.ViewModels.Admin.InitialSetup.Sections
{
    public class UserProvisioningSectionViewModel : InitialSetupSectionViewModel
    {
        public UserProvisioningSectionViewModel(UserProvisioningModel model, string statusJson) : base(model, statusJson)
        {
            IsLoggedByEntra = model.IsLoggedByEntra;
            Text = model.Text;
            // Each feature model is wrapped in its own EntraFeatureViewModel.
            Portraits = new EntraFeatureViewModel(model.Portraits);
            UserPresence = new EntraFeatureViewModel(model.UserPresence);
            AutoReplies = new EntraFeatureViewModel(model.AutoReplies);
            Calendar = new EntraFeatureViewModel(model.Calendar);
            Shifts = new EntraFeatureViewModel(model.Shifts);

            IsPortraitsFeatureEnabled = model.IsPortraitsFeatureEnabled;
            // The property name drops "Feature", unlike its source IsUserPresenceFeatureEnabled
            // and the other four flags. Keep both names in mind when binding or renaming.
            IsUserPresenceEnabled = model.IsUserPresenceFeatureEnabled;
            IsAutoRepliesFeatureEnabled = model.IsAutoRepliesFeatureEnabled;
            IsCalendarFeatureEnabled = model.IsCalendarFeatureEnabled;
            IsShiftsFeatureEnabled = model.IsShiftsFeatureEnabled;

            IsTokenGenerated = model.IsTokenGenerated;
            ScimRestApiUrl = model.ScimRestApiUrl;

            // AdditionalSettingsLinks is get-only, so it can only be assigned here in the
            // constructor.
            AdditionalSettingsLinks = BuildAdditionalSettingsLinks();
        }

        public override InitialSetupSection Id => InitialSetupSection.UserProvisioning;

        public override string Title => Localization.UserProvisioning;

        public override string Documentation => Help.GetUrl("ui/administration/initial-setup/user-provisioning");

        public override string Description => Localization.InitialSetup_UserProvisioning_Description;

        /// <summary>
        /// The estimate is 15, in the unit the base class uses for EstimatedTime, three times the
        /// reporting section's 5.
        /// </summary>
        public override uint EstimatedTime => 15;

        public bool IsLoggedByEntra { get; init; }

        public string Text { get; init; }

        public EntraFeatureViewModel Portraits { get; init; }

        public EntraFeatureViewModel UserPresence { get; init; }

        public EntraFeatureViewModel AutoReplies { get; init; }

        public EntraFeatureViewModel Calendar { get; init; }

        public EntraFeatureViewModel Shifts { get; init; }

        public bool IsPortraitsFeatureEnabled { get; init; }

        public bool IsUserPresenceEnabled { get; init; }

        public bool IsAutoRepliesFeatureEnabled { get; init; }

        public bool IsCalendarFeatureEnabled { get; init; }

        public bool IsShiftsFeatureEnabled { get; init; }

        public bool IsTokenGenerated { get; init; }

        public string ScimRestApiUrl { get; init; }

        /// <summary>
        /// This get-only override holds the list built in the constructor, which has one entry.
        /// </summary>
        public override IReadOnlyList<InitialSetupLinksViewModel> AdditionalSettingsLinks { get; }

        private static IReadOnlyList<InitialSetupLinksViewModel> BuildAdditionalSettingsLinks()
        {
            var links = new List<InitialSetupLinksViewModel>();

            // The path is a prefix of the localized "Administration - Settings - " placed before
            // the Entra link name.
            links.Add(new InitialSetupLinksViewModel(
                action: "Index",
                controller: "Entra",
                linkName: Localization.MicrosoftEntraId,
                path: $"{Localization.Administration} - {Localization.Settings} - "
            ));

            return links;
        }
    }
}
