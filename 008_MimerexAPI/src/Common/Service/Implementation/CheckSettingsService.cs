/*
 * Emails an alert linking to the check-settings page to every member of the Administrators and
 * SettingsManager system roles, each in their own language. It also forwards computer and
 * other-object counts from the repository with an optional timeout. SendAlert quietly does nothing
 * when email sending is not configured or no standard sender address is set. An invalid sender is
 * reported to the tenant diagnostics log. Recipients whose address cannot be parsed are skipped.
 */
using Mimerex.API.Common.Model.Database.RoleBehavior;
using Mimerex.API.Common.Repository;
using Mimerex.API.Resources;
using Mimerex.API.SD.Service;
using Mimerex.API.Utils;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System.Text;

namespace Mimerex.API.Common.Service.Implementation;

internal class CheckSettingsService : ServiceBase, ICheckSettingsService
{
    private readonly ISmtpService smtpService;
    private readonly IPropertyRepository propertyRepository;
    private readonly IRoleRepository roleRepository;
    private readonly INotificationHelperService notificationHelperService;
    private readonly ITenantLogService tenantLogService;
    private readonly ICheckSettingsRepository checkSettingsRepository;

    public CheckSettingsService(ISmtpService smtpService, IPropertyRepository propertyRepository, IRoleRepository roleRepository, INotificationHelperService notificationHelperService, ITenantLogService tenantLogService, ICheckSettingsRepository checkSettingsRepository)
    {
        this.smtpService = smtpService;
        this.propertyRepository = propertyRepository;
        this.roleRepository = roleRepository;
        this.notificationHelperService = notificationHelperService;
        this.tenantLogService = tenantLogService;
        this.checkSettingsRepository = checkSettingsRepository;
    }

    public void SendAlert()
    {
        Log.Trace();

        if (!smtpService.IsSendingEmailsConfigured())
            return;

        var senderEmail = propertyRepository.MimerexStandardSenderAddress.Value;
        if (string.IsNullOrEmpty(senderEmail))
            return;

        // TryMailAddress returns null for an address it cannot parse. That stops the whole alert
        // here, whereas in the loop it only skips one recipient.
        MailAddress senderAddress = notificationHelperService.TryMailAddress(senderEmail);
        if (senderAddress == null)
        {
            tenantLogService.GetDiagnosticsLogger().Error("SendAlert – sender email address is invalid: " + senderEmail + ".");
            return;
        }

        string layoutHtmlHead = notificationHelperService.GetClearHtmlHead();
        string layoutHtmlEnd = notificationHelperService.GetHtmlEnd();

        //administrators and settings managers
        var toPersons = roleRepository.GetAllMembersInSystemRoles([BehaviorId.Administrators, BehaviorId.SettingsManager]);
        // A separate message is built and sent for each recipient, so every subject and body uses
        // that person's own locale.
        foreach (var toPerson in toPersons)
        {
            MailAddress toPersonAddress = notificationHelperService.TryMailAddress(toPerson.PersonEmail, toPerson.sPerson);
            if (toPersonAddress != null)
            {
                var msg = new MailMessage();
                // Both headers mark the mail as machine-generated, the standard Auto-Submitted
                // header and a product-specific copy.
                msg.Headers.Add("Auto-Submitted", "auto-generated");
                msg.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");
                msg.From = senderAddress;
                msg.To.Add(toPersonAddress);

                // The thread culture changes only inside this block, so the localized subject and
                // message format are resolved in the recipient's language. The previous culture is
                // restored on dispose.
                using (LanguageUtil.ChangeThreadLanguageTemporarily(notificationHelperService.GetCultureInfo(toPerson?.iPersonLocaleId)))
                {
                    msg.Subject = Localization.SendCheckSettingsAlertSubject;
                    // The initial capacity is the layout length plus 128 characters for the
                    // paragraph, to avoid most reallocations.
                    StringBuilder bodyHtml = new(layoutHtmlHead.Length + layoutHtmlEnd.Length + 128);
                    bodyHtml.Append(layoutHtmlHead).
                        Append("<p>").
                        AppendFormat(Localization.SendCheckSettingsAlertMessage, propertyRepository.WebAppUrl.Value + "/Settings/CheckSettings").
                        Append("</p>").
                        Append(layoutHtmlEnd);
                    msg.BodyHtml = bodyHtml.ToString();

                    notificationHelperService.SendEmail(msg);
                }
            }
        }
    }

    /// <summary>
    /// The timeout is passed unchanged to the repository, and null leaves the choice of timeout to
    /// it.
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
}
