/*
 * Sends ticket e-mails as acts and holds the address and subject helpers that the mail flow uses.
 * Send runs in one database transaction: it loads the ticket and section, formats the subject with
 * GetSubject and picks recipients by the sender's rights. It parses addresses with ParseMulti,
 * creates the e-mail act through the act service, may assign a solver, and logs each recipient's
 * address use before committing. ParseMulti is the parser behind Validate, ParseMultiAndValidate
 * and Send, and RemoveSectionEmails filters out addresses that belong to a section. The remaining
 * helpers trim re:/fw: prefixes, detect auto-replies and Outlook reactions, and keep subjects
 * within length limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using static Mimerex.API.Common.PersonRights;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Model;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Resources;
using Mimerex.Context.DB;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Stateless apart from the injected services and two compiled regexes, so one instance can
    /// serve many calls.
    /// </summary>
    internal class EmailService : ServiceBase, IEmailService
    {
        /// <summary>
        /// Default limit used by GetSubject when the caller passes no positive maxSubjectLength.
        /// </summary>
        private const int MaxSubjectLength = 150;
        /// <summary>
        /// Hard cap applied by GetNormalizedSubject; longer subjects are cut to this many
        /// characters.
        /// </summary>
        private const int SubjectLenghtLimit = 250;

        private readonly ISectionRepository sectionRepository;
        private readonly ITicketRepository ticketRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly IPersonRightsService personRightsService;
        private readonly ICurrentPersonService currentPersonService;
        private readonly IPersonRepository personRepository;
        private readonly IActService actService;
        private readonly IChangeSolverService solverChangeService;
        private readonly IDbContext dbContext;
        private readonly ITicketService ticketService;
        private readonly ITicketMessageLinkReplacementService ticketMessageLinkReplacementService;

        /// <summary>
        /// Matches header values that start with one of the three listed tokens, in any letter
        /// case.
        /// </summary>
        private readonly Regex AutoReplyHeaderRegex = new Regex("^(auto-generated|auto-replied|auto-notified)", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Matches an img tag whose src points into the office.net reaction asset path, which marks
        /// an Outlook reaction mail.
        /// </summary>
        private readonly Regex OutlookReactionRegex = new Regex("<img[^>]*src=\"[^\"]*office\\.net\\/assets\\/reaction\\/[^\"]*\"[^>]*>", RegexOptions.IgnoreCase | RegexOptions.Compiled);


        public EmailService(ISectionRepository sectionRepository, ITicketRepository ticketRepository, IPropertyRepository propertyRepository, IPersonRightsService personRightsService, ICurrentPersonService currentPersonService, IPersonRepository personRepository, IActService actService, IChangeSolverService solverChangeService, IDbContext dbContext, ITicketService ticketService, ITicketMessageLinkReplacementService ticketMessageLinkReplacementService)
        {
            this.sectionRepository = sectionRepository;
            this.ticketRepository = ticketRepository;
            this.propertyRepository = propertyRepository;
            this.personRightsService = personRightsService;
            this.currentPersonService = currentPersonService;
            this.personRepository = personRepository;
            this.actService = actService;
            this.solverChangeService = solverChangeService;
            this.dbContext = dbContext;
            this.ticketService = ticketService;
            this.ticketMessageLinkReplacementService = ticketMessageLinkReplacementService;
        }

        /// <summary>
        /// Every step runs inside one transaction, so the act, the wait-for-reply mark, any solver
        /// change and the email-usage rows are committed together. The current person drives the
        /// rights checks and usage logging, while fromPersonId is the author passed to the act.
        /// </summary>
        public tAct Send(int ticketId, string subject, int fromPersonId, HtmlTextModel message, SendMessageSettingsModel settings)
        {
            using (var scope = this.dbContext.GetScope())
            {
                scope.BeginTransaction();

                // An unknown ticket id throws before anything is written.
                tHdTicket ticket = this.ticketRepository.GetById(ticketId) ?? throw new ArgumentException(nameof(ticketId));
                settings ??= new SendMessageSettingsModel();

                tHdSection section = this.sectionRepository.GetById(ticket.liHdTicketHdSectionId);
                tPerson fromPerson = this.currentPersonService.Get();
                string sectionMailTo = section.sHdSectionEmail;

                // A null subject becomes empty, so the result is just " (tag)" with no leading
                // text.
                subject = this.GetSubject(subject ?? "", ticket.sHdTicketMessageTag);

                bool isOnlyTicketRequesterOrTicketParticipant = this.personRightsService.IsOnlyTicketRequesterOrTicketParticipant(fromPerson.iPersonId, ticket.iHdTicketId, section.iHdSectionId);

                // A sender who is only the requester or a participant cannot choose recipients;
                // the mail always goes to the section address.
                settings.RecipientsTo = isOnlyTicketRequesterOrTicketParticipant ? sectionMailTo : settings.RecipientsTo;
                // The localized "choose person" placeholder means no recipient was picked, so it
                // is turned into null.
                string actTo = settings.RecipientsTo == Localization.ChoosePersonDots ? null : settings.RecipientsTo;
                string actCc = settings.RecipientsCc == Localization.ChoosePersonDots ? null : settings.RecipientsCc;
                var waitForUser = this.GetWaitForUser(fromPerson.iPersonId, ticket, actTo, settings);
                message = this.ticketMessageLinkReplacementService.ReplaceTicketLinkForGuestRequesterIfNeeded(ticketId, message, actTo, actCc);
                int actToCount = string.IsNullOrEmpty(actTo) ? 0 : actTo.Split(';').Count();

                // Wait-for-reply is recorded only for exactly one To part. MailAddress throws on a
                // value it cannot parse, and then the commit is never reached.
                if (settings.WaitForReply && actToCount == 1)
                {
                    MailAddress mailAddress = new MailAddress(settings.RecipientsTo);
                    this.ticketRepository.SetWaitForReply(ticketId, mailAddress.Address);
                }


                // Duplicates are kept and section addresses are not removed here, because these
                // lists only decide whether the mail goes to a single known person.
                var actToModel = this.ParseMulti(actTo, removeServiceMail: false).emails;
                var actCcModel = this.ParseMulti(actCc, removeServiceMail: false).emails;
                tPerson possibleActToPerson = null;

                // Only one To address with no Cc is matched to a person, because a single act
                // recipient person can only stand for that case.
                if (!isOnlyTicketRequesterOrTicketParticipant && actToModel.Count == 1 && actCcModel.Count == 0)
                {
                    possibleActToPerson = this.personRepository.GetByEmailUnique(actToModel.First().Address);
                    if (possibleActToPerson != null)
                    {
                        // The person's e-mail is set to the exact parsed (lower-cased) address the
                        // mail goes to.
                        possibleActToPerson.sPersonEmail = actToModel.First().Address;
                    }
                }

                ActCreateSettings actSettings = new ActCreateSettings
                {
                    Cost = settings.Cost,
                    ActTo = possibleActToPerson == null ? actTo : possibleActToPerson.sPerson,
                    ActCc = actCc,
                    ShowToRequester = settings.UserRead,
                    WaitingForUser = waitForUser,
                    ActMark = settings.ActMark,
                    SendEmail = true,
                    SendNotifyOnMessageSent = settings.SendNotifyOnMessageSent,
                    IgnoreRights = settings.IgnoreRights,
                    CallCustomApps = settings.CallCustomApps
                };

                tAct act;
                // With a matched person the act is created with person objects for author and
                // recipient; otherwise the raw recipient string set in actSettings is used.
                if (possibleActToPerson != null)
                {
                    act = this.actService.Create(ticket.iHdTicketId, subject, message, this.personRepository.GetById(fromPersonId), possibleActToPerson, tActKind.ActKind.Email, actSettings);
                }
                else
                {
                    act = this.actService.Create(ticket.iHdTicketId, subject, message, fromPersonId, null, tActKind.ActKind.Email, actSettings);
                }


                if (this.propertyRepository.PassRequestOnReceivedMail.Value)
                {
                    this.PassRequestOnReceivedMail(fromPerson, ticket);
                }

                // Recipients are read back from the created act, preferring sActToEmail over
                // sActTo, and merged with Cc; Distinct drops an address that appears in both.
                foreach (var address in new[] { string.IsNullOrEmpty(act.sActToEmail) ? this.ParseMulti(act.sActTo).emails : this.ParseMulti(act.sActToEmail).emails, this.ParseMulti(act.sActCc).emails }.SelectMany(c => c).Distinct())
                {
                    // string.Equals is ordinal, so the section address is skipped only when its
                    // letter case matches exactly.
                    if (!string.Equals(address.Address, sectionMailTo))
                    {
                        this.personRepository.InsertToEmailUsage(fromPerson.iPersonId, address.Address);
                    }
                }

                scope.CommitTransaction();

                return act;
            }
        }
        /// <summary>
        /// Makes a section solver or operator who sends mail the ticket's solver, but only while
        /// the ticket has no solver yet.
        /// </summary>
        private void PassRequestOnReceivedMail(tPerson author, tHdTicket ticket)
        {
            if (this.personRightsService.HaveTicketRole(author.iPersonId, ticket.iHdTicketId, null, TicketRoles.SectionSolver | TicketRoles.SectionOperator, true))
            {
                if (!ticket.liHdTicketSolverPersonId.HasValue)
                {
                    solverChangeService.Change(ticket.iHdTicketId, author.iPersonId, -1, authorId: author.iPersonId);
                }
            }
        }

        /// <summary>
        /// Returns false when the sender is the ticket requester and null by default; the
        /// IsSectionOnlyReader branch also leaves it null. It returns true only when WaitForReply
        /// is set, the sender is not the requester, and the requester's address occurs in the To
        /// string.
        /// </summary>
        private bool? GetWaitForUser(int fromPersonId, tHdTicket ticket, string sActToPrepare, SendMessageSettingsModel settings)
        {
            bool? result = null;
            bool isTicketRequester = this.personRightsService.HaveTicketRole(fromPersonId, ticket.iHdTicketId, null, TicketRoles.TicketRequester, false);
            if (isTicketRequester)
            {
                result = false;
            }
            else
            {
                var isSectionSolver = this.personRightsService.IsSectionOnlyReader(fromPersonId, ticket.liHdTicketHdSectionId);
                if (isSectionSolver)
                {
                    result = null;
                }
            }

            // The ticket's stored user e-mail wins; the requester person's e-mail is the fallback.
            string ticketEmail = ticket.sHdTicketUserEmail;
            if (string.IsNullOrEmpty(ticketEmail))
            {
                var personRequester = this.personRepository.GetById(ticket.liHdTicketUserPersonId);
                ticketEmail = personRequester.sPersonEmail;
            }
            if (settings.WaitForReply && !isTicketRequester && !string.IsNullOrEmpty(ticketEmail) && !string.IsNullOrEmpty(sActToPrepare) && sActToPrepare.IndexOf(ticketEmail, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns false when nothing parses, and with multi also when the parsed count differs
        /// from the number of ';'-separated parts.
        /// </summary>
        public bool Validate(string addresses, bool multi)
        {
            var parsed = this.ParseMulti(addresses, false, false);
            int addrCount = 0;
            if (addresses != null)
            {
                addrCount = addresses.Split(';').Length;
                if (addresses.Trim().EndsWith(";")) addrCount--;
            }

            bool result = true;
            // The non-short-circuit & still evaluates both sides; the result is false only if
            // multi is true and the counts differ.
            if (parsed.emails.Count == 0 || (parsed.emails.Count != addrCount) & multi) result = false;
            return result;
        }

        /// <summary>
        /// Parse emails
        /// </summary>
        /// <param name="addresses">Recipients</param>
        /// <returns>(Email addresses, Total count of addresses, Count of service mail address in all addresses)</returns>
        public (List<EmailModel> emails, int totalCount, int serviceMailCount) ParseMulti(string addresses, bool distinct = true,
           bool removeServiceMail = true)
        {
            int totalCount = 0;
            int serviceMailCount = 0;

            List<EmailModel> result = new List<EmailModel>();

            if (string.IsNullOrEmpty(addresses))
                return (result, totalCount, serviceMailCount);

            // Each match is either optional display text (plain, or in quotes) followed by
            // <address>, or a bare address, with an optional closing quote and a ';' or ','
            // separator.
            string pattern = @"(?:(?:(?<text>([^\<;]{1,})|([" + "'\"]" + @"[^@]{1,}['" + "\"" + @"]\s*))?\<(?<address>[\w\.!#$%&'*+\-/=?\^_`{|}~]+@[A-Za-z0-9\.\+\-_%]+)\>)|(?:(?<address>[\w\.!#$%&'*+\-/=?\^_`{|}~]+@[A-Za-z0-9\.\+\-_%]+)))(['])?(?:[;\,])?";

            for (System.Text.RegularExpressions.Match match = new System.Text.RegularExpressions.Regex(pattern).Match(addresses); match.Success; match = match.NextMatch())
            {
                string address = match.Groups["address"].Value.Trim();
                string text = match.Groups["text"].Value.Trim();
                // When the whole match is wrapped in single quotes, the leading quote is attached
                // to the text, or to the address if there is no text, and is cut off.
                if (Regex.IsMatch(match.Value.Trim(), "^'.*(';?)$"))
                {
                    if (!string.IsNullOrEmpty(text))
                        text = text.Substring(1);
                    else
                        address = address.Substring(1);
                }

                // A stricter check keeps only addresses with a dotted local part and either a
                // domain ending in a two-letter-plus label or an IPv4-style host.
                if (Regex.IsMatch(address, "^[\\w!#$%&'*+\\-/=?\\^_`{|}~]+(\\.[\\w!#$%&'*+\\-/=?\\^_`{|}~]+)*@(?!-)((([\\-\\w]*(\\w)+\\.(?!-))+[a-zA-Z]{2,})|(([0-9]{1,3}\\.){3}[0-9]{1,3}))$"))
                {
                    result.Add(new EmailModel(address.ToLower(), text));
                }
            }

            // totalCount counts every valid address before duplicates or section addresses are
            // removed, so ParseMultiAndValidate can compare it with the raw part count.
            totalCount = result.Count();
            if (distinct)
            {
                // Duplicate removal uses EmailModel's equality.
                result = result.Distinct().ToList();
            }
            if (removeServiceMail)
            {
                var servicePair = this.RemoveSectionEmails(result);
                result = servicePair.emails;
                serviceMailCount = servicePair.removeCount;
            }

            return (result, totalCount, serviceMailCount);
        }
        /// <summary>
        /// Parses the addresses and marks the input valid only when the number of non-empty
        /// ';'-separated parts equals the number of valid addresses found.
        /// </summary>
        public (List<EmailModel> emails, bool valid, int serviceMailCount) ParseMultiAndValidate(string addresses, bool removeServiceMail)
        {
            var parsedEmailsPair = this.ParseMulti(addresses, removeServiceMail: removeServiceMail);

             (List<EmailModel> emails, int totalCount, int serviceMailCount) = parsedEmailsPair;

            // Trailing spaces and semicolons are dropped first, so a closing ';' does not count as
            // an extra part.
            addresses = addresses.TrimEnd(' ', ';');
            // A part is either a quoted string, which may contain ';', or a run of non-';'
            // characters.
            Regex regex = new Regex("(?:^|;)([\"'](?:[^\"']+|[\"'][\"'])*[\"']|[^;]*)");
            int emailCount = 0;
            for (System.Text.RegularExpressions.Match match = regex.Match(addresses); match.Success; match = match.NextMatch())
            {
                if (match.Value.StartsWith(";") && match.Value.Length != 1)
                    emailCount += 1;
            }
            if (!string.IsNullOrEmpty(addresses))
                emailCount += 1;

            bool valid = emailCount == totalCount;
            return (emails, valid, serviceMailCount);
        }

        /// <summary>
        /// Throws on null and returns the filtered list with how many entries were dropped.
        /// </summary>
        public (List<EmailModel> emails, int removeCount) RemoveSectionEmails(List<EmailModel> mailRecipients)
        {
            if (mailRecipients == null)
                throw new ArgumentNullException(nameof(mailRecipients));

            int startCount = mailRecipients.Count;


            IEnumerable<tHdSection> sectionEmailsModels = this.sectionRepository.GetAll();
            // Each section address is wrapped in an EmailModel, so removal uses EmailModel's
            // equality.
            IEnumerable<EmailModel> sectionsEmails = sectionEmailsModels.Select(section => new EmailModel(section.sHdSectionEmail)).Distinct();

            if (sectionsEmails.Count() > 0)
            {
                mailRecipients = mailRecipients.Where(email => !sectionsEmails.Contains(email)).ToList();
            }

            int removeCount = startCount - mailRecipients.Count;
            return (mailRecipients, removeCount);
        }

        /// <summary>
        /// Strips any number of leading "re:" and "fw:" prefixes, in any letter case, and keeps the
        /// original casing of the rest; null becomes empty.
        /// </summary>
        public string RemoveLeadingRefw(string subject)
        {
            if (subject == null)
            {
                return "";
            }

            // The work is done on a lower-cased copy; its final length locates the same tail in
            // the original, e.g. "RE: Fw: Printer" ends as "printer" (7 chars), so the call
            // returns "Printer".
            string subjectLow = subject.ToLower().TrimStart();
            int foundPos = -1;
            do
            {
                foundPos = subjectLow.IndexOf("re:");
                if (foundPos != 0)
                {
                    foundPos = subjectLow.IndexOf("fw:");
                }

                if (foundPos == 0)
                {
                    // Leading spaces are trimmed after each prefix so "re: fw:" chains are found
                    // at position 0 again.
                    subjectLow = subjectLow.Substring(3, subjectLow.Length - 3).TrimStart();
                }
            } while (foundPos == 0);

            // Originální velikost
            return subject.Substring(subject.Length - subjectLow.Length, subjectLow.Length);
        }

        /// <summary>
        /// The configured filter is a ';'-separated list where '*' means any characters, and each
        /// pattern must match from the start of the subject. Other characters keep their regex
        /// meaning.
        /// </summary>
        public bool IsAutoReplySubject(string subject)
        {
            string filter = this.propertyRepository.AutoSubmittedEmails_Subjects.Value;
            if (string.IsNullOrEmpty(subject) || string.IsNullOrEmpty(filter))
                return false;

            return filter.Split(';').Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => new Regex("^" + s.Replace("*", ".*"), RegexOptions.IgnoreCase)).Any(r => r.IsMatch(subject));
        }

        public bool IsAutoReplyHeader(string value)
        {
            return !string.IsNullOrEmpty(value) && this.AutoReplyHeaderRegex.IsMatch(value);
        }

        /// <summary>
        /// Returns true only when a reaction image exists and lies before the first "&lt;hr" in the
        /// body, or when the body has no "&lt;hr".
        /// </summary>
        public bool IsOutlookReactionEmail(string body)
        {
            if (string.IsNullOrEmpty(body))
            {
                return false;
            }

            var match = this.OutlookReactionRegex.Match(body);
            if (!match.Success)
            {
                return false;
            }

            // the image must appear before any "--- Original Message ---" horizontal rule
            var originalMessageIndex = body.IndexOf("<hr", StringComparison.OrdinalIgnoreCase);
            return originalMessageIndex < 0 || match.Index < originalMessageIndex;
        }

        public IEnumerable<tPerson> GetMailNotificationRecipientList(IEnumerable<int> recipients)
        {
            return this.personRepository.GetNotificationRecipientList(recipients, false);
        }

        /// <summary>
        /// The result always ends with "(tag)". When that would exceed the limit, the text is cut
        /// and "..." is added so the total equals the limit. Example: limit 150, tag "T-1", no
        /// prefix: the text is cut to 141 chars, plus "..." and " (T-1)", giving 150.
        /// </summary>
        public string GetSubject(string subject, string ticketTag, string prefix = "", int maxSubjectLength = 0)
        {
            maxSubjectLength = maxSubjectLength > 0 ? maxSubjectLength : EmailService.MaxSubjectLength;

            subject = !string.IsNullOrEmpty(subject) ? subject.Trim() : "";
            string dots = "...";

            // The tag test ignores case, so a subject already carrying the tag does not get it
            // appended again.
            if (subject.Contains(ticketTag, System.StringComparison.CurrentCultureIgnoreCase))
            {
                if ((prefix + subject).Length > maxSubjectLength)
                {
                    subject = subject.Replace("(" + ticketTag + ")", "");
                    subject = subject.Replace(ticketTag, "");
                    subject = subject.Trim();

                    // Any existing tag is removed first so it is not kept in the cut text; it is
                    // added back once at the end.
                    subject = subject.Substring(0, maxSubjectLength - ticketTag.Length - dots.Length - "( )".Length - prefix.Length) + dots;
                    subject = subject + " (" + ticketTag + ")";
                }

                return string.Format("{0}{1}", prefix, subject);
            }

            // Without a tag in the subject, the length test includes the " (tag)" that will be
            // appended.
            if ((prefix + subject + " (" + ticketTag + ")").Length > maxSubjectLength)
            {
                subject = subject.Substring(0, maxSubjectLength - ticketTag.Length - prefix.Length - "( )".Length - dots.Length) + dots;
            }
            return string.Format("{0}{1} ({2})", prefix, subject, ticketTag);
        }
        /// <summary>
        /// Subjects up to 250 chars are returned unchanged. Longer ones keep the ticket tag at the
        /// end via GetSubject when a ticket tag is found in the text, and are otherwise cut to 250
        /// chars.
        /// </summary>
        public string GetNormalizedSubject(string subject)
        {
            this.Log.Trace("{Subject}", subject);

            var subjectLengthExceededManyTimes = subject.Length > SubjectLenghtLimit;
            if (subjectLengthExceededManyTimes)
            {
                // Try to get the ticket tag from the subject to ensure recognition even if the subject is cut off
                // If not, continue to check numeric length and cut off if necessary
                var tag = this.ticketService.GetByMessageTagInText(subject)?.sHdTicketMessageTag ?? string.Empty;
                if (!string.IsNullOrEmpty(tag))
                {
                    return this.GetSubject(subject, tag, maxSubjectLength: SubjectLenghtLimit);
                }
            }

            var subjectLengthExceeded = subject.Length > SubjectLenghtLimit;
            if (!subjectLengthExceeded)
            {
                return subject;
            }
            // Remove drops everything from index 250 on, leaving exactly the first 250 characters.
            return subject.Remove(SubjectLenghtLimit);
        }
    }
}
