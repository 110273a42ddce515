/*
 * Emails members of the administrator and settings-manager system roles a localized alert that
 * links to the check-settings page, and exposes two counts taken from the check-settings
 * repository. SendAlert stops early when SMTP sending is not configured, or when the standard
 * sender address is empty or cannot be parsed. Otherwise it builds and sends one message for each
 * role member whose address parses. The count methods pass their optional timeout straight
 * through.
 */
using static Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Microsoft.Extensions.DependencyInjection;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System.Text;

namespace Mimerex.API.Common.Service
{
    [ServiceImplementation(typeof(ICheckSettingsService))]
    internal class CheckSettingsService : ServiceBase, ICheckSettingsService
    {
        #region Properties

        /// <summary>
        /// All of these except checkSettingsRepository serve SendAlert; checkSettingsRepository
        /// backs the two count methods.
        /// </summary>
        private readonly ISmtpService smtpService;

        private readonly IPropertyRepository propertyRepository;

        private readonly IRoleRepository roleRepository;

        private readonly INotificationHelperService notificationHelperService;

        private readonly ITenantLogService tenantLogService;

        private readonly ICheckSettingsRepository checkSettingsRepository;

        #endregion Properties

        public CheckSettingsService(
            ISmtpService smtpService,
            IPropertyRepository propertyRepository,
            IRoleRepository roleRepository,
            INotificationHelperService notificationHelperService,
            ITenantLogService tenantLogService,
            ICheckSettingsRepository checkSettingsRepository
            )
        {
            this.smtpService = smtpService;
            this.propertyRepository = propertyRepository;
            this.roleRepository = roleRepository;
            this.notificationHelperService = notificationHelperService;
            this.tenantLogService = tenantLogService;
            this.checkSettingsRepository = checkSettingsRepository;
        }

        #region Public Methods

        public void SendAlert()
        {
            Log.Trace("");

            // Without an SMTP configuration the method returns without logging anything.
            if (!smtpService.IsSendingEmailsConfigured())
                return;

            string senderEmailString = propertyRepository.MimerexStandardSenderAddress.Value;

            if (string.IsNullOrEmpty(senderEmailString))
                return;

            // An unparseable sender is the only early exit that is logged, and it goes to the
            // tenant's diagnostics log.
            var senderEmail = notificationHelperService.TryMailAddress(senderEmailString);

            if (senderEmail == null)
            {
                tenantLogService.GetDiagnosticsLogger().Error("SendAlert – sender email address is invalid: " + senderEmailString + ".");
                return;
            }

            var head = notificationHelperService.GetClearHtmlHead();
            var htmlEnd = notificationHelperService.GetHtmlEnd();

            // Members of the Administrators and SettingsManager system roles are fetched in a
            // single call.
            var people = roleRepository.GetAllMembersInSystemRoles(BehaviorId.Administrators, BehaviorId.SettingsManager);

            foreach (var person in people)
            {
                // Members whose address cannot be parsed are skipped without logging.
                var to = notificationHelperService.TryMailAddress(person.PersonEmail, person.sPerson);

                if (to == null)
                    continue;

                var message = new MailMessage();
                message.Headers.Add("Auto-Submitted", "auto-generated");
                message.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");
                message.From = senderEmail;
                message.To.Add(to);

                // The subject and body are resolved while the thread language is switched to the
                // person's locale, and the using block restores it afterwards, so each recipient
                // gets text in their own language.
                using (LanguageUtil.ChangeThreadLanguageTemporarily(notificationHelperService.GetCultureInfo(person?.iPersonLocaleId)))
                {
                    message.Subject = Localization.SendCheckSettingsAlertSubject;

                    // Capacity is sized to the fixed head and end plus 128 characters for the
                    // paragraph.
                    var htmlSb = new StringBuilder(head.Length + htmlEnd.Length + 128);
                    // The localized template receives the web app URL with
                    // "/Settings/CheckSettings" appended as its format argument.
                    htmlSb.Append(head)
                        .Append("<p>")
                        .AppendFormat(Localization.SendCheckSettingsAlertMessage, propertyRepository.WebAppUrl.Value + "/Settings/CheckSettings")
                        .Append("</p>")
                        .Append(htmlEnd);

                    message.BodyHtml = htmlSb.ToString();

                    notificationHelperService.SendEmail(message);
                }
            }
        }

        /// <summary>
        /// Delegates to the repository, passing a null timeout through unchanged;
        /// GetOtherObjectsCount works the same way.
        /// </summary>
        public int GetComputersCount(TimeSpan? timeout = null)
        {
            Log.Trace("{Timeout}", timeout);
            return checkSettingsRepository.GetComputersCount(timeout);
        }

        public int GetOtherObjectsCount(TimeSpan? timeout = null)
        {
            Log.Trace("{Timeout}", timeout);
            return checkSettingsRepository.GetOtherObjectsCount(timeout);
        }

        #endregion Public Methods
    }
}
