/*
 * Sends reminder e-mails for unsigned handover protocols. The public SendAsync checks the sender
 * and SMTP setup, reads the pending notifications and compares each one's next dates with a single
 * UTC instant. Each due recipient goes through the private SendAsync, which loads the rule's
 * localized template, fills it with Fill, queues the mail and adds a TransferConfirmAlert row. The
 * team list is fetched at most once per run and reused for every notification whose team alert is
 * due.
 */
using System.Net;
using Mimerex.API.AM.Model;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.AM.Service.Interfaces;
using Mimerex.API.Common.Exceptions;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using MailMessage = Rebex.Mail.MailMessage;

namespace Mimerex.API.AM.Service;

/// <summary>
/// Reminders about handover protocols sent for electronic signing and still unsigned: to the
/// receiving person, the handing-over technician and the person's manager once, to the team of
/// rule 4 again every RepeatTeamAlertAfterDays, each when its rule's days have passed (the dates
/// come from the repository's query). The texts are the e-mail templates of the rules, filled as
/// the web app's ElectronicHandoverService fills the first message.
/// </summary>
internal class HandoverProtocolNotificationService(
    IHandoverProtocolNotificationsRepository repository,
    IPropertyRepository propertyRepository,
    ILocalizationRepository localizationRepository,
    IMailQueueService mailQueueService,
    ISmtpService smtpService) : ServiceBase, IHandoverProtocolNotificationService
{
    // TransferConfirmAlertRule ids, as the repository's query reads them.
    private const int PersonRule = 2;
    private const int TechnicianRule = 3;
    private const int TeamRule = 4;
    private const int ManagerRule = 5;

    public TransferConfirmAlertConfig GetConfig()
    {
        Log.Trace("");
        return repository.GetConfig();
    }

    /// <summary>
    /// Returns the number of e-mails queued; 0 when sending mail is not configured. A missing
    /// sender address throws.
    /// </summary>
    public async Task<int> SendAsync(CancellationToken cancellationToken)
    {
        Log.Trace("");
        string sender = propertyRepository.MimerexStandardSenderAddress.Value;
        // The sender is checked before the SMTP setup, so a blank sender throws even where mail is
        // not configured.
        if (string.IsNullOrEmpty(sender))
        {
            throw new MissingSenderException("Cannot send notifications because message sender is not set.");
        }

        // Without SMTP setup the run returns 0 before reading any notification, so nothing is
        // queued or recorded.
        if (!smtpService.IsSendingEmailsConfigured())
        {
            return 0;
        }

        DateTime now = DateTime.UtcNow;
        int sent = 0;
        // Stays null until the first due team alert, so a run without one never asks for team
        // recipients.
        List<tPerson>? team = null;
        foreach (HandoverProtocolNotification notification in await repository.GetNotificationsToSend())
        {
            // Checked once per notification; mails queued earlier in the run stay queued when it
            // throws.
            cancellationToken.ThrowIfCancellationRequested();
            // The person, technician and manager checks are independent, so one notification can
            // yield several mails in one pass.
            if (IsDue(notification.AlertPersonNextDate, now))
                sent += await SendAsync(sender, notification, PersonRule, notification.PersonEmail, notification.PersonLocaleId, null);
            if (IsDue(notification.AlertTechnicianNextDate, now))
                sent += await SendAsync(sender, notification, TechnicianRule, notification.TechnicianEmail, notification.TechnicianLocaleId, null);
            if (IsDue(notification.AlertManagerNextDate, now))
                sent += await SendAsync(sender, notification, ManagerRule, notification.ManagerEmail, notification.ManagerLocaleId, notification.ManagerId);
            // A null AlertTeamAfterDays turns the team alert off even when a next date is set.
            if (notification.AlertTeamAfterDays != null && IsDue(notification.AlertTeamNextDate, now))
            {
                team ??= (await repository.GetTeamRecipients()).ToList();
                foreach (tPerson member in team)
                    sent += await SendAsync(sender, notification, TeamRule, member.sPersonEmail, member.iPersonLocaleId ?? 0, null);
            }
        }

        return sent;
    }

    /// <summary>
    /// A null date is never due, and a date equal to now is due: 10:00 against 10:00 gives true.
    /// </summary>
    private static bool IsDue(DateTime? nextDate, DateTime now) => nextDate != null && nextDate <= now;

    private async Task<int> SendAsync(string sender, HandoverProtocolNotification notification, int ruleId, string email, int localeId, int? personId)
    {
        // The rule's template is found by the rule's id.
        vEmailTemplateLoc template = localizationRepository.GetEmailTemplateByTransferRule((TransferConfirmAlertRule.RuleType)ruleId, localeId);
        // With a blank address or no template for the rule and locale, nothing is queued, no row
        // is added and 0 is returned.
        if (string.IsNullOrWhiteSpace(email) || template == null)
        {
            return 0;
        }

        // The subject is filled without encoding. In the body, template line breaks become <br />
        // before filling, so line breaks inside inserted values stay as they are, and those values
        // are HTML-encoded.
        var mail = new MailMessage
        {
            From = sender,
            To = email,
            Subject = Fill(template.LocalizedSubject ?? string.Empty, notification, s => s),
            BodyHtml = $"<!DOCTYPE html><html><head><style type=\"text/css\">{propertyRepository.HTMLHeader.Value}</style></head><body><table class=\"notification_border\"><tr><td class=\"base_font\">{Fill((template.LocalizedTextBody ?? string.Empty).Replace("\n", "<br />"), notification, WebUtility.HtmlEncode)}</td></tr></table></body></html>"
        };
        // The mail is queued before its row is added, and PersonId is set only for the manager
        // rule.
        mailQueueService.Queue(mail, Common.Email.MailQueuePriority.Standard);
        await repository.AddAsync(new TransferConfirmAlert { DocumentId = notification.Id, RuleId = ruleId, PersonId = personId, SentDate = DateTime.UtcNow });
        return 1;
    }

    private string Fill(string template, HandoverProtocolNotification notification, Func<string, string> encode)
    {
        // Appended to the WebAppUrl setting as it stands, so a trailing slash there gives a double
        // slash. The link goes in without encode, in the subject too.
        string myDocuments = $"{propertyRepository.WebAppUrl.Value}/MyDocuments";
        // The replaces run in sequence, so an inserted value that holds a later placeholder is
        // filled too, when its text survives encoding. Null day counts show as 0, and the date
        // uses the current culture's short format.
        return template
            .Replace(TemplateExtensions.Wrap("MyDocumentsURL"), $"<a href=\"{myDocuments}\">{myDocuments}</a>")
            .Replace(TemplateExtensions.Wrap("TeamAlertDays"), (notification.AlertTeamAfterDays ?? 0).ToString())
            .Replace(TemplateExtensions.Wrap("FromPersonName"), encode(notification.TechnicianName ?? string.Empty))
            .Replace(TemplateExtensions.Wrap("ToPersonName"), encode(notification.PersonName ?? string.Empty))
            .Replace(TemplateExtensions.Wrap("Date"), notification.IssuedDate.ToShortDateString())
            .Replace(TemplateExtensions.Wrap("FromAlertDays"), (notification.AlertTechnicianAfterDays ?? 0).ToString())
            .Replace(TemplateExtensions.Wrap("ToAlertDays"), (notification.AlertPersonAfterDays ?? 0).ToString())
            .Replace(TemplateExtensions.Wrap("Text"), encode(notification.Note ?? string.Empty))
            .Replace(TemplateExtensions.Wrap("TransferNumber"), encode(notification.IdNumber ?? string.Empty));
    }
}
