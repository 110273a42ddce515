/*
 * Sends software asset management alert emails. SendAsync checks module activation, the sender
 * address and the SMTP setup, then loads the pending alert rows. It walks the rows in order and
 * merges consecutive rows that share both the recipient list and the alert rule into one group.
 * Each group becomes one queued email whose body holds a table of the group's computer and product
 * rows, and every row of the group is saved as a sent alert. EvaluateTemplate fills the subject
 * and body placeholders from the group's first row and from configuration properties.
 */
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.Global;
using Rebex.Mail;
using Rebex.Mime.Headers;
using System.Net;
using System.Text;

namespace Mimerex.API.AM.Service;

internal class SamAlertsService : ServiceBase, ISamAlertsService
{
    private readonly IPropertyRepository propertyRepository;
    private readonly ISamAlertsRepository samAlertsRepository;
    private readonly ILocalizationRepository localizationRepository;
    private readonly IMailQueueService mailQueueService;
    private readonly IActivationKeyService activationKeyService;
    private readonly ISmtpService smtpService;
    public SamAlertsService(
        IPropertyRepository propertyRepository,
        ISamAlertsRepository samAlertsRepository,
        ILocalizationRepository localizationRepository,
        IMailQueueService mailQueueService,
        IActivationKeyService activationKeyService,
        ISmtpService smtpService
        )
    {
        this.propertyRepository = propertyRepository;
        this.samAlertsRepository = samAlertsRepository;
        this.localizationRepository = localizationRepository;
        this.mailQueueService = mailQueueService;
        this.activationKeyService = activationKeyService;
        this.smtpService = smtpService;
    }

    /// <summary>
    /// Returns the number of emails queued, not the number of rows; it returns 0 when the module is
    /// inactive, SMTP is not configured or nothing is pending, but throws when no sender address is
    /// set.
    /// </summary>
    public async Task<int> SendAsync(CancellationToken cancellationToken)
    {
        int sentAlertCount = 0;

        if (!activationKeyService.IsModuleActivated((int)ModuleInfo.ModuleId.SoftwareAssetManagement))
        {
            return sentAlertCount;
        }

        if (string.IsNullOrEmpty(propertyRepository.MimerexStandardSenderAddress.Value))
        {
            throw new MissingSenderException("Cannot send notifications because message sender is not set.");
        }

        if (!smtpService.IsSendingEmailsConfigured())
        {
            return sentAlertCount;
        }

        var alertsToSend = await samAlertsRepository.GetAlertsToSend();
        if (!alertsToSend.Any())
        {
            return sentAlertCount;
        }

        // Loop state: i is the next row index, alertSequenceNum is the rule id of the open group
        // (0 means no group is open), lastRecipients is that group's recipient key, and
        // alertToSend is its first row.
        int i = 0;
        int alertSequenceNum = 0;
        string lastRecipients = string.Empty;
        SamAlert alertToSend = null;

        List<SamAlert> computerProductList = new List<SamAlert>();

        while (true)
        {
            string alertRecipients = string.Empty;
            int samAlertRuleId = 0;

            // Past the last row, item is null and samAlertRuleId stays 0; this cannot match an
            // open group, so the final group is flushed on that pass.
            var item = alertsToSend.ElementAtOrDefault(i);
            if (item != null)
            {
                List<string> samAlertRecipientEmails = new List<string>()
                    {
                        item.PersonEmail,
                        item.SuperiorEmail,
                        item.RolePersonEmail
                    };

                // The merged recipient string is the grouping key, so rows join a group only when
                // their recipients come out in the same order.
                alertRecipients = GetDistinctRecipients(samAlertRecipientEmails);
                samAlertRuleId = item.SamAlertRuleId;
            }

            // Processing block when sequence reaches its end
            if (samAlertRuleId == 0 && alertSequenceNum == 0)
            {
                break;
            }

            if (alertSequenceNum == 0)
            {
                lastRecipients = alertRecipients;
                alertSequenceNum = samAlertRuleId;
                alertToSend = item;
            }

            // On a match the row joins the group and the index advances; on a mismatch the index
            // stays, so the same row is read again and opens the next group.
            if (lastRecipients == alertRecipients && alertSequenceNum == samAlertRuleId)
            {
                computerProductList.Add(item);
                i++;
            }
            else
            {
                // One alert to one or multiple recipients or (one to multiple alerts and multiple recipients)
                MailMessage mailMessage = new MailMessage();

                // Getting template for required localization
                Common.Model.Database.tEmailTemplate template = localizationRepository.GetEmailTemplateBySamAlertRule(alertSequenceNum);

                mailMessage.From = propertyRepository.MimerexStandardSenderAddress.Value;
                mailMessage.To = lastRecipients;
                mailMessage.Subject = EvaluateTemplate(template.mSubject, alertToSend);
                // The subject and the body text use the group's first row; only the table lists
                // every row of the group.
                mailMessage.BodyHtml = BuildMessageBody(template.mTextBody, alertToSend, computerProductList);
                mailQueueService.Queue(mailMessage, Common.Email.MailQueuePriority.Standard);

                // Inserting sent records into samAlerts table
                SaveAlerts(lastRecipients, alertToSend, computerProductList);
                // The group is reset after it is flushed, so the next pass starts a new group with
                // the current row.
                computerProductList.Clear();
                alertSequenceNum = 0;
                lastRecipients = string.Empty;

                sentAlertCount++;
            }
        }

        return sentAlertCount;
    }

