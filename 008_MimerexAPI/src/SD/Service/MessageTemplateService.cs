/*
 * Turns ticket message templates into HTML by replacing bracketed tags with ticket, person,
 * account, section, SLA and approval data. The public Evaluate methods pick the language, fetch an
 * evaluation data model and build a ticket detail URL. They then run role-specific tags first
 * (approver or requester), then ReplaceTemplateTags, which expands custom-field tags before the
 * shared base and static tags. Line breaks are turned into `<br>` before any tag is replaced.
 * Every missing value becomes the EmptyValue dash, and any failure while reading a custom field
 * also becomes the dash, so unresolved tokens do not stay in the output.
 */
using static Mimerex.API.Common.Model.Database.ActOperation;
using Mimerex.Context.DB;
using Mimerex.API.Common.Model;
using Mimerex.API.Common.Model.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;
using Mimerex.API.SD.Model;
using System.Net;
using NLog;
using Mimerex.API.Utils;
using Mimerex.Global;
using Mimerex.API.Resources;
using Mimerex.API.SD.Repository.Interfaces;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.AM.Repository.Interfaces;
using Mimerex.API.SD.Service.Interfaces;

namespace Mimerex.API.SD.Service
{
    /// <summary>
    /// Holds only injected dependencies and constants, so no state is shared between calls beyond
    /// what the repositories hold.
    /// </summary>
    class MessageTemplateService : ServiceBase, Mimerex.API.SD.Service.Interfaces.IMessageTemplateService
    {
        private readonly IMessageTemplateRepository messageTemplateRepository;
        private readonly IPropertyRepository propertyRepository;
        private readonly ISectionService sectionService;
        private readonly ISectionRepository sectionRepository;
        private readonly ICustomItemRepository customItemRepository;
        private readonly IDbContext dbContext;
        private readonly ITicketRepository ticketRepository;
        private readonly IColumnRepository columnRepository;
        private readonly IColumnValueService columnValueService;
        private readonly ITicketNodeRepository ticketNodeRepository;
        private readonly IObjectRepository nodeRepository;
        private readonly IAccountRepository accountRepository;
        private readonly IActService actService;
        private readonly IStringRepository stringRepository;
        private readonly IPersonRepository personRepository;
        private readonly ITicketServiceFactory ticketServiceFactory;
        private readonly IDbRepository dbRepository;
        private readonly ITicketRequesterUrlService ticketRequesterUrlService;

        /// <summary>
        /// These fixed element ids are written into the generated HTML around approval values, so
        /// the produced markup carries stable ids for those fragments.
        /// </summary>
        private const string ApprovalStepExpirationTimeSpanId = "MimerexApprovalStepExpirationTime";
        private const string ApprovalStepCurrentApproversSpanId = "MimerexApprovalStepCurrentApprovers";
        private const string ApprovalStepApproveByFormButtonDivId = "MimerexApprovalStepApproveByFormButton";
        private const string ApprovalStepApproveByEmailButtonDivId = "MimerexApprovalStepApproveByEmailButton";

        private const string ApprovalCommentForApproverContentDivId = "MimerexApprovalCommentForApproverContent";
        private const string NotificationForRequesterCommentForRequesterDivId = "MimerexNotificationForRequesterCommentForRequester";

        /// <summary>
        /// Placeholder text written wherever a value is missing or could not be read.
        /// </summary>
        private const string EmptyValue = "-";

        /// <summary>
        /// Only stores the injected services; no argument is checked for null here.
        /// </summary>
        public MessageTemplateService(
            IMessageTemplateRepository messageTemplateRepository,
            IPropertyRepository propertyRepository,
            ISectionService sectionService,
            ISectionRepository sectionRepository,
            ICustomItemRepository customItemRepository,
            IDbContext dbContext,
            ITicketRepository ticketRepository,
            IColumnRepository columnRepository,
            IColumnValueService columnValueService,
            ITicketNodeRepository ticketNodeRepository,
            IObjectRepository nodeRepository,
            IAccountRepository accountRepository,
            IActService actService,
            IPersonRepository personRepository,
            IStringRepository stringRepository,
            ITicketServiceFactory ticketServiceFactory,
            IDbRepository dbRepository,
            ITicketRequesterUrlService ticketRequesterUrlService)
        {
            this.messageTemplateRepository = messageTemplateRepository;
            this.propertyRepository = propertyRepository;
            this.sectionService = sectionService;
            this.sectionRepository = sectionRepository;
            this.customItemRepository = customItemRepository;
            this.dbContext = dbContext;
            this.ticketRepository = ticketRepository;
            this.columnRepository = columnRepository;
            this.columnValueService = columnValueService;
            this.ticketNodeRepository = ticketNodeRepository;
            this.nodeRepository = nodeRepository;
            this.accountRepository = accountRepository;
            this.actService = actService;
            this.stringRepository = stringRepository;
            this.personRepository = personRepository;
            this.ticketServiceFactory = ticketServiceFactory;
            this.dbRepository = dbRepository;
            this.ticketRequesterUrlService = ticketRequesterUrlService;
        }

