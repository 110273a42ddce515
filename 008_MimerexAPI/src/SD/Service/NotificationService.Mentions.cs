/*
 * Sends mention notifications for an act on a ticket. Teams is notified first. If email sending is
 * configured, each eligible mentioned person then gets a localized email with a plain-text and an
 * HTML body. Finally a system-wide mention usage counter is raised. A missing ticket, section or
 * act ends the call early.
 */
using static Mimerex.API.Common.Email;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.Utils;
using Mimerex.Global;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using System.Text.RegularExpressions;

namespace Mimerex.API.SD.Service;

public partial class NotificationService : ServiceBase, INotificationService
{
    /// <summary>
    /// Matches a span whose class attribute is exactly mimerex-mention and captures its text
    /// content in the group text; the content cannot contain a tag, so a span with nested markup
    /// does not match.
    /// </summary>
    private static readonly Regex MimerexMentionRegex = new(
        "<span\\s[^>]*class\\s*=\\s*\"mimerex-mention\"[^>]*>(?<text>[^<]+)</span>",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);

    /// <summary>
    /// Captures the quoted value of a data-mention-email attribute in the group email,
    /// case-insensitively and with spaces allowed around the equals sign.
    /// </summary>
    private static readonly Regex DataMentionEmailRegex = new(
        "data-mention-email\\s*=\\s*\"(?<email>[^\"]+)\"",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Notifies mentioned users. Sends Teams notification first, then email fallback if enabled.
    /// </summary>
    public void NotifyOnMention(int ticketId, int actId, IEnumerable<int> mentionedPersonIds,
        string authorName, MentionContext context)
    {
        Log.Trace("{TicketId} {ActId} {MentionedPersonIds} {Context}", ticketId, actId, mentionedPersonIds, context);

        // A null or empty list ends the call before any lookup, so neither Teams nor email is
        // notified and the counter stays unchanged.
        if (mentionedPersonIds == null || !mentionedPersonIds.Any())
            return;

        if (propertyRepository.Mentions_Disable.Value)
        {
            return;
        }

        // The ticket is needed by the Teams call below, so a missing ticket skips both channels.
        var ticket = ticketRepository.GetById(ticketId);
        if (ticket == null) return;

        // 1. Teams first (in active context)
        teamsNotificationService.NotifyOnMention(ticket, mentionedPersonIds, context, actId, authorName);

        // 2. Email fallback only if enabled
        if (!smtpService.IsSendingEmailsConfigured(null))
        {
            // Without email configuration the call ends here, after Teams, so the usage counter at
            // the end is not updated.
            return;
        }

        var ticketSection = sectionRepository.GetById(ticket.liHdTicketHdSectionId);
        if (ticketSection == null) return;

        var act = actRepository.GetById(actId);
        if (act == null) return;

        var linkToTicket = propertyRepository.WebAppUrl.Value + "/Ticket/" + ticketId;
        var actHtml = act.ActHtml;
        var actText = StringLib.StripHtml(actHtml ?? string.Empty, "----Original message----");

        foreach (var personId in mentionedPersonIds)
        {
            var mentionedPerson = personRepository.GetById(personId);
            // People without an email address or with a disabled account are skipped silently.
            if (mentionedPerson == null || string.IsNullOrEmpty(mentionedPerson.sPersonEmail) || mentionedPerson.bPersonAccountDisabled)
                continue;

            // Only an explicit stored 0 opts out; a missing profile value yields null, which is
            // not 0, so the email is still sent.
            if (profileValueService.Get(mentionedPerson.iPersonId, "Software\\ALC\\Service Desk\\SendNotificationByEmail", false)?.IntValue == 0)
                continue;

            // The thread switches to the recipient's locale so the Localization strings below come
            // out in their language; disposing the scope, also on continue, switches it back.
            using (LanguageUtil.ChangeThreadLanguageTemporarily(helper.GetCultureInfo(mentionedPerson.iPersonLocaleId)))
            {
                var mailMessage = new MailMessage();

                if (helper.TryMailAddress(ticketSection.sHdSectionEmail) is { } fromAddress)
                    mailMessage.From = fromAddress;

                // An address that TryMailAddress cannot build skips this person, while a missing
                // From address does not.
                if (helper.TryMailAddress(mentionedPerson.sPersonEmail, mentionedPerson.sPerson) is { } toAddress)
                    mailMessage.To.Add(toAddress);
                else
                    continue;

                mailMessage.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                var allAttachments = new List<Common.Model.Attachment>();

                var alertText = MentionAlertHelper.GetMentionAlertText(context, authorName);
                var mentionText = alertText;
                // The heading resource carries line breaks meant for HTML; they are stripped so
                // the plain-text body gets a single-line heading.
                mentionText += "\n\n" + Localization.BrBrMessageColonBrBrBr.Replace("\n", "").Replace("\r", "").Trim();
                mentionText += "\n" + actText;
                mentionText += "\n\n" + string.Format(Localization.MentionedInTicketRelatesTo, ticket.sHdTicketMessageTag + " " + ticket.sHdTicket) + "\n" + linkToTicket;

                var mentionHtml = helper.GetClearHtmlHead();
                mentionHtml += helper.GetHtmlFriendly(alertText);
                mentionHtml += @"<span class=""title_font"">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBrBrBr) + @"</span>";
                // allAttachments is passed by reference so pictures gathered here reach
                // EncodeEmbeddedPictures and AddContentToEmail.
                mentionHtml = helper.InsertHtmlIncludingPictures(mentionHtml, actHtml, actText, actId, ref allAttachments, true);
                mentionHtml += "<br /><hr noshade class=\"quoted_message_line\">";
                mentionHtml += @"<span class=""base_font"">" + string.Format(Localization.MentionedInTicketRelatesTo, StringLib.CreateHtmlLink(linkToTicket, ticket.sHdTicketMessageTag + " " + ticket.sHdTicket)) + @"</span>";
                mentionHtml += helper.GetHtmlEnd();
                // Runs after all parts are joined, so any CRLF from the act or the resources
                // becomes a visible HTML line break.
                mentionHtml = mentionHtml.Replace("\r\n", "<br />");
                mentionHtml = helper.EncodeEmbeddedPictures(ref mentionHtml, ref allAttachments);

                // Convert mention HTML to Outlook-compatible format
                mentionHtml = ConvertMimerexMentionsToOutlook(mentionHtml);

                helper.AddContentToEmail(ref mailMessage, mentionText, mentionHtml, allAttachments);
                helper.SetAttachments(mailMessage, actId);
                helper.AddXMimerexMessageIdHeader(ref mailMessage);
                mailMessage.Headers.Add("Auto-Submitted", "auto-generated");
                mailMessage.Headers.Add("X-Mimerex-Auto-Submitted", "auto-generated");
                helper.SendEmail(mailMessage);
            }
        }

        var systemId = personRepository.GetSystem().iPersonId;
        var usedMentionsCount = profileValueService.Get(systemId, "UserMentionsUsed", false)?.IntValue ?? 0;
        // Adds the count of every id passed in, skipped ones included; for example 3 ids, one
        // skipped, and a stored 10 give 13.
        var newMentionsCount = usedMentionsCount + mentionedPersonIds.Count();
        profileValueService.InsertOrUpdate(systemId, "UserMentionsUsed", stringValue: null, intValue: newMentionsCount, false);
    }
}