    /// <summary>
    /// Writes one record per row. All records share the recipient string, the first row's AlertNum
    /// as SequenceNum and a UTC send time.
    /// </summary>
    private void SaveAlerts(string lastRecipients, SamAlert alertToSend, List<SamAlert> computerProductList)
    {
        foreach (SamAlert computerProduct in computerProductList)
        {
            samAlertsRepository.Insert(new Common.Model.Database.SamAlert()
            {
                ProductId = computerProduct.ProductId,
                ComputerId = computerProduct.ComputerId,
                SentDate = DateTime.UtcNow,
                SamAlertRuleId = computerProduct.SamAlertRuleId,
                SequenceNum = alertToSend.AlertNum,
                Recipients = lastRecipients
            });
        }
    }

    private string BuildMessageBody(string template, SamAlert alertToSend, List<SamAlert> computerProductList)
    {
        template = EvaluateTemplate(template, alertToSend);
        // Placeholders are evaluated first, then the table is inserted, and newlines become <br />
        // last; the generated table contains no newlines, so this step changes only the template
        // text.
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.ComputerProductTable)), CreateComputerProductTable(computerProductList));
        template = template.Replace("\n", "<br />");
        // The HTMLHeader property is placed in the style block, so its value is used as the
        // email's CSS.
        return $@"<!DOCTYPE html><html><head><style type=""text/css"">{propertyRepository.HTMLHeader.Value}</style></head><body><table class=""notification_border""><tr><td class=""base_font"">{template}</td></tr></table></body></html>";
    }

    private string? CreateComputerProductTable(List<SamAlert> computerProductList)
    {
        // This is checked once per table, so the optional column appears in the header and in
        // every row, or in none of them.
        bool showAlternativeAppSoftware = samAlertsRepository.ExistsAnyAlternativeApprovedSoftware();

        string headerCell = @"<td class=""ticket_table_header samalert_table_header_title_font"">{0}</td>";
        string cell = @"<td class=""samalert_table_cell ticket_table_header_title_font"">{0}</td>";

        StringBuilder sb = new StringBuilder("<br><table class=\"ticket_table_body ticket_table_font\"><thead class=\"ticket_table_header ticket_table_header_title_font\">");

        sb.Append("<tr class=\"ticket_table_font\">");
        sb.Append(string.Format(headerCell, Localization.Computer));
        sb.Append(string.Format(headerCell, Localization.SoftwareName));
        if (showAlternativeAppSoftware)
        {
            sb.Append(string.Format(headerCell, Localization.AlternativeApprovedSoftware));
        }
        sb.Append(string.Format(headerCell, Localization.PersonResponsibleForSoftware));
        sb.Append(string.Format(headerCell, Localization.User));
        sb.Append("</tr></thead><tbody>");

        foreach (SamAlert alert in computerProductList)
        {
            sb.Append("<tr class=\"ticket_table_font\">");
            sb.Append(string.Format(cell, HtmlText(alert.Computer)));
            sb.Append(string.Format(cell, HtmlText(alert.Product)));
            if (showAlternativeAppSoftware)
            {
                sb.Append(string.Format(cell, HtmlText(alert.AlternateApprovedProduct)));
            }
            sb.Append(string.Format(cell, HtmlText(alert.SwManager)));
            sb.Append(string.Format(cell, HtmlText(alert.User)));
            sb.Append("</tr>");
        }

        sb.Append("</tbody></table>");

        return sb.ToString();
    }

    private static string? HtmlText(object? value)
    {
        // Values are HTML-encoded; a null value becomes null, which string.Format renders as an
        // empty cell.
        return WebUtility.HtmlEncode(value?.ToString());
    }

    private string EvaluateTemplate(string template, SamAlert alertToSend)
    {
        string timeZoneId = propertyRepository.DefaultTimeZone.Value;
        // Alert dates are stored in UTC and converted with the configured default time zone id
        // before formatting.
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.Alert1SentDate)), alertToSend.A1SentDate.ConvertUtcDateToLocal(timeZoneId).ToString());
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.Alert2SentDate)), alertToSend.A2SentDate.ConvertUtcDateToLocal(timeZoneId).ToString());
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.Alert3SentDate)), alertToSend.A3SentDate.ConvertUtcDateToLocal(timeZoneId).ToString());

        string url = propertyRepository.WebAppUrl.Value + "/MyAsset";
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.MyAssetURL)), $"<a href=\"{url}\">{url}</a>");

        // The detect period is read from the repository's config on each evaluation, that is, once
        // for the subject and once for the body.
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.DetectPeriod)), samAlertsRepository.GetConfig().CheckingDetectPeriod.ToString());
        // The manager placeholders receive the email addresses (PersonEmail and SuperiorEmail),
        // not names.
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.ComputerSwManager)), alertToSend.PersonEmail);
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.ComputerSwManagersManager)), alertToSend.SuperiorEmail);
        template = template.Replace(TemplateExtensions.Wrap(nameof(SD.NotificationProperties.AlertNo)), alertToSend.AlertNum.ToString());
        return template;
    }

    private string GetDistinctRecipients(List<string> recipients)
    {
        // Each input may itself be a ';'-separated list, so the three are joined and split again
        // before duplicates are removed; e.g. "p;q", "p" and "r" give "p; q; r". The comparison is
        // exact, so case or spacing differences count as distinct entries.
        var distinctReceipts = string.Join(";", recipients).Split(';').Distinct();
        return string.Join("; ", distinctReceipts);
    }

    public Common.Model.Database.SamAlertConfig GetConfig()
    {
        Log.Trace("");
        return samAlertsRepository.GetConfig();
    }

    public bool IsActivated()
    {
        Log.Trace("");
        // Alerts count as active only when the alert setting is on and the module is activated.
        return samAlertsRepository.IsActivated() && activationKeyService.IsModuleActivated(ModuleInfo.ModuleId.SoftwareAssetManagement);
    }
}
