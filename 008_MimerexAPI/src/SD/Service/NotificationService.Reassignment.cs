/*
 * Sends email notifications when a service desk ticket changes hands: between solver people,
 * solver groups and the operator queue, or into another section. Each public method loads the act
 * and its ticket, throwing if either is missing. It then forwards the event to the Teams
 * notification service, and stops when SMTP sending is not configured. Recipients come from
 * repository and ticket-service queries filtered by SQL flag fragments, and message bodies are
 * built inside a temporary thread culture so localized strings and date formats suit the reader.
 * For the new-solver and section-change mails, a tenant template is tried first through
 * ComposeCustomNotification, and the built-in plain-text and HTML bodies are assembled only when
 * it returns false.
 */
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.Global;
using Dapper;
using HiQPdf;
using HtmlAgilityPack;
using Rebex.Mail;
using MailMessage = Rebex.Mail.MailMessage;
using Rebex.Mime.Headers;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Net.Http.Headers;

namespace Mimerex.API.SD.Service
{
    public partial class NotificationService : ServiceBase, INotificationService
    {
        /// <summary>
        /// Handles a change of solver person and/or solver group on the act's ticket, where an id
        /// of 0 means none. It can send two separate emails: one to the previous solver person or
        /// previous group members, and one to the new solvers or operators. actingPersonId defaults
        /// to the act's author and is filtered out of both recipient lists.
        /// </summary>
        public void NotifyOnTicketPassed(int actId, int oldSolverPersonId, int newSolverPersonId, int oldSolverGroupId, int newSolverGroupId, string message, string htmlMessage, int? actingPersonId = null)
        {
            Log.Trace("{ActId} {OldSolverPersonId} {NewSolverPersonId} {OldSolverGroupId} {NewSolverGroupId} {Message}", actId, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId, message);

            // Both lookups throw ArgumentException, so callers must pass an existing act whose
            // ticket exists.
            var act = actRepository.GetById(actId) ?? throw new System.ArgumentException(Localization.ActDoesNotExist, nameof(actId));
            var ticket = ticketRepository.GetById(act.liActHdTicketId) ?? throw new System.ArgumentException(Localization.TicketDoesNotExist);

            // Teams is notified before either early return, so it fires even when nothing changed
            // or email is off.
            teamsNotificationService.NotifyOnTicketPassed(act, ticket, oldSolverPersonId, newSolverPersonId, oldSolverGroupId, newSolverGroupId, actingPersonId);

            // Keeping the same person and group sends no email; for example person 5 and group 3
            // passed to person 5 and group 3 returns here.
            if ((oldSolverPersonId == newSolverPersonId && oldSolverGroupId == newSolverGroupId) || !smtpService.IsSendingEmailsConfigured())
                return;

            var ticketId = ticket.iHdTicketId;
            var sectionId = ticket.liHdTicketHdSectionId;
            var section = sectionRepository.GetById(sectionId);
            var documents = helper.GetActDocuments(actId);
            var newSolvers = new List<tPerson>();
            var oldSolvers = new List<tPerson>();
            // "had" flags mean an old id was positive; "hasNew" flags also require the id to
            // differ from the old one, so keeping the same person while changing the group gives
            // hasNewSolverPerson false. toOperator means both new ids are 0, i.e. the ticket goes
            // back to the operator queue.
            bool hadSolverPerson = oldSolverPersonId > 0;
            bool hasNewSolverPerson = newSolverPersonId > 0 && oldSolverPersonId != newSolverPersonId;
            bool hadSolverGroup = oldSolverGroupId > 0;
            bool hasNewSolverGroup = newSolverGroupId > 0 && oldSolverGroupId != newSolverGroupId;
            bool toOperator = ((newSolverPersonId == 0) && (newSolverGroupId == 0));
            // The passed filter is used when a person or group was newly set, and the
            // returned-to-operators filter when the ticket goes back to operators; otherwise the
            // list stays empty and no new-solver mail is sent.
            if (hasNewSolverPerson || hasNewSolverGroup) 
                newSolvers = ticketService.GetTicketSolverOrOperators(@"bHdSectionPersonNotifySolverOnHdTicketPassed = 1", actId, false).ToList();
            else if (toOperator)
                newSolvers = ticketService.GetTicketSolverOrOperators(@"bNotifySolverOnHdTicketReturnedToOperators = 1", actId, false).ToList();

            // Null when there was no previous person; it is dereferenced only on paths guarded by
            // hadSolverPerson.
            var oldSolver = hadSolverPerson ? personRepository.GetById(oldSolverPersonId) : null;

            // Used only by the built-in new-solver body, to quote the requester's last message.
            var lastClosedAct = actRepository.GetLastProcessFromRequester(ticketId);

            // The act author becomes the acting person when none is passed; an act without an
            // author gives 0.
            actingPersonId ??= act.liActFromPersonId.GetValueOrDefault();
            var sectionAddress = helper.TryMailAddress(section.sHdSectionEmail);

            // Members of the previous group are collected only when the group actually changed.
            if (hadSolverGroup && oldSolverGroupId != newSolverGroupId)
                oldSolvers = roleRepository.GetMembersWithPassedNotificationEnabled(oldSolverGroupId, sectionId).ToList();

            // kvůli pokusu o duplicitu emailu
            newSolvers = newSolvers.Where(p => p.iPersonId != actingPersonId).ToList();
            // Old group members also drop the new solver person, so that person gets only the
            // new-solver mail.
            oldSolvers = oldSolvers.Where(p => p.iPersonId != actingPersonId && p.iPersonId != newSolverPersonId).ToList();

            MailMessage? mail = null;
            bool hasNewSolverPersonNotificationEnabled = true;
            bool hasOldSolverPersonNotificationEnabled = true;
            bool sendNoteOrGroupChangeEmailToPreviousSolver = false;
            bool sendChangeEmailToNewOperator = false;

            // With no settings row, both previous-solver flags end up false and the previous
            // person is not mailed.
            var notificationSettings = sectionRepository.GetFirstNotificationSettings(sectionId);
            
            hasNewSolverPersonNotificationEnabled = notificationSettings?.bHdSectionPersonNotifySolverOnHdTicketPassed ?? false;
            // This setting is numeric, so any positive value enables it.
            hasOldSolverPersonNotificationEnabled = (notificationSettings?.bNotifySolverOnHdTicketReturnedToOperators ?? 0) > 0;

            // The previous person is mailed when the person changed, they did not make the change
            // themselves, and the matching section setting is on: the passed setting for a new
            // person, or the returned setting when the new person id is 0. Example: old 5, new 7,
            // acting 9 with the passed setting on gives true; acting 5 gives false.
            sendNoteOrGroupChangeEmailToPreviousSolver = hadSolverPerson
                && oldSolverPersonId != newSolverPersonId
                && oldSolverPersonId != actingPersonId
                && ((hasNewSolverPerson && hasNewSolverPersonNotificationEnabled) || (newSolverPersonId == 0 && hasOldSolverPersonNotificationEnabled));

            // Previous group members are mailed only when there was no previous person; oldSolvers
            // can be non-empty only after a group change, so this also requires one.
            sendChangeEmailToNewOperator = hadSolverGroup && !hadSolverPerson && oldSolvers.Any();

            // The first mail goes to either the previous person or the previous group members, not
            // both, because the person branch is checked first.
            if (sendNoteOrGroupChangeEmailToPreviousSolver || sendChangeEmailToNewOperator)
            {
                CultureInfo culture;
                string timeZone;

                // Formatting follows the previous person's locale and time zone when writing to
                // that person, otherwise the section defaults.
                if (sendNoteOrGroupChangeEmailToPreviousSolver)
                {
                    culture = helper.GetCultureInfo(oldSolver.iPersonLocaleId);
                    timeZone = personService.GetTimeZoneWithFallback(oldSolver);
                }
                else
                {
                    culture = helper.GetCultureInfo(section.DefaultLanguageId);
                    timeZone = sectionService.GetTimeZoneWithFallback(section);
                }

                // Localization strings read inside this using block resolve in the chosen culture.
                using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                {
                    mail = new MailMessage();

                    var recepients = ticketRepository.GetMainSolvers(ticket.iHdTicketId, @"bHdSectionPersonNotifySolverOnHdTicketPassed = 1", false).ToList();
                    // dummy stays true in the previous-person branch, so the ticket tables below
                    // receive false as their last argument; in the group branch GetRecipients sets
                    // it.
                    bool dummy = true;
                    if (sectionAddress != null)
                    {
                        mail.From = sectionAddress;
                    }


                    if (sendNoteOrGroupChangeEmailToPreviousSolver)
                    {
                        // A missing profile value yields -1, which counts as enabled; only an
                        // explicit 0 opts the person out.
                        var profileSendNotificationByEmail = profileValueService.Get(oldSolver.iPersonId, @"Software\RALLAREX\Service Desk\SendNotificationByEmail", false)?.IntValue ?? -1;

                        // Removed, hidden or disabled accounts are skipped, and an address that
                        // TryMailAddress rejects adds no recipient.
                        if (!oldSolver.dPersonRemoved.HasValue && !oldSolver.bHidden && !oldSolver.bPersonAccountDisabled && profileSendNotificationByEmail != 0)
                        {
                            var oldSolverAddress = helper.TryMailAddress(oldSolver.sPersonEmail, oldSolver.sPerson);
                            if (oldSolverAddress != null)
                            {
                                mail.To.Add(oldSolverAddress);
                            }
                        }
                    }
                    else
                        helper.GetRecipients(oldSolvers, sectionAddress, ref mail, out dummy);

                    mail.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                    var plainBody = helper.GetClearHtmlHead();
                    string message1;
                    // The lead sentence is picked in priority order: new person, then new group,
                    // then return to operator. message1 is the plain-text part and plainBody the
                    // HTML part, built side by side.
                    if (hasNewSolverPerson)
                    {
                        message1 = Localization.TheRequestWasPassedToSomeoneElseDot;
                        plainBody += helper.GetHtmlFriendly(Localization.TheRequestWasPassedToSomeoneElseDot);
                    }
                    else if (hasNewSolverGroup)
                    {
                        message1 = Localization.TheRequestWasPassedToAnotherSolverGroup;
                        plainBody += helper.GetHtmlFriendly(Localization.TheRequestWasPassedToAnotherSolverGroup);
                    }
                    else
                    {
                        message1 = Localization.TheRequestWasReturnedToOperatorDot;
                        plainBody += helper.GetHtmlFriendly(Localization.TheRequestWasReturnedToOperatorDot);
                    }
                    // Ticket details are loaded with the recipient culture's LCID, so they match
                    // the chosen language.
                    var notificationEventInfo = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
                    message1 += System.Environment.NewLine;
                    message1 += helper.GetTicketTable(notificationEventInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !dummy);
                    plainBody += helper.GetHtmlTicketTable(notificationEventInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !dummy);
                    // Closing tags are appended before the replace, which turns any CRLF left in
                    // the HTML into line breaks.
                    plainBody += "<br /><br /></td></tr></table></body></html>";
                    plainBody = plainBody.Replace("\r\n", "<br />");
                    // This mail carries no attachments or act documents, unlike the new-solver
                    // mail.
                    helper.AddContentToEmail(ref mail, message1, plainBody);
                    helper.AddXMimerexMessageIdHeader(ref mail);
                    helper.SendEmail(mail);
                }
            }

            // Skips the new-solver mail when the new person is the acting person or is unchanged,
            // unless the ticket went to operators or only the group changed with no person set.
            // Example: person 0 to 0 with group 3 to 4 continues; new person 9 chosen by acting
            // person 9 returns here.
            if (!toOperator && (newSolverPersonId == actingPersonId || newSolverPersonId == oldSolverPersonId) && (!hasNewSolverGroup || newSolverPersonId != 0))
                return;

            if (newSolvers.Any())
            {
                // Only the first recipient's locale and time zone are used, and only when a new
                // person was set; group and operator mails use the section defaults, and all
                // recipients share one language.
                var newSolver = newSolvers.First();

                CultureInfo culture;
                string timeZone;

                if (hasNewSolverPerson)
                {
                    culture = helper.GetCultureInfo(newSolver.iPersonLocaleId);
                    timeZone = personService.GetTimeZoneWithFallback(newSolver);
                }
                else
                {
                    culture = helper.GetCultureInfo(section.DefaultLanguageId);
                    timeZone = sectionService.GetTimeZoneWithFallback(section);
                }

                var newSolverMail = new MailMessage();
                if (sectionAddress != null)
                {
                    newSolverMail.From = sectionAddress;
                }

                bool onlyOwnWasSent;
                // GetRecipients adds the addresses and sets onlyOwnWasSent, whose inverse becomes
                // the ticket tables' last argument.
                helper.GetRecipients(newSolvers, sectionAddress, ref newSolverMail, out onlyOwnWasSent);

                // Collects attachments that InsertHtmlIncludingPictures adds through its ref
                // parameter.
                var attachmentFiles = new List<Common.Model.Attachment>();

                // Nothing is composed or sent when no addresses were added.
                if (newSolverMail.To.Count > 0)
                {
                    using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                    {
                        var notificationEventInfo = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);
                        // A ticket without a starting act looks up id 0.
                        var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId ?? 0);

                        // koncept pretizenych notifikaci v tenantu
                        if (!ComposeCustomNotification(ref newSolverMail, hasNewSolverPerson || hasNewSolverGroup ? "NotifySolverOnHdTicketPassed" : "NotifySolverOnHdTicketReturnedToOperators", message ?? "", htmlMessage ?? "", act, culture, notificationEventInfo, ticket, startingAct, timeZone))
                        {
                            // PuvodnÝ kod
                            newSolverMail.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);
                            // Built-in body: the lead sentence names the new group for a group
                            // assignment, and the previous person and previous group are appended
                            // when they existed.
                            var plainBody = helper.GetClearHtmlHead();
                            string message1;
                            if (hasNewSolverPerson)
                            {
                                message1 = Localization.TheRequestWasPassedToYouDot;
                                plainBody += helper.GetHtmlFriendly(Localization.TheRequestWasPassedToYouDot);
                            }
                            else if (hasNewSolverGroup)
                            {
                                var role = roleRepository.GetById(newSolverGroupId);
                                message1 = string.Format(Localization.TheRequestWasPassedToSolverGroup, role.sRole);
                                plainBody += helper.GetHtmlFriendly(string.Format(Localization.TheRequestWasPassedToSolverGroup, role.sRole));
                            }
                            else
                            {
                                message1 = Localization.TheRequestWasReturnedToOperatorDot;
                                plainBody += helper.GetHtmlFriendly(Localization.TheRequestWasReturnedToOperatorDot);
                            }
                            // oldSolver is non-null here because hadSolverPerson guarded its
                            // lookup.
                            if (hadSolverPerson)
                            {
                                message1 += string.Format(Localization.ThePreviousSolverWasParamDot + " ", oldSolver.sPerson);
                                plainBody += helper.GetHtmlFriendly(string.Format(Localization.ThePreviousSolverWasParamDot + " ", oldSolver.sPerson));
                            }

                            if (hadSolverGroup && oldSolverGroupId != newSolverGroupId)
                            {
                                var oldRole = roleRepository.GetById(oldSolverGroupId);
                                message1 += string.Format(Localization.ThePreviousSolverGroupWasParamDot + " ", oldRole.sRole);
                                plainBody += helper.GetHtmlFriendly(string.Format(Localization.ThePreviousSolverGroupWasParamDot + " ", oldRole.sRole));
                            }

                            // The caller's message follows the change sentences, then the ticket
                            // table and the ticket link.
                            message1 += string.Format(Localization.BrBrMessageColonBrParamBrBr, message);

                            message1 += System.Environment.NewLine;
                            message1 += helper.GetTicketTable(notificationEventInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !onlyOwnWasSent);
                            message1 += helper.GetTicketUrl(ticketId);

                            plainBody += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBrBrBr) + "</span>";
                            // InsertHtmlIncludingPictures receives both forms of the message and
                            // the act id, and may add entries to attachmentFiles.
                            plainBody = helper.InsertHtmlIncludingPictures(plainBody, htmlMessage, message, actId, ref attachmentFiles);
                            plainBody += helper.GetHtmlTicketTable(notificationEventInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !onlyOwnWasSent);

                            // When the requester has an earlier act, its text is quoted after the
                            // ticket table; the HTML form goes through StringLib.ExtractBody
                            // before insertion.
                            if (lastClosedAct != null)
                            {
                                message1 += System.Environment.NewLine;
                                message1 += helper.GetOriginalMessage(lastClosedAct, timeZone, culture.DateTimeFormat, true, true);
                                plainBody += "<br />";
                                var lastClosedHtml = helper.GetOriginalMessageHtml(lastClosedAct, timeZone, culture.DateTimeFormat, true, true);
                                lastClosedHtml = StringLib.ExtractBody(lastClosedHtml);
                                plainBody = helper.InsertHtmlIncludingPictures(plainBody, lastClosedHtml, helper.GetOriginalMessage(lastClosedAct, timeZone, culture.DateTimeFormat, true, true), lastClosedAct.iActId, ref attachmentFiles);
                            }

                            plainBody += "<br /><br /></td></tr></table></body></html>";
                            plainBody = plainBody.Replace("\r\n", "<br />");
                            // Only this mail carries the act's documents along with the collected
                            // attachments.
                            helper.AddContentToEmail(ref newSolverMail, message1, plainBody, attachmentFiles, documents);
                            helper.AddXMimerexMessageIdHeader(ref newSolverMail);
                        }
                        // Sent whether the tenant template or the built-in body filled the mail.
                        helper.SendEmail(newSolverMail);