        /// <summary>
        /// Renders a template for an approver, for example in an approval request. An empty or null
        /// template throws. When no language is given, the language of the ticket's section is
        /// used, and its LCID selects the localized evaluation data. Approval-specific tags are
        /// replaced before the shared ones.
        /// </summary>
        public string EvaluateForApprover(string template, int ticketId, int? actId, HtmlTextModel commentForApprover, CultureInfo language = null)
        {
            if (string.IsNullOrEmpty(template))
            {
                throw new ArgumentNullException(nameof(template));
            }

            if (language == null)
            {
                language = sectionService.GetLanguage(sectionRepository.GetByTicketId(ticketId));
            }

            template = FixNewLines(template);

            var data = messageTemplateRepository.GetApprovalTemplateEvaluationData(ticketId, actId, language.LCID);

            // Approval tags such as ApprovalStepExpirationTime and CommentForApprover are expanded
            // here, while the data is still the approver model.
            template = ReplaceApprovalTemplateTags(template, ticketId, data, commentForApprover);

            // Tags that belong only to requester notifications are blanked with the dash, so a
            // template shared between roles shows no raw token to the approver.
            template = template.Replace(TemplateExtensions.Wrap("CommentForRequester"), EmptyValue);
            template = template.Replace(TemplateExtensions.Wrap("ApprovalResultWithComment"), EmptyValue);
            template = template.Replace(TemplateExtensions.Wrap("OriginalMessageAttachments"), EmptyValue);

            // The base URL gets a trailing slash if it lacks one, so for ticket 42 the link always
            // ends in "/Ticket/42" with exactly one separator.
            var mimerexWebUrl = propertyRepository.WebAppUrl.Value;
            if (!mimerexWebUrl.EndsWith("/"))
            {
                mimerexWebUrl += "/";
            }
            var ticketDetailUrl = string.Concat(mimerexWebUrl, "Ticket/" + ticketId.ToString());

            // When the repository found no evaluation data, the whole result is an empty string,
            // not a partly evaluated template.
            if (data == null)
            {
                return string.Empty;
            }

            template = ReplaceTemplateTags(template, ticketId, language, data, ticketDetailUrl);
            return template;
        }

        /// <summary>
        /// Renders a template for the ticket's requester. The ticket's existence is checked before
        /// the template's null check, so an unknown ticket id throws ArgumentException even when
        /// the template is null. An empty template is allowed here, unlike EvaluateForApprover.
        /// </summary>
        public string EvaluateForRequester(string template, int ticketId, CultureInfo language = null, HtmlTextModel requesterNotice = null, bool isAfterApproval = false,
            bool formatDateTimeToUniversalSortable = false, int? ticketStateId = null)
        {
            Log.Trace("{Template} {TicketId} {Language} {RequesterNotice} {IsAfterApproval}", new object[] { template, ticketId, language, requesterNotice, isAfterApproval });

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
            }

            if (template == null)
            {
                throw new ArgumentNullException(nameof(template));
            }

            if (language == null)
            {
                language = sectionService.GetLanguage(sectionRepository.GetByTicketId(ticketId));
            }

            template = FixNewLines(template);

            // Without an explicit state, the ticket's current state is used. A caller can pass a
            // different state id so the data is built for a state other than the one stored.
            if(ticketStateId == null)
            {
                ticketStateId = ticketRepository.GetById(ticketId).TicketStateId;
            }

            var data = messageTemplateRepository.GetRequesterTemplateEvaluationData(ticketId, ticketStateId.Value, language.LCID);

            // The requester link comes from a dedicated service instead of the web app URL, unlike
            // the approver and rule paths.
            var ticketDetailUrl = ticketRequesterUrlService.GetTicketDetailUrlForRequesterNotification(ticketId);

            // Requester tags such as TicketStatus, ApprovalResultWithComment and
            // CommentForRequester are expanded before the null check on data. The shared tags
            // below are replaced only when data exists.
            template = ReplaceRequesterTemplateTags(template, data, ticketId, requesterNotice, isAfterApproval);

            if (data == null)
            {
                return string.Empty;
            }
            
            template = ReplaceTemplateTags(template, ticketId, language, data, ticketDetailUrl, formatDateTimeToUniversalSortable);

            return template;
        }

        /// <summary>
        /// Renders a template for related-ticket rules with data supplied by the caller. It skips
        /// FixNewLines and the approver and requester tags, and it uses the culture from
        /// dbRepository instead of the section language. A blank or whitespace template returns the
        /// localized replacement text for an empty ticket name.
        /// </summary>
        public string EvaluateForRelatedTicketRule(string template, int ticketId, MessageDataBaseModel templateData)
        {
            Log.Trace("{Template} {TicketId}", template, ticketId);

            if (!ticketRepository.Exists(ticketId))
            {
                throw new ArgumentException($"Ticket with ID {ticketId} does not exist.");
            }

            if (string.IsNullOrWhiteSpace(template))
            {
                return Localization.ReplacementOfEmptyTicketName;
            }

            var mimerexWebUrl = propertyRepository.WebAppUrl.Value;
            if (!mimerexWebUrl.EndsWith("/"))
            {
                mimerexWebUrl += "/";
            }
            var ticketDetailUrl = string.Concat(mimerexWebUrl, "Ticket/" + ticketId.ToString());

            template = ReplaceTemplateTags(template, ticketId, dbRepository.GetCultureInfo(), templateData, ticketDetailUrl);
            return template;
        }

        /// <summary>
        /// Custom-field tags are expanded first, then the base and static tags. The
        /// universal-sortable flag only affects custom date and datetime fields.
        /// </summary>
        private string ReplaceTemplateTags(string template, int ticketId, CultureInfo language, MessageDataBaseModel templateData, string ticketDetailUrl, bool formatDateTimeToUniversalSortable = false)
        {
            template = ReplaceCustomValues(template, ticketId, language, formatDateTimeToUniversalSortable);

            template = ReplaceBaseTemplateTags(template, ticketId, templateData, language.LCID, ticketDetailUrl);

            return template;
        }

        /// <summary>
        /// Creates a ticket act that holds the approver message template in the section language,
        /// with its line breaks converted and HTML tags added, but with no tags evaluated. The act
        /// is created with the ApprovalEnter operation and the Process kind. When ignoreRights is
        /// true, the act service is asked to skip rights checks. The caller gets the created act.
        /// </summary>
        public tAct GenerateUnevaluatedComment(int approvalId, int ticketId, int personId, bool ignoreRights = false)
        {
            Log.Trace("{ApprovalId} {TicketId} {PersonId} {IgnoreRights}", new object[] { approvalId, ticketId, personId, ignoreRights });

            var language = sectionService.GetLanguage(sectionRepository.GetByTicketId(ticketId));


            var messageForApprover = messageTemplateRepository.GetMessageForApproverInLanguage(ticketId, language.LCID);
            messageForApprover = FixNewLines(messageForApprover);

            ActCreateSettings actCreateSettings = new ActCreateSettings
            {
                ActOperation = ActOperationId.ApprovalEnter,
                IgnoreRights = ignoreRights
            };


            // The act title is the localized string with the fixed id shown, in the section's
            // language.
            return actService.Create(ticketId, stringRepository.GetByIdLocalized(66, language.LCID), new HtmlTextModel(HtmlUtils.AddHtmlTags(propertyRepository, messageForApprover)), personId, null, Mimerex.API.Common.Model.Database.tActKind.ActKind.Process, actCreateSettings);
        }

