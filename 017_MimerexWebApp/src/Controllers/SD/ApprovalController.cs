/*
 * Produces the text an approver sees for an approval step, either as the live message for one
 * approval item or as a preview built from a ticket state's localized template. The live path
 * reads a ready message, adds HTML tags and opens links in a new window. The preview path picks a
 * template by language priority, evaluates its placeholders against the ticket, then swaps each
 * automatically filled part for a localized notice. Both paths rewrite [$cid:N$] markers into
 * document URLs, and both wrap their work in ConnectionScope.Get().
 */
using System.Text.RegularExpressions;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Infrastructure;
using Microsoft.AspNetCore.Mvc;
using Mimerex.Global;
using Mimerex.WebApp.Resources;
using Dapper;
using Microsoft.AspNetCore.Authorization;
using Mimerex.WebApp.Infrastructure.Attributes;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Controllers.SD
{
    [AccessAuthorize(RequiredModules = AccessAuthorizeAttribute.ModulesCombination.SD)]
    public class ApprovalController : Mimerex.WebApp.Infrastructure.Controller
    {
        public ApprovalController()
            : base("tickets", AppIds.SD)
        {
        }

        /// <summary>
        /// Returns the current person's actual message for the given approval item as a UTF-8 HTML
        /// content result.
        /// </summary>
        public ActionResult GetMessageForApprover(int approvalItemId)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Reads through the legacy connection and transaction of the same scope.
                var txt = Hd.Approval.GetActualMessageForApproverForApprovalStep(scope.LegacyConnection, scope.LegacyTransaction, approvalItemId, PersonPrincipal.CurrentPersonId, false, false);
                txt = tAct.AddHtmlTags(txt, null, true, false);
                // The resolved "Document/Get/$1" string serves as the replacement pattern, so $1
                // takes the captured digits; for example "[$cid:42$]" becomes the path ending in
                // Document/Get/42.
                txt = Regex.Replace(txt, @"\[\$cid:([0-9]+)\$\]", UrlHelper.Content(@"Document/Get/$1"));

                // Sets every link's target to "_blank" before the HTML is sent.
                return this.Content(StringLib.SetLinksTarget(txt, "_blank"), "text/html", System.Text.Encoding.UTF8);
            }
        }

        /// <summary>
        /// Show preview of the message for approver.
        /// </summary>
        public ActionResult ShowMessageForApproverPreview(int ticketId, int stateId)
        {
            // The scope is not used directly here; the static helper calls ConnectionScope.Get()
            // itself.
            using (ConnectionScope.Get())
            {
                // Builds the preview for the signed-in person, so their language counts first.
                string txt = GetMessageForApproverForState(ticketId, stateId, PersonPrincipal.CurrentPersonId);
                txt = Regex.Replace(txt, @"\[\$cid:([0-9]+)\$\]", UrlHelper.Content(@"Document/Get/$1"));

                return PartialView("_MessageForApproverPreview", txt);
            }
        }

        /// <summary>
        /// Gets message for approver. Considering 
        /// 1. view/translate for person, for person language
        /// 2. view/translate for person, for default localization
        /// 3. view invariant
        /// </summary>
        public static string GetMessageForApproverForState(int ticketId, int stateId, int personId = 0)
        {
            // Read before the scope opens; it feeds the last fallback branch of the query.
            int defaultLocaleId = tLocale.GetDefaultDbLocaleId();

            using (var scope = ConnectionScope.Get())
            {
                // Each union branch tags its row with an Order: 0 for the person's locale, 1 for
                // the section's default language, 2 for the database default locale, and top 1 by
                // Order keeps the best match. For example, if the person has no locale set but the
                // section has a default language with a template row, the Order 1 row wins.
                // Removed states and states that are not approval states are never returned.
                string msgForApproverTemplate = scope.Connection.QueryFirstOrDefault<string>(@"
                select top 1 template 
                from 
                (
                    select 
		                ts.LocalizedMessageForApproverTemplate as template,
		                0 as [Order]
                    from 
		                vTicketStateLoc ts
		                inner join tHdSection s on s.TicketTypeId = ts.TicketTypeId
		                inner join tHdTicket t on t.liHdTicketHdSectionId = s.iHdSectionId
		                inner join tPerson p on p.iPersonId = @personId
                    where t.iHdTicketId = @ticketId 
		                and ts.id = @stateId 
		                and ts.IsApprovalState = 1 
                        and ts.Removed IS NULL
		                and p.iPersonLocaleId is not null
		                and ts.TicketStateLocaleId = p.iPersonLocaleId

	                union

	                select 
		                ts.LocalizedMessageForApproverTemplate as template,
		                1 as [Order]
                    from 
		                vTicketStateLoc ts
		                inner join tHdSection s on s.TicketTypeId = ts.TicketTypeId
		                inner join tHdTicket t on t.liHdTicketHdSectionId = s.iHdSectionId
                    where t.iHdTicketId = @ticketId 
		                and ts.id = @stateId 
                        and ts.Removed IS NULL
		                and ts.IsApprovalState = 1 
		                and s.DefaultLanguageId is not null
		                and ts.TicketStateLocaleId = s.DefaultLanguageId

	                union

	                select 
		                ts.LocalizedMessageForApproverTemplate as template,
		                2 as [Order]
                    from 
		                vTicketStateLoc ts
		                inner join tHdSection s on s.TicketTypeId = ts.TicketTypeId
		                inner join tHdTicket t on t.liHdTicketHdSectionId = s.iHdSectionId
                    where t.iHdTicketId = @ticketId 
		                and ts.id = @stateId 
                        and ts.Removed IS NULL
		                and ts.IsApprovalState = 1 
		                and ts.TicketStateLocaleId = @defaultLocaleId
                ) msg
                order by msg.[Order]
            ", new { ticketId, stateId, personId, defaultLocaleId }, scope.Transaction);

                // No matching row in any of the three branches means no preview.
                if (msgForApproverTemplate == null)
                    return string.Empty;
                // Turns CRLF pairs into <br> so line breaks survive when the text is shown as
                // HTML.
                msgForApproverTemplate = msgForApproverTemplate.Replace("\r\n", "<br>");
                // This culture drives both placeholder evaluation and the localized notices below.
                var culture = Hd.Db.GetPersonLanguageOrDefault(scope.LegacyConnection, scope.LegacyTransaction, personId);
                msgForApproverTemplate = Mimerex.API.SD.MessageTemplate.EvaluateMessageForApprover(msgForApproverTemplate, ticketId, null, culture, null);

                // The Contains test skips the regex when the marker is absent. The lazy .*?
                // replaces only the content up to the first closing tag, and $1 and $3 keep the
                // opening and closing tags. Without RegexOptions.Singleline, . does not cross
                // newline characters.
                if (msgForApproverTemplate.Contains("MimerexApprovalStepCurrentApprovers"))
                {
                    Regex regexCurrentApprovers = new Regex(@"(<span id=""MimerexApprovalStepCurrentApprovers"">)(.*?)(</span>)");
                    msgForApproverTemplate = regexCurrentApprovers.Replace(msgForApproverTemplate, @"$1<i>&lt;" + Localization.ResourceManager.GetString("DoNotChangeWillBeAddedAutomatically", culture) + @"&gt;</i>$3");
                }

                // Same treatment as the current approvers span, for the expiration time.
                if (msgForApproverTemplate.Contains("MimerexApprovalStepExpirationTime"))
                {
                    Regex regexExpirationTime = new Regex(@"(<span id=""MimerexApprovalStepExpirationTime"">)(.*?)(</span>)");
                    msgForApproverTemplate = regexExpirationTime.Replace(msgForApproverTemplate, @"$1<i>&lt;" + Localization.ResourceManager.GetString("DoNotChangeWillBeAddedAutomatically", culture) + @"&gt;</i>$3");
                }

                // Buttons sit in div elements and use their own resource key for the notice.
                if (msgForApproverTemplate.Contains("MimerexApprovalStepApproveByFormButton"))
                {
                    Regex regexFormButton = new Regex(@"(<div id=""MimerexApprovalStepApproveByFormButton"">)(.*?)(</div>)");
                    msgForApproverTemplate = regexFormButton.Replace(msgForApproverTemplate, @"$1<i>&lt;" + Localization.ResourceManager.GetString("DoNotChangeFormButtonWillBeAddedAutomatically", culture) + @"&gt;</i>$3");
                }
                // Same as the form button, with the email button's resource key.
                if (msgForApproverTemplate.Contains("MimerexApprovalStepApproveByEmailButton"))
                {
                    Regex regexFormButton = new Regex(@"(<div id=""MimerexApprovalStepApproveByEmailButton"">)(.*?)(</div>)");
                    msgForApproverTemplate = regexFormButton.Replace(msgForApproverTemplate, @"$1<i>&lt;" + Localization.ResourceManager.GetString("DoNotChangeEmailButtonWillBeAddedAutomatically", culture) + @"&gt;</i>$3");
                }

                // Unlike the cases above, the whole article element is replaced, tags included, by
                // a span carrying the preview class.
                if (msgForApproverTemplate.Contains("MimerexApprovalCommentForApproverContent"))
                {
                    Regex regexCommentForApprover = new Regex(@"<article id=""MimerexApprovalCommentForApproverContent"">.*?</article>");
                    msgForApproverTemplate = regexCommentForApprover.Replace(msgForApproverTemplate, @"<span class=""MimerexApprovalCommentForApproverPreview"">&lt;" + Localization.ResourceManager.GetString("CommentForApprover", culture) + @"&gt;</span>");
                }

                return msgForApproverTemplate;
            }
        }
    }
}