                        // Returns to the operator queue are also stored against the ticket in the
                        // database.
                        if (toOperator)
                        {
                            helper.SaveMailMessageNotificationToDb(newSolverMail, ticketId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifies people of the new section that the act's ticket was moved into section
        /// newSectionId. Recipients are section people with the section-change setting on, merged
        /// with the ticket's main solvers under the same setting, and all of them share one mail.
        /// </summary>
        public void NotifyOnTicketSectionChanged(int actId, int newSectionId, string message, string htmlMessage)
        {
            Log.Trace("{ActId} {NewSectionId} {Message}", actId, newSectionId, message);

            var act = actRepository.GetById(actId) ?? throw new System.ArgumentException(Localization.ActDoesNotExist, nameof(actId));
            var ticket = ticketRepository.GetById(act.liActHdTicketId) ?? throw new System.ArgumentException(Localization.TicketDoesNotExist);
            
            // Teams: notify on section change
            teamsNotificationService.NotifyOnTicketSectionChanged(act, ticket);

            // Teams is notified even when email is off.
            if (!smtpService.IsSendingEmailsConfigured())
                return;

            var ticketId = ticket.iHdTicketId;
            var section = sectionRepository.GetById(newSectionId);
            // The HTML body uses the act's own HTML rather than htmlMessage, which only reaches
            // the tenant template.
            var documentHtml = helper.GetHtmlContent(act.ActHtml);

            // Besides the setting, the fragment excludes the case where the ticket's solver is the
            // act's author. It uses the table aliases HDT and A, so it only works inside a query
            // that defines them.
            var notifyFilter = " bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = 1 AND \r\n                    (HDT.liHdTicketSolverPersonId IS NULL OR HDT.liHdTicketSolverPersonId <> A.liActFromPersonId) ";

            var newSolvers = ticketService.GetTicketSolverOrOperators(notifyFilter, actId, false).ToList();
            var mainSolvers = ticketRepository.GetMainSolvers(ticket.iHdTicketId, @"bHdSectionPersonNotifySolverOnHdTicketHdSectionChanged = 1", false).ToList();

            // Main solvers are merged into the list through AddUniqueUsersToList.
            newSolvers = helper.AddUniqueUsersToList(mainSolvers, newSolvers);

            if (newSolvers.Any())
            {
                var mail = new MailMessage();

                var newSolver = newSolvers.First();
                // When the ticket has a solver person, the first recipient's locale and time zone
                // drive formatting; otherwise the new section's defaults do.
                var hadSolver = ((ticket.liHdTicketSolverPersonId ?? 0) > 0);

                var sectionAddress = helper.TryMailAddress(section.sHdSectionEmail);
                if (sectionAddress != null)
                {
                    mail.From = sectionAddress;
                }

                bool onlyOwnWasSent;
                // onlyOwnWasSent is inverted into the last argument of both ticket tables.
                helper.GetRecipients(newSolvers, sectionAddress, ref mail, out onlyOwnWasSent);

                if (mail.To.Count > 0)
                {
                    CultureInfo culture;
                    string timeZone;

                    if (hadSolver)
                    {
                        culture = helper.GetCultureInfo(newSolver.iPersonLocaleId);
                        timeZone = personService.GetTimeZoneWithFallback(newSolver);
                    }
                    else
                    {
                        culture = helper.GetCultureInfo(section.DefaultLanguageId);
                        timeZone = sectionService.GetTimeZoneWithFallback(section);
                    }

                    using (LanguageUtil.ChangeThreadLanguageTemporarily(culture))
                    {
                        // A null starting act id becomes 0.
                        var startingAct = actRepository.GetById(ticket.liHdTicketStartingActId.GetValueOrDefault());
                        var notificationEventInfo = ticketRepository.GetNotificationInfo(ticket.iHdTicketId, culture.LCID);

                        // koncept pretizenych notifikaci v tenantu
                        if (!ComposeCustomNotification(ref mail, "NotifySolverOnHdTicketHdSectionChanged", message ?? "", htmlMessage ?? "", act, culture, notificationEventInfo, ticket, startingAct, timeZone))
                        {
                            // Despite its name, plainBody is the plain-text ticket table; htmlBody
                            // is its HTML counterpart.
                            var plainBody = helper.GetTicketTable(notificationEventInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !onlyOwnWasSent);
                            var htmlBody = helper.GetHtmlTicketTable(notificationEventInfo, TicketField.AllFields, timeZone, culture.DateTimeFormat, !onlyOwnWasSent);

                            mail.Subject = CropAndAddTag(ticket.sHdTicket, ticket.sHdTicketMessageTag);

                            var sectionLocalized = sectionRepository.GetByIdLocalized(newSectionId, culture.LCID);
                            // Plain text: the moved-to sentence with the section name in the
                            // recipient's language, then the message, ticket table and link.
                            var emailBody = string.Format(Localization.TheRequestWasMovedToTheServiceParamDot + " ", sectionLocalized.LocalizedSection) + string.Format(Localization.BrBrMessageColonBrParamBrBr, message);
                            emailBody += plainBody;
                            emailBody += helper.GetTicketUrl(ticketId);

                            var attachmentFiles = new List<Common.Model.Attachment>();
                            var htmlMessageForMail = helper.GetClearHtmlHead();
                            htmlMessageForMail += helper.GetHtmlFriendly(string.Format(Localization.TheRequestWasMovedToTheServiceParamDot + " ", sectionLocalized.LocalizedSection));
                            htmlMessageForMail += "<span class=\"title_font\">" + helper.GetHtmlFriendly(Localization.BrBrMessageColonBrBrBr) + "</span>";
                            // The act's HTML is inserted together with message, and the call may
                            // add entries to attachmentFiles.
                            htmlMessageForMail = helper.InsertHtmlIncludingPictures(htmlMessageForMail, documentHtml, message, actId, ref attachmentFiles);
                            htmlMessageForMail += htmlBody;
                            htmlMessageForMail += "<br /><br /></td></tr></table></body></html>";
                            htmlMessageForMail = htmlMessageForMail.Replace("\r\n", "<br />");
                            // Unlike the solver-passed mail, no act documents are attached here.
                            helper.AddContentToEmail(ref mail, emailBody, htmlMessageForMail, attachmentFiles, null);
                            helper.AddXMimerexMessageIdHeader(ref mail);
                        }
                        helper.SendEmail(mail);
                    }
                }
            }
        }
    }
}