        #region Evaluate Custom Values

        /// <summary>
        /// Each block finds tokens of one form, such as "[$tHdTicketCust.Cost$]". Group 1 is the
        /// whole token and group 2 is the column name, here "Cost". The lazy ".*?" stops at the
        /// first "$]", so two tokens on one line stay separate. The matches come from the template
        /// as it was before that loop began. String.Replace swaps every copy of a token at once, so
        /// a repeated token is resolved on its first match. Any exception while reading a value,
        /// such as a missing column or person, turns the token into the dash.
        /// </summary>
        private string ReplaceCustomValues(string template, int ticketId, CultureInfo language, bool formatDateTimeToUniversalSortable = false)
        {
            // The ticket is loaded once and supplies the requester, solver, section, SLA and
            // requested-for ids used by all the blocks below.
            var ticket = ticketRepository.GetById(ticketId);

            Regex reg = new Regex(@"(\[\$tHdTicketCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    template = template.Replace(match.Groups[1].Value, GetTicketCustomValueForTemplate(match.Groups[2].Value, ticketId, language, formatDateTimeToUniversalSortable));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketRequester\.tPersonCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    template = template.Replace(match.Groups[1].Value, GetPersonCustomValueForTemplate(match.Groups[2].Value, ticket.liHdTicketUserPersonId, language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketSolver\.tPersonCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    // A ticket without a solver passes 0 through GetValueOrDefault. That person id
                    // either yields no value, which gives the dash, or throws, which is caught and
                    // also gives the dash.
                    template = template.Replace(match.Groups[1].Value, GetPersonCustomValueForTemplate(match.Groups[2].Value, ticket.liHdTicketSolverPersonId.GetValueOrDefault(), language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketSolverAccount\.tAccountCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    // For the solver's account, a null or 0 solver id gives an empty string, not
                    // the dash. Otherwise the solver's organization supplies the account id.
                    template = template.Replace(match.Groups[1].Value, (ticket.liHdTicketSolverPersonId == null || ticket.liHdTicketSolverPersonId == 0) ? "": GetAccountCustomValueForTemplate(match.Groups[2].Value, personRepository.GetOrganization(ticket.liHdTicketSolverPersonId.GetValueOrDefault()).iAccountId, language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketService\.tHdSectionCust\.(.*?)\$\])");

            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    template = template.Replace(match.Groups[1].Value, GetSectionCustomValueForTemplate(match.Groups[2].Value, ticket.liHdTicketHdSectionId, language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketSLA\.tSlaCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    template = template.Replace(match.Groups[1].Value, GetSlaCustomValueForTemplate(match.Groups[2].Value, ticket.liHdTicketSlaId, language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketRequestedFor\.tPersonCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    template = template.Replace(match.Groups[1].Value, GetPersonCustomValueForTemplate(match.Groups[2].Value, ticket.RequestedForPersonId, language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketRequesterAccount\.tAccountCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    // Requester and requested-for account fields are read from the account of that
                    // person's organization.
                    template = template.Replace(match.Groups[1].Value, GetAccountCustomValueForTemplate(match.Groups[2].Value, personRepository.GetOrganization(ticket.liHdTicketUserPersonId).iAccountId, language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            reg = new Regex(@"(\[\$TicketRequestedForAccount\.tAccountCust\.(.*?)\$\])");
            foreach (Match match in reg.Matches(template))
            {
                try
                {
                    template = template.Replace(match.Groups[1].Value, GetAccountCustomValueForTemplate(match.Groups[2].Value, personRepository.GetOrganization(ticket.RequestedForPersonId).iAccountId, language));
                }
                catch
                {
                    template = template.Replace(match.Groups[1].Value, EmptyValue);
                }
            }

            return template;
        }

        /// <summary>
        /// Formats a ticket custom field according to the column's declared type: bit, float,
        /// datetime, date, user, or anything else. If the column is not found, reading its Type
        /// throws, and the caller turns the token into the dash.
        /// </summary>
        private string GetTicketCustomValueForTemplate(string columnName, int ticketId, CultureInfo language, bool formatDateTimeToUniversalSortable = false)
        {
            tColumn column = columnRepository.GetByName("tHdTicketCust", columnName);
            if (column.Type == "bit")
            {
                var value = customItemRepository.GetTicketValue(columnName, ticketId, language.LCID);
                if (value == null)
                {
                    return EmptyValue;
                }

                bool boolValue;
                // The stored bit may come back either as the string "1" or "0" or as a boolean.
                // Only "1" counts as true, and the result is the localized Yes or No.
                if (value is string)
                {
                    boolValue = value.ToString() == "1";
                }
                else
                {
                    boolValue = (bool)value; 
                }
                
                return Localization.ResourceManager.GetString(boolValue ? "Yes" : "No", language);
            }
            if (column.Type == "float")
            {
                var value = customItemRepository.GetTicketValue(columnName, ticketId, language.LCID);
                if (value == null)
                {
                    return EmptyValue;
                }
                // The value is parsed with the invariant culture and then printed in the template
                // language with the column's precision.
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture).ToLocalizedString(language.LCID, column.Precision);
            }
            if (column.Type == "datetime")
            {
                var value = customItemRepository.GetTicketDateTimeValue(columnName, ticketId);
                if (!value.HasValue)
                {
                    return EmptyValue;
                }

                // For machine-readable output, the raw stored value is printed in the "u" pattern
                // (yyyy-MM-dd HH:mm:ssZ), without time zone conversion.
                if (formatDateTimeToUniversalSortable)
                {
                    return value.Value.ToString("u");
                }

                // The stored UTC value is shifted to the section's time zone, or its fallback,
                // before formatting.
                var section = sectionRepository.GetByTicketId(ticketId);
                var timeZone = sectionService.GetTimeZoneWithFallback(section);
                var dateTimeInTimeZone = value.Value.ConvertUtcDateToLocal(timeZone);

                // ToShortDateString follows the thread's current culture, so the template language
                // is swapped in briefly and the previous culture restored afterwards. Hours and
                // minutes are always two digits, for example 9:05 becomes "09:05".
                CultureInfo cultureBookmark = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = language;
                var result = string.Format("{0} {1}:{2}", dateTimeInTimeZone.ToShortDateString(), dateTimeInTimeZone.Hour.ToString("00"), dateTimeInTimeZone.Minute.ToString("00"));
                Thread.CurrentThread.CurrentCulture = cultureBookmark;
                return result;
            }
            // Date-only fields are not converted to a time zone. Only the date part is printed,
            // either as yyyy-MM-dd or as the language's short date.
            if (column.Type == "date")
            {
                var value = customItemRepository.GetTicketDateTimeValue(columnName, ticketId);
                if (!value.HasValue)
                {
                    return EmptyValue;
                }

                if (formatDateTimeToUniversalSortable)
                {
                    return value.Value.ToString("yyyy-MM-dd");
                }

                CultureInfo cultureBookmark = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = language;
                var result = string.Format("{0}", value.Value.ToShortDateString());
                Thread.CurrentThread.CurrentCulture = cultureBookmark;
                return result;
            }
            // User columns hold a person id. The column already loaded is passed on, so
            // ProcessCustValue does not look it up again.
            if (column.Type == "user")
            {
                var value = customItemRepository.GetTicketValue(columnName, ticketId, language.LCID);
                if (value == null)
                {
                    return EmptyValue;
                }
                return ProcessCustValue(value, "tHdTicketCust", columnName, language, column);
            }
            else
            {
                // Any other type is printed as text with ReplaceURLWithHtmlLink applied.
                var value = customItemRepository.GetTicketValue(columnName, ticketId, language.LCID);
                if (value == null)
                    return EmptyValue;
                return value.ToString().ReplaceURLWithHtmlLink();
            }
        }

        /// <summary>
        /// Person, section, SLA and account fields share one pattern. A null value gives the dash.
        /// Otherwise ProcessCustValue formats it by its column type in the given table, and the
        /// result goes through ReplaceURLWithHtmlLink.
        /// </summary>
        private string GetPersonCustomValueForTemplate(string columnName, int personId, CultureInfo language)
        {
            var value = customItemRepository.GetPersonValue(columnName, personId);
            if (value == null)
            {
                return EmptyValue;
            }
            return ProcessCustValue(value, "tPersonCust", columnName, language).ReplaceURLWithHtmlLink();
        }

        private string GetSectionCustomValueForTemplate(string columnName, int sectionId, CultureInfo language)
        {
            var value = customItemRepository.GetSectionValue(columnName, sectionId);
            if (value == null)
            {
                return EmptyValue;
            }
            return ProcessCustValue(value, "tHdSectionCust", columnName, language).ReplaceURLWithHtmlLink();
        }

        private string GetSlaCustomValueForTemplate(string columnName, int slaId, CultureInfo language)
        {
            var value = customItemRepository.GetSlaValue(columnName, slaId);
            if (value == null)
            {
                return EmptyValue;
            }
            return ProcessCustValue(value, "tSlaCust", columnName, language).ReplaceURLWithHtmlLink();
        }

        private string GetAccountCustomValueForTemplate(string columnName, int accountId, CultureInfo language)
        {
            var value = customItemRepository.GetAccountValue(columnName, accountId);
            if (value == null)
            {
                return EmptyValue;
            }
            return ProcessCustValue(value, "tAccountCust", columnName, language).ReplaceURLWithHtmlLink();
        }
        #endregion

        /// <summary>
        /// Only an approver data model is used; any other model, including null, returns the
        /// template unchanged. Each tag is handled only when the template contains it, so the
        /// section and time zone lookups are skipped for templates without an expiration tag.
        /// </summary>
        private string ReplaceApprovalTemplateTags(string template, int ticketId, MessageDataBaseModel data, HtmlTextModel commentForApprover)
        {
            if (!(data is MessageForApproverDataModel messageForApproverData))
            {
                return template;
            }

            //Add spans
            if (template.Contains(TemplateExtensions.Wrap("ApprovalStepExpirationTime")))
            {
                var section = sectionRepository.GetByTicketId(ticketId);
                var timeZone = sectionService.GetTimeZoneWithFallback(section);
                var dti = sectionService.GetLanguage(section).DateTimeFormat;

                // The UTC expiration time is shown in the section's time zone, using the section
                // language's date format and including the zone. No expiration gives the dash.
                var text = messageForApproverData.ExpirationTime != null ? ((DateTime)messageForApproverData.ExpirationTime).ConvertUtcDateToLocal(timeZone).ToStringWithTimeZone(timeZone, dti, true) : EmptyValue;
                template = template.Replace(TemplateExtensions.Wrap("ApprovalStepExpirationTime"), "<span id=\"" + ApprovalStepExpirationTimeSpanId + "\">" + text + "</span>");
            }

            if (template.Contains(TemplateExtensions.Wrap("ApprovalStepCurrentApprovers")))
            {
                var currentApprovers = messageForApproverData.CurrentApprovers;
                if(currentApprovers is not null)
                {
                    // The last two characters are cut from the approver list, for example "Ann,
                    // Bob, " becomes "Ann, Bob". A string shorter than two characters, or null, is
                    // left as it is, and null leaves the span empty.
                    if(currentApprovers.Length >= 2)
                    {
                        currentApprovers = currentApprovers.Remove(currentApprovers.Length - 2);
                    }
                }

                template = template.Replace(TemplateExtensions.Wrap("ApprovalStepCurrentApprovers"), "<span id=\"" + ApprovalStepCurrentApproversSpanId + "\">" + currentApprovers + "</span>");
            }

            //Add divs including unique IDs
            if (template.Contains(TemplateExtensions.Wrap("ApprovalByForm")))
            {
                template = template.Replace(TemplateExtensions.Wrap("ApprovalByForm"), "<div id=\"" + ApprovalStepApproveByFormButtonDivId + "\"></div>");
            }

            if (template.Contains(TemplateExtensions.Wrap("ApprovalByEmail")))
            {
                template = template.Replace(TemplateExtensions.Wrap("ApprovalByEmail"), "<div id=\"" + ApprovalStepApproveByEmailButtonDivId + "\"></div>");
            }

            //CommentForApprover      
            if (template.Contains(TemplateExtensions.Wrap("CommentForApprover")))
            {
                // The comment is passed through StripJavaScript, then newlines become `<br />`,
                // and only its body is placed inside an article with a fixed id. No comment gives
                // the dash.
                var commentAfterSanitisation = (commentForApprover != null ? commentForApprover.HtmlText.StripJavaScript(true) : null) ?? EmptyValue;
                var commentForApproverHtml = commentAfterSanitisation;
                commentForApproverHtml = commentForApproverHtml.Replace("\n", "<br />");

                template = template.Replace(TemplateExtensions.Wrap("CommentForApprover"), $"<article id=\"{ApprovalCommentForApproverContentDivId}\">{commentForApproverHtml.ExtractBody()}</article>");
            }

            if (template.Contains(TemplateExtensions.Wrap("MessageForRequester")))
            {
                // The requester message is read by property name from the model, reduced to its
                // body, and wrapped in a div whose id is the id of the act that message came from.
                var messageForRequester = MessageDataBaseModel.GetPropertyValueByName("MessageForRequesterHtml", messageForApproverData);
                messageForRequester = "<div class=\"Approval_ActConten\" id=\"" + $"{messageForApproverData.MessageForRequesterActId}" + "\">" + messageForRequester.ExtractBody() + "</div>";
                template = template.Replace(TemplateExtensions.Wrap("MessageForRequester"), messageForRequester);
            }
            
            return template;
        }

        /// <summary>
        /// The data is cast with "as", so a model that is not a requester model reaches
        /// GetPropertyValueByName as null.
        /// </summary>
        private string ReplaceRequesterTemplateTags(string template, MessageDataBaseModel data, int ticketId, HtmlTextModel requesterNotice, bool isAfterApproval)
        {
            var requesterData = data as MessageForRequesterDataModel;

            if (template.Contains(TemplateExtensions.Wrap("TicketStatus")))
            {
                string ticketStatus = MessageDataBaseModel.GetPropertyValueByName("TicketStatus", requesterData);
                template = template.Replace(TemplateExtensions.Wrap("TicketStatus"), ticketStatus);
            }

            if (template.Contains(TemplateExtensions.Wrap("ApprovalResultWithComment")))
            {
                var emptyApprovalResultWithComment = $"<div class=\"Approval_ActConten\">{EmptyValue}</div>";
                // Outside an after-approval notification, the tag becomes a result div containing
                // only the dash, and the approval repository is not queried.
                string approvalResultWithComment = isAfterApproval ? GetLastApprovalResultWithComment(ticketId) : emptyApprovalResultWithComment;
                template = template.Replace(TemplateExtensions.Wrap("ApprovalResultWithComment"), approvalResultWithComment);
            }

            if (template.Contains(TemplateExtensions.Wrap("CommentForRequester")))
            {
                template = template.Replace(TemplateExtensions.Wrap("CommentForRequester"), AddCommentToNotificationForRequester(requesterNotice));
            }

            return template;
        }

        /// <summary>
        /// Always returns a div with the fixed comment id. It holds the body of the notice when
        /// that body is non-empty, and the dash when the notice is null, has empty HTML, or has an
        /// empty body.
        /// </summary>
        public string AddCommentToNotificationForRequester(HtmlTextModel requesterNotice)
        {
            string commentForRequester = null;
            string commentForRequesterContent = "";

            if (requesterNotice != null && !string.IsNullOrEmpty(requesterNotice.HtmlText))
            {
                commentForRequesterContent = requesterNotice.HtmlText.ExtractBody();
            }

            if (!string.IsNullOrEmpty(commentForRequesterContent))
            {
                commentForRequester = $"<div id=\"{NotificationForRequesterCommentForRequesterDivId}\">{commentForRequesterContent}</div>";
            }
            else
            {
                commentForRequester = $"<div id=\"{NotificationForRequesterCommentForRequesterDivId}\">{EmptyValue}</div>";
            }

            return commentForRequester;
        }

        /// <summary>
        /// Builds a localized result sentence followed by a result div. Accepted and Rejected add
        /// the approver's comment, while Expired and Canceled add only the sentence with an empty
        /// div. Any other result gives no sentence and a div with the dash. For example, Expired
        /// yields the expired text followed by an empty div.
        /// </summary>
        public string GetLastApprovalResultWithComment(int ticketId)
        {
            var approvalCommentText = string.Empty;
            string content = string.Empty;

            (Mimerex.API.Common.Model.Database.tHdTicketApprovalItem.ApprovalResult approvalResult, string approvalComment) = messageTemplateRepository.GetRequesterTemplateApprovalResultComment(ticketId);

            switch (approvalResult)
            {
                case Mimerex.API.Common.Model.Database.tHdTicketApprovalItem.ApprovalResult.Accepted:
                    approvalCommentText = Localization.RequestWasApprovedWithComment;
                    content = approvalComment;
                    break;
                case Mimerex.API.Common.Model.Database.tHdTicketApprovalItem.ApprovalResult.Rejected:
                    approvalCommentText = Localization.RequestWasRejectedWithComment;
                    content = approvalComment;
                    break;
                case Mimerex.API.Common.Model.Database.tHdTicketApprovalItem.ApprovalResult.Expired:
                    approvalCommentText = Localization.RequestApprovingExpired;
                    break;
                case Mimerex.API.Common.Model.Database.tHdTicketApprovalItem.ApprovalResult.Canceled:
                    approvalCommentText = Localization.RequestApprovingWasCanceled;
                    break;
                default:
                    content = EmptyValue;
                    break;
            }

            // A null comment is treated as empty before its body is extracted.
            return $"{approvalCommentText}<div class=\"Approval_ActConten\">{(content ?? string.Empty).ExtractBody()}</div>";
        }

        /// <summary>
        /// Wraps the latest important message in a div tagged with its act id. When there is no
        /// message HTML, the dash is used.
        /// </summary>
        public string GetLatestImportantMessage(int ticketId)
        {
            (var actId, var htmlString) = messageTemplateRepository.GetLatestImportantMessage(ticketId);

            if (string.IsNullOrEmpty(htmlString))
            {
                htmlString = EmptyValue;
            }
            return $"<div data-act-id=\"{actId}\">{htmlString.ExtractBody()}</div>";
        }

        /// <summary>
        /// Builds the ticket summary table. Details are loaded as the system person in the given
        /// locale, and the creation date and deadline are shifted from UTC to the section's time
        /// zone before the rows are generated.
        /// </summary>
        private string GetTicketInfoTable(int ticketId, int localeId)
        {
            var ticketInfo = ticketRepository.GetTicketDetailsModel(ticketId, personRepository.GetSystem().iPersonId, localeId);

            var ticket = sectionRepository.GetByTicketId(ticketId);
            var timeZone = sectionService.GetTimeZoneWithFallback(ticket);

            if (ticketInfo.dHdTicket != null)
            {
                ticketInfo.dHdTicket = ((DateTime)ticketInfo.dHdTicket).ConvertUtcDateToLocal(timeZone);
            }

            if (ticketInfo.dHdTicketDeadline != null)
            {
                ticketInfo.dHdTicketDeadline = ((DateTime)ticketInfo.dHdTicketDeadline).ConvertUtcDateToLocal(timeZone);
            }

            string ticketInfoTable = "";
            ticketInfoTable += "<table class=\"ticket_table_body\"><tr><td colspan=\"2\" class=\"ticket_table_header\">";
            // The requester, account, title and message tag are HTML-encoded. The account is
            // appended after a comma only when it is not empty.
            ticketInfoTable += $"<span class=\"ticket_table_header_title_font\">{WebUtility.HtmlEncode(ticketInfo.sHdTicketUser)}";
            if (!string.IsNullOrEmpty(ticketInfo.sUserAccount))
            {
                ticketInfoTable += $", {WebUtility.HtmlEncode(ticketInfo.sUserAccount)}";
            }
            ticketInfoTable += $"</span><br><span class =\"ticket_table_header_name_font\">{WebUtility.HtmlEncode(ticketInfo.sHdTicket + " (" + ticketInfo.sHdTicketMessageTag + ")")}";
            ticketInfoTable += "</span></td></tr>";

            // Only rows with a non-empty value are shown. Each value is HTML-encoded, while the
            // label is inserted as it is.
            foreach (var row in TicketInfoTableRowModel.GetTicketInfoTableRows(ticketInfo))
            {
                if (!string.IsNullOrEmpty(row.Value))
                {
                    ticketInfoTable += $"<tr class=\"ticket_table_font\"><td width=\"22%\" class=\"ticket_table_cell\">";
                    ticketInfoTable += $"{row.Label}: </td><td>{WebUtility.HtmlEncode(row.Value)}</td></tr>";
                }
            }
            // The link appends "/Ticket/{id}" to the stored web app URL.
            var mimerexWebUrl = propertyRepository.WebAppUrl.Value;
            var ticketDetailUrl = mimerexWebUrl + "/Ticket/" + ticketId.ToString();
            ticketInfoTable += $"<tr class=\"ticket_table_font\"><td colspan=\"2\" align=\"right\"><a class=\"url_style\" href=\"{ticketDetailUrl}\" target=\"_blank\">{Localization.Details}</a></td></tr></table>";
            return ticketInfoTable;
        }

        /// <summary>
        /// Replaces the shared tags. Each dynamic tag is computed only when the template contains
        /// it, so the lookups for feedback URLs, column values, objects and accounts are skipped
        /// for templates that do not use them. Static tags are applied last from
        /// StaticTemplateTags.
        /// </summary>
        private string ReplaceBaseTemplateTags(string template, int ticketId, MessageDataBaseModel data, int localeId, string ticketDetailUrl)
        {
            if (template.Contains(TemplateExtensions.Wrap("TicketMessageTagLink")))
            {
                string ticketMessageTag = data.TicketMessageTag;
                template = template.Replace(TemplateExtensions.Wrap("TicketMessageTagLink"), "<a target=\"_blank\" href =\"" + ticketDetailUrl + "\">" + ticketMessageTag + "</a>");
            }

            if (template.Contains(TemplateExtensions.Wrap("TicketUrl")))
            {
                template = template.Replace(TemplateExtensions.Wrap("TicketUrl"), "<a target=\"_blank\" href =\"" + ticketDetailUrl + "\">" + ticketDetailUrl + "</a>");
            }

            if (template.Contains(TemplateExtensions.Wrap("TicketInfo")))
            {
                template = template.Replace(TemplateExtensions.Wrap("TicketInfo"), GetTicketInfoTable(ticketId, localeId));
            }

            if (template.Contains(TemplateExtensions.Wrap("FeedbackUrl")))
            {
                // The ticket service is created just for this call. An empty feedback URL gives
                // the dash, not an empty link.
                var feedbackUrl = ticketServiceFactory.Create().GetFeedbackUrl(ticketId);
                var ticketDetailsHtml = !string.IsNullOrEmpty(feedbackUrl) ? "<a target=\"_blank\" href =\"" + feedbackUrl + "\">" + feedbackUrl + "</a>" : EmptyValue;
                template = template.Replace(TemplateExtensions.Wrap("FeedbackUrl"), ticketDetailsHtml);
            }

            if (template.Contains(TemplateExtensions.Wrap("Impact")))
            {
                // Impact, urgency and priority store a column value id. The localized list for
                // that column is searched for the matching id, and its short label is used. No
                // list or no match gives the dash.
                var impactValue = columnValueService.LocalizedValues(columnRepository.GetId("tHdTicket", "Impact"), localeId)?.FirstOrDefault(x => x.iColumnValueId == data.Impact)?.LocalizedColumnValueShort ?? EmptyValue;
                template = template.Replace(TemplateExtensions.Wrap("Impact"), impactValue);
            }

            if (template.Contains(TemplateExtensions.Wrap("Urgency")))
            {
                var urgencyValue = columnValueService.LocalizedValues(columnRepository.GetId("tHdTicket", "Urgency"), localeId)?.FirstOrDefault(x => x.iColumnValueId == data.Urgency)?.LocalizedColumnValueShort ?? EmptyValue;
                template = template.Replace(TemplateExtensions.Wrap("Urgency"), urgencyValue);
            }

            if (template.Contains(TemplateExtensions.Wrap("Priority")))
            {
                var priorityValue = columnValueService.LocalizedValues(columnRepository.GetId("tHdTicket", "Priority"), localeId)?.FirstOrDefault(x => x.iColumnValueId == data.Priority)?.LocalizedColumnValueShort ?? EmptyValue;
                template = template.Replace(TemplateExtensions.Wrap("Priority"), priorityValue);
            }

            if (template.Contains(TemplateExtensions.Wrap("Objects")))
            {
                string objects = "";
                // Linked object names are joined with ", ". A node that cannot be loaded adds an
                // empty name, and a ticket with no links leaves the tag empty rather than the
                // dash.
                foreach (int id in ticketNodeRepository.GetLinkedNodes(Convert.ToInt32(data.TicketId)))
                {
                    string returnedName = nodeRepository.GetById(id)?.txtName ?? string.Empty;
                    objects = string.IsNullOrEmpty(objects) ? returnedName : objects + ", " + returnedName;
                }
                template = template.Replace(TemplateExtensions.Wrap("Objects"), objects);
            }

            if (template.Contains(TemplateExtensions.Wrap("ObjectsPath")))
            {
                string objectsPath = "";
                foreach (int id in ticketNodeRepository.GetLinkedNodes(Convert.ToInt32(data.TicketId)))
                {
                    var path = nodeRepository.GetById(id);
                    // Each entry is the node's path, a slash, then its name. A missing node still
                    // contributes a lone "/".
                    string returnedPath = path?.txtPath + "/" + path?.txtName;
                    objectsPath = string.IsNullOrEmpty(objectsPath) ? returnedPath : objectsPath + ", " + returnedPath;
                }
                template = template.Replace(TemplateExtensions.Wrap("ObjectsPath"), objectsPath);
            }

            if (template.Contains(TemplateExtensions.Wrap("RelatedAccountId")))
            {
                // A missing related account id becomes 0. When no account is found for that id,
                // the dash is used.
                var relatedAccountValue = accountRepository.GetById(data.RelatedAccountId.GetValueOrDefault())?.sAccount ?? EmptyValue;
                template = template.Replace(TemplateExtensions.Wrap("RelatedAccountId"), relatedAccountValue);
            }

            if (template.Contains(TemplateExtensions.Wrap("LatestImportantMessage")))
            {
                var htmlString = GetLatestImportantMessage(ticketId);
                template = template.Replace(TemplateExtensions.Wrap("LatestImportantMessage"), htmlString);
            }

            //ADD STATIC TAGS 
            foreach (KeyValuePair<string, string> pair in StaticTemplateTags)
            {
                var value = MessageDataBaseModel.GetPropertyValueByName(pair.Value, data);
                if (pair.Value == "OriginalMessageHtml")
                {
                    value = "<div class=\"Approval_ActConten\" id=\"" + $"{data.OriginalMessageActId}" + "\">" + value.ExtractBody() + "</div>";
                }
                template = template.Replace(pair.Key, value);
            }

            return template;
        }

        /// <summary>
        /// Converts CRLF, CR and LF to `&lt;br&gt;`, in that order, so "a\r\nb" becomes
        /// "a&lt;br&gt;b" rather than two breaks. The `&lt;br&gt;` right after the OriginalMessage,
        /// MessageForRequester and ApprovalResultWithComment tags is then dropped, because those
        /// tags expand to divs.
        /// </summary>
        private string FixNewLines(string template)
        {
            template = template.Replace("\r\n", "<br>").Replace("\r", "<br>").Replace("\n", "<br>");
            template = template.Replace(TemplateExtensions.Wrap("OriginalMessage") + "<br>", TemplateExtensions.Wrap("OriginalMessage"));
            template = template.Replace(TemplateExtensions.Wrap("MessageForRequester") + "<br>", TemplateExtensions.Wrap("MessageForRequester"));
            template = template.Replace(TemplateExtensions.Wrap("ApprovalResultWithComment") + "<br>", TemplateExtensions.Wrap("ApprovalResultWithComment"));
            return template;
        }

        /// <summary>
        /// Formats a custom value by its column type. A user id is replaced by the person's name,
        /// or the dash if the id is not a number or no person is found. A float is parsed
        /// invariantly and localized with the column's precision. A bit is read from "1" or "0" or
        /// from a boolean string such as "True" and shown as localized Yes or No. Any other type is
        /// printed with ToString.
        /// </summary>
        private string ProcessCustValue(object value, string tableName, string columnName, CultureInfo language, tColumn columnDefinition = null)
        {
            if (columnDefinition == null)
            {
                columnDefinition = columnRepository.GetByName(tableName, columnName);
            }
            if (columnDefinition.Type == "user")
            {
                if (int.TryParse(value.ToString(), out int userId))
                {
                    var user = personRepository.GetById(userId);
                    if (user != null)
                    {
                        return user.sPerson;
                    }
                    return EmptyValue;
                }
                return EmptyValue;
            }
            if (columnDefinition.Type == "float")
            {
                return Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture).ToLocalizedString(language.LCID, columnDefinition.Precision);
            }
            if (columnDefinition.Type == "bit")
            {
                bool bValue = value.ToString() == "1" || value.ToString() == "0" ? value.ToString() == "1" : Convert.ToBoolean(value.ToString());
                return Localization.ResourceManager.GetString(bValue ? "Yes" : "No", language);
            }
            return value.ToString();
        }
        
        /// <summary>
        /// Maps each wrapped static tag to the name of the data-model property that fills it.
        /// ReplaceBaseTemplateTags reads these in dictionary order.
        /// </summary>
        public static Dictionary<string, string> StaticTemplateTags { get; } = new Dictionary<string, string>
        {            
            {TemplateExtensions.Wrap("TicketID"), "TicketId"},
            {TemplateExtensions.Wrap("TicketMessageTag"), "TicketMessageTag"},
            {TemplateExtensions.Wrap("OriginalMessage"), "OriginalMessageHtml"},
            {TemplateExtensions.Wrap("OriginalMessageSubject"), "OriginalMessageSubject"},
            {TemplateExtensions.Wrap("TicketServiceProcess"), "TicketServiceProcess"},
            {TemplateExtensions.Wrap("TicketRequesterEmail"), "TicketRequesterEmail"},
            {TemplateExtensions.Wrap("TicketRequesterName"), "TicketRequesterName"},
            {TemplateExtensions.Wrap("TicketService"), "TicketService"},
            {TemplateExtensions.Wrap("TicketServicePhone"), "TicketServicePhone"},
            {TemplateExtensions.Wrap("TicketSolverEmail"), "TicketSolverEmail"},
            {TemplateExtensions.Wrap("TicketSolverName"), "TicketSolverName"},
            {TemplateExtensions.Wrap("TicketTitle"), "TicketTitle"},
            {TemplateExtensions.Wrap("TicketStatus"), "TicketStatus"},
            {TemplateExtensions.Wrap("FirstReactionDeadline"), "FirstReactionDeadline"},
            {TemplateExtensions.Wrap("TicketDeadline"), "TicketDeadline"},
            {TemplateExtensions.Wrap("OriginalMessageAttachmentList"), "OriginalMessageAttachmentList"},
            {TemplateExtensions.Wrap("TicketRequesterMobile"), "TicketRequesterMobile"},
            {TemplateExtensions.Wrap("TicketRequesterEmail2"), "TicketRequesterEmail2"},
            {TemplateExtensions.Wrap("TicketRequesterPhoneToWork"), "TicketRequesterPhoneToWork"},
            {TemplateExtensions.Wrap("TicketRequesterPhoneToWork2"), "TicketRequesterPhoneToWork2"},
            {TemplateExtensions.Wrap("TicketRequesterOtherContacts"), "TicketRequesterOtherContacts"},
            {TemplateExtensions.Wrap("TicketRequesterDepartment"), "TicketRequesterDepartment"},
            {TemplateExtensions.Wrap("TicketRequesterPosition"), "TicketRequesterPosition"},
            {TemplateExtensions.Wrap("TicketRequesterOffice"), "TicketRequesterOffice"},
            {TemplateExtensions.Wrap("TicketRequesterManagerName"), "TicketRequesterManagerName"},
            {TemplateExtensions.Wrap("TicketRequesterPersonalNumber"), "TicketRequesterPersonalNumber"},
            {TemplateExtensions.Wrap("TicketRequesterAccountName"), "TicketRequesterAccountName"},
            {TemplateExtensions.Wrap("TicketSolverMobile"), "TicketSolverMobile"},
            {TemplateExtensions.Wrap("TicketSolverEmail2"), "TicketSolverEmail2"},
            {TemplateExtensions.Wrap("TicketSolverPhoneToWork"), "TicketSolverPhoneToWork"},
            {TemplateExtensions.Wrap("TicketSolverPhoneToWork2"), "TicketSolverPhoneToWork2"},
            {TemplateExtensions.Wrap("TicketSolverOtherContacts"), "TicketSolverOtherContacts"},
            {TemplateExtensions.Wrap("TicketSolverDepartment"), "TicketSolverDepartment"},
            {TemplateExtensions.Wrap("TicketSolverPosition"), "TicketSolverPosition"},
            {TemplateExtensions.Wrap("TicketSolverOffice"), "TicketSolverOffice"},
            {TemplateExtensions.Wrap("TicketSolverManagerName"), "TicketSolverManagerName"},
            {TemplateExtensions.Wrap("TicketSolverPersonalNumber"), "TicketSolverPersonalNumber"},
            {TemplateExtensions.Wrap("TicketSolverAccountName"), "TicketSolverAccountName"},
            {TemplateExtensions.Wrap("TicketSLA"), "TicketSla"},
            {TemplateExtensions.Wrap("TicketRequestedForEmail"), "TicketRequestedForEmail"},
            {TemplateExtensions.Wrap("TicketRequestedForName"), "TicketRequestedForName"},
            {TemplateExtensions.Wrap("TicketRequestedForMobile"), "TicketRequestedForMobile"},
            {TemplateExtensions.Wrap("TicketRequestedForEmail2"), "TicketRequestedForEmail2"},
            {TemplateExtensions.Wrap("TicketRequestedForPhoneToWork"), "TicketRequestedForPhoneToWork"},
            {TemplateExtensions.Wrap("TicketRequestedForPhoneToWork2"), "TicketRequestedForPhoneToWork2"},
            {TemplateExtensions.Wrap("TicketRequestedForOtherContacts"), "TicketRequestedForOtherContacts"},
            {TemplateExtensions.Wrap("TicketRequestedForDepartment"), "TicketRequestedForDepartment"},
            {TemplateExtensions.Wrap("TicketRequestedForPosition"), "TicketRequestedForPosition"},
            {TemplateExtensions.Wrap("TicketRequestedForOffice"), "TicketRequestedForOffice"},
            {TemplateExtensions.Wrap("TicketRequestedForManagerName"), "TicketRequestedForManagerName"},
            {TemplateExtensions.Wrap("TicketRequestedForPersonalNumber"), "TicketRequestedForPersonalNumber"},
            {TemplateExtensions.Wrap("TicketRequestedForAccountName"), "TicketRequestedForAccountName"}
        };

        public const string ApprovalMailSubjectDecisionTagApprove = "approve";
        public const string ApprovalMailSubjectDecisionTagReject = "reject";
    }
}
