/*
 * Builds the system settings tiles for the current user, filtering by admin or settings manager
 * role, module activation and the SaaS hide flag. The tiles are added in the order they appear, so
 * the position in the code sets the display order. WebApp and CheckSettings are added for every
 * user. Example: a settings manager who is not an admin and has no AI or enterprise API modules
 * gets WebApp, EmailSubscriptions, Advanced and CheckSettings.
 */
using Mimerex.API.Common;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Resources;
using System.Collections.Generic;

namespace Mimerex.WebApp.Models
{
    public class AdminSettingsSitesModel : SettingsSitesModel
    {
        public AdminSettingsSitesModel()
        {
            // Both role checks are read once and reused by every condition below.
            var isAdmin = PersonPrincipal.CurrentPerson.IsAdmin();
            var isSettingsManager = PersonPrincipal.CurrentPerson.IsSettingsManager();

            SettingsSites = new List<SettingsSite>();

            // Outbound email settings are for admins only, so a settings manager does not see
            // them.
            if (isAdmin)
            {
                var mails = new SettingsSite(Localization.OutboundEmails, "SendingMessages", "Settings", Localization.GeneralSettingsForMessageSending);
                SettingsSites.Add(mails);
            }

            var wa = new SettingsSite(Localization.WebApp, "WebApp", "Settings", Localization.FillingOfWAAddressAndSettingMainPageAppearance);
            SettingsSites.Add(wa);

            if (isAdmin)
            {
                var services = new SettingsSite(Localization.WebServices, "WebServices", "Settings", Localization.WebServicesAddress);
                SettingsSites.Add(services);
            }

            if (isAdmin || isSettingsManager)
            {
                // Any one of the four AI modules is enough to show the single Intelligence tile.
                if (ActivationHelper.IsServiceDeskAIAssistantActivated
                    || ActivationHelper.IsKnowledgeBaseAIAssistantActivated
                    || ActivationHelper.IsAIAgentActivated
                    || ActivationHelper.IsIntelligenceAIActivated)
                {
                    var intelligenceSetting = new SettingsSite(Localization.MimerexIntelligence, "Intelligence", "Settings", Localization.MimerexIntelligenceDescription);
                    SettingsSites.Add(intelligenceSetting);
                }
            }


            if (isAdmin || isSettingsManager)
            {
                if (ActivationHelper.IsSDEnterpriseApiActivated)
                {
                    var webhooksSetting = new SettingsSite(Localization.Webhooks, "Webhooks", "Settings", Localization.WebhooksDescription);
                    SettingsSites.Add(webhooksSetting);
                }
            }

            if (isAdmin)
            {
                // The flag is read once. Integrated authentication, Active Directory, password
                // policy and data analysis are hidden when it is true. Language and time, Entra
                // and Insider Preview ignore it.
                var hideSettings = DbProperty.SaaS_HideSettings;
                var timeZone = new SettingsSite(Localization.LanguageAndTime, "LanguagesAndTimeZone", "Settings", Localization.SettingsForLanguagesAndTimeZone);
                SettingsSites.Add(timeZone);
                // This tile routes to the Index action of the Entra controller. Its description
                // depends on the EntraAdapter module: the single-tenant text is used when that
                // module is not activated.
                var azure = new SettingsSite(Localization.MicrosoftEntraId, "Index", "Entra",
                    !Activation.IsModuleActivated(ModuleInfo.ModuleId.EntraAdapter)
                        ? Localization.MicrosoftEntraManagementSingleTenantDescription
                        : Localization.MicrosoftEntraManagementDescription);
                SettingsSites.Add(azure);

                if (!hideSettings)
                {
                    var ia = new SettingsSite(Localization.IntegratedAuthentication, "IntegratedAuthentication", "Settings", Localization.SettingsForIPRange);
                    SettingsSites.Add(ia);
                }

                if (!hideSettings)
                {
                    var ad = new SettingsSite(Localization.ActiveDirectory, "ActiveDirectory", "Settings", Localization.SettingsForADAddress);
                    SettingsSites.Add(ad);
                }

                if (!hideSettings)
                {
                    var passwordPolicy = new SettingsSite(Localization.PasswordPolicy, "PasswordPolicy", "Settings", Localization.SettingsForPasswords);
                    SettingsSites.Add(passwordPolicy);

                    var analytics = new SettingsSite(Localization.DataAnalysis, "DataAnalysis", "Settings", Localization.UsageOfAnalyticsDb);
                    SettingsSites.Add(analytics);
                }

                var insiderPreview = new SettingsSite(Localization.InsiderPreview, "InsiderPreview", "Settings", Localization.TurnOnOffIP);
                SettingsSites.Add(insiderPreview);
            }

            // Settings managers share these two tiles with admins.
            if (isAdmin || isSettingsManager)
            {
                var subscriptions = new SettingsSite(Localization.EmailSubscriptions, "EmailSubscriptions", "Settings", Localization.ManageSubscription);
                SettingsSites.Add(subscriptions);

                var advanced = new SettingsSite(Localization.Advanced2, "Advanced", "Settings", Localization.TweakMimerexWithAdvancedSystemSettings);
                SettingsSites.Add(advanced);
            }

            var system = new SettingsSite(Localization.CheckSettings, "CheckSettings", "Settings", Localization.SearchForFailingInSystem);
            SettingsSites.Add(system);
        }
    }
}
