using System.Globalization;
using Mimerex.API.Utils;

namespace Mimerex.Hd;

public static class Approval
{
    public const string ApprovalStepExpirationTimeSpanId = "MimerexApprovalStepExpirationTime";
    public const string ApprovalStepCurrentApproversSpanId = "MimerexApprovalStepCurrentApprovers";
    public const string ApprovalStepApproveByFormButtonDivId = "MimerexApprovalStepApproveByFormButton";
    public const string ApprovalStepApproveByEmailButtonDivId = "MimerexApprovalStepApproveByEmailButton";
    public const string ApprovalCommentForApproverPreviewSpanId = "MimerexApprovalCommentForApproverPreview";
    public const string ApprovalCommentForApproverContentDivId = "MimerexApprovalCommentForApproverContent";
    public const string ApprovalMailSubjectDecisionTagApprove = "approve";
    public const string ApprovalMailSubjectDecisionTagReject = "reject";

    /// <summary>
    /// The numbers are fixed; only Accepted and Rejected are used to build links.
    /// </summary>
    enum ApprovalResult
    {
        NA = 1,
        Accepted = 2,
        Rejected = 3,
        Expired = 4,
        Canceled = 5
    };

    #region Rendering of approval step actual message for approver
    /// <summary>
    /// Get rendering of approval step template using Mimerex.API.SD.MessageTemplate.EvaluateMessageForApprover + modify the result of rendering by some operations:
    ///   - calculate and add approve/reject buttons
    ///   - remove some unnecessary tokens
    /// </summary>
    /// <param name="approvalItemId"></param>
    /// <returns></returns>
    public static string GetActualMessageForApproverForApprovalStep(Microsoft.Data.SqlClient.SqlConnection con, Microsoft.Data.SqlClient.SqlTransaction tran, int approvalItemId, int personId = 0, bool showButtons = false, bool preserveButtonElements = false)
    {
        string resultMessage = string.Empty;
        string approvalStepTemplate = string.Empty;
        int ticketId = 0;
        int msgForAprActId = 0;
        CultureInfo locale = Db.GetPersonLanguageOrDefault(con, tran, personId);

        //Get to data necessary for getting of resulting message for approver:
        // 1. MessageForApproverTemplate of approval step (corresponding to actual ticket state and to user language), Id of ticket and Id of act containing MessageForApproverTemplate
        using (var cmdGetMessageForApproverTemplate = new Microsoft.Data.SqlClient.SqlCommand(
                        @"select top 1 tsl.LocalizedMessageForApproverTemplate template, t.iHdTicketId, tai.MessageForApproverActId
	                            from vTicketStateLoc tsl
	                            inner join tHdTicket t on tsl.id = t.TicketStateId 
								inner join tHdTicketApproval ta on ta.liHdTicketApprovalHdTicketId = t.iHdTicketId
								inner join tHdTicketApprovalItem tai on ta.iHdTicketApprovalId=tai.liHdTicketApprovalItemHdTicketApprovalId
	                            where tsl.Removed IS NULL and tsl.TicketStateLocaleId = @localeId and tai.iHdTicketApprovalItemId = @itemId", con, tran))
        {
            cmdGetMessageForApproverTemplate.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@localeId", locale.LCID));
            cmdGetMessageForApproverTemplate.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@itemId", approvalItemId));
            using (var drGetMessageForApproverTemplate = cmdGetMessageForApproverTemplate.ExecuteReader())
            {
                // No row is returned when the ticket's current state has no localized template in
                // the approver's language. The first non-empty template found is used.
                if (!drGetMessageForApproverTemplate.Read()) //Every approval step in ticket has some template but a visibility of the template is determined by current configuration of ticket type. It can happend that a ticket is in approval step even though the ticket type hasn't any more. 
                    return string.Empty;
                approvalStepTemplate = drGetMessageForApproverTemplate["template"] as string;
                ticketId = (drGetMessageForApproverTemplate["iHdTicketId"] as int?).GetValueOrDefault();
                msgForAprActId = (drGetMessageForApproverTemplate["MessageForApproverActId"] as int?).GetValueOrDefault();
            }
        }

        // All three values are needed to evaluate the template; a missing one yields an empty
        // message rather than a partial one.
        if (string.IsNullOrEmpty(approvalStepTemplate) || ticketId == 0 || msgForAprActId == 0)
            return string.Empty;

        //2. "pure" html of ApprovalCommentForApprover from act identified by MessageForApproverActId (before its evaluation)
        string approvalCommentForApproverPureHtml = string.Empty;
        using (Microsoft.Data.SqlClient.SqlCommand cmdGetCommentForApproverPureHtml = new Microsoft.Data.SqlClient.SqlCommand("select ActHtml from tAct where iActId=@actId", con, tran))
        {
            cmdGetCommentForApproverPureHtml.Parameters.Add(new Microsoft.Data.SqlClient.SqlParameter("@actId", msgForAprActId));
            using (var drGetCommentForApproverPureHtml = cmdGetCommentForApproverPureHtml.ExecuteReader())
            {
                if (!drGetCommentForApproverPureHtml.Read())
                    return string.Empty;
                approvalCommentForApproverPureHtml = drGetCommentForApproverPureHtml["ActHtml"] as string;
            }
        }

        // '.' does not match newlines here, so the comment content must sit on one line to be
        // found.
        System.Text.RegularExpressions.Regex regexCommentForApprover = new System.Text.RegularExpressions.Regex("(<article id=\"" + ApprovalCommentForApproverContentDivId + "\">)(.*?)(</article>)");
        System.Text.RegularExpressions.Match matchCommentForApprover = regexCommentForApprover.Match(approvalCommentForApproverPureHtml);
        string commentForApproverHtml = string.Empty;
        // Group 2 is the lazy (.*?) between the opening article tag and the first closing tag;
        // without a match, the comment passed to the template is empty.
        if (matchCommentForApprover.Success == true && matchCommentForApprover.Groups.Count > 2) //There should be found 4 groups (whole finding + 3rd "matchCommentForApprover.Groups[2]" content of content div)
            commentForApproverHtml = matchCommentForApprover.Groups[2].Value;
        resultMessage = API.SD.MessageTemplate.EvaluateMessageForApprover(approvalStepTemplate, ticketId, msgForAprActId, locale, new API.Common.Model.HtmlTextModel(commentForApproverHtml));
        HdTicket.GetTicketSection(ticketId, con, tran);

        //Replace the approval and rejection buttons in resultMessage
        bool bothButtons = (resultMessage.Contains(ApprovalStepApproveByFormButtonDivId) && resultMessage.Contains(ApprovalStepApproveByEmailButtonDivId));
        if (resultMessage.Contains(ApprovalStepApproveByFormButtonDivId))
        {
            if (showButtons)
            {
                // Create "Web" ("Outlook") button
                string webAppUrl = Mimerex.Global.Db.GetWebAppUrl(con, tran);
                // Adds a trailing slash so the relative route does not merge into the host or last
                // path segment.
                if (!webAppUrl.EndsWith("/"))
                    webAppUrl += "/";
                // siteurl/Ticket/Approve/itemid.
                string approveUrl = $"{webAppUrl}Ticket/Approve/{approvalItemId}";
                string approvalButton = CreateButton(Resources.Localization.ResourceManager.GetString("ApproveOrReject", locale) + (bothButtons ? " " + Resources.Localization.ResourceManager.GetString("ByForm", locale) : ""), approveUrl);
                resultMessage = ReplaceButtonDivWithButton(resultMessage, ApprovalStepApproveByFormButtonDivId, approvalButton);
            }
            else
            {
                if (preserveButtonElements)
                    resultMessage = EmptyButtonDiv(resultMessage, ApprovalStepApproveByFormButtonDivId);
                else
                    resultMessage = RemoveButtonDiv(resultMessage, ApprovalStepApproveByFormButtonDivId);
            }
        }
        if (resultMessage.Contains(ApprovalStepApproveByEmailButtonDivId))
        {
            if (showButtons)
            {
                var approveText = (bothButtons ? " " + Resources.Localization.ResourceManager.GetString("ByEmail", locale) : "");
                // approve button link
                var approve = Resources.Localization.ResourceManager.GetString("Approve", locale) + approveText;
                var reject = Resources.Localization.ResourceManager.GetString("Reject", locale) + approveText;
                string approvalButton = CreateButton(approve, BuildApprovalMailtoLink(ApprovalResult.Accepted, approvalItemId, ticketId, locale, personId, con, tran));
                string rejectionButton = CreateButton(reject, BuildApprovalMailtoLink(ApprovalResult.Rejected, approvalItemId, ticketId, locale, personId, con, tran));
                // Create whole string for both buttons
                resultMessage = ReplaceButtonDivWithButton(resultMessage, ApprovalStepApproveByEmailButtonDivId, WrapToTable(approvalButton, rejectionButton));
            }
            else
            {
                // Keeps the empty div so that the placeholder stays in the stored message and can
                // be filled again later.
                if (preserveButtonElements) //It's necessary to clean approval id div tags before its applying (evaluated message for approver will be stored in tAct then)
                    resultMessage = EmptyButtonDiv(resultMessage, ApprovalStepApproveByEmailButtonDivId);
                else
                    resultMessage = RemoveButtonDiv(resultMessage, ApprovalStepApproveByEmailButtonDivId);
            }
        }
        // The feedback form token is not meant for approvers and is stripped from the message.
        if (resultMessage.Contains(API.SD.Model.TemplateExtensions.Wrap("FeedbackGeneralForm")))
        {
            resultMessage = resultMessage.Replace(API.SD.Model.TemplateExtensions.Wrap("FeedbackGeneralForm"), "");
        }
        return resultMessage;
    }

    /// <summary>
    /// Creates a new table element containing two cells with given strings separated by space
    /// </summary>
    /// <param name="column1">String to be placed in the first cell of the table</param>
    /// <param name="column2">String to be placed in the second cell of the table</param>
    private static string WrapToTable(string column1, string column2)
    {
        return "<table border =\"0\" cellspacing =\"0\" cellpadding =\"0\"><tr><td>" + column1 + "</td><td>" + column2 + "</td></tr></table>";
    }

    /// <summary>
    /// Finds in message a div, specified by its id, and its content, and replace the content with given button (string)
    /// </summary>
    private static string ReplaceButtonDivWithButton(string message, string buttonDivId, string button)
    {
        // Also drops a single <br> placed immediately before the div; the lazy match stops at the
        // first </div>, so the placeholder must not contain nested divs.
        System.Text.RegularExpressions.Regex regT = new System.Text.RegularExpressions.Regex("(<br>)?(<div id=\"" + buttonDivId + "\">)(.*?)(</div>)");
        message = regT.Replace(message, "$2" + button + "$4");
        return message;
    }

    /// <summary>
    /// Finds in message an empty div for button, specified by its id, and removes it
    /// </summary>
    private static string RemoveButtonDiv(string message, string buttonDivId)
    {
        //Remove empty approve/reject button div (for fironment "other" or if an user doesn't see messages for approver)
        System.Text.RegularExpressions.Regex regT = new System.Text.RegularExpressions.Regex("(<br>)*<div id=\"" + buttonDivId + "\"></div>");
        message = regT.Replace(message, "");
        return message;
    }

    /// <summary>
    /// Finds in message an empty div for button, specified by its id, and empty its content
    /// </summary>
    private static string EmptyButtonDiv(string message, string buttonDivId)
    {
        //Empty approve/reject button div (for fironment "other" or if an user doesn't see messages for approver)
        System.Text.RegularExpressions.Regex regT = new System.Text.RegularExpressions.Regex("(<div id=\"" + buttonDivId + "\">)(.*?)(</div>)");
        message = regT.Replace(message, "$1$3");
        return message;
    }


    // Function returning a text for mailto anchor href attribute
    private static string BuildApprovalMailtoLink(ApprovalResult decision, int approvalItemId, int ticketId, CultureInfo sectionLanguage, int personId, Microsoft.Data.SqlClient.SqlConnection conn, Microsoft.Data.SqlClient.SqlTransaction trans)
    {
        const int LINK_MAX_LENGTH = 2000;
        // Only Accepted and Rejected produce a link; any other result returns null.
        if (!(decision.Equals(ApprovalResult.Accepted) || decision.Equals(ApprovalResult.Rejected)))
            return null;
        System.Text.StringBuilder sb = new System.Text.StringBuilder("mailto:");
        System.Text.StringBuilder subject_1st = new System.Text.StringBuilder("");
        System.Text.StringBuilder subject_2nd = new System.Text.StringBuilder("");
        {
            string ticketTag = HdTicket.GetTicketTag(ticketId, conn, trans);
            string ticketName = HdTicket.GetTicketName(ticketId, conn, trans);
            string recipient = Db.GetSectionEmail(ticketId, conn, trans);
            //Recipient
            try
            {
                // MailAddress reduces a display-name form to the bare address. A null recipient
                // from GetSectionEmail is not a FormatException and is not caught here.
                var ma = new System.Net.Mail.MailAddress(recipient);
                sb.Append(ma.Address);
            }
            catch (System.FormatException)
            {
                //When argument doesn't represent email address, use directly (localized) string
                sb.Append(recipient);
            }
            //Subject
            int subjectStart = sb.Length;
            sb.Append("?subject=");
            string key = decision.Equals(ApprovalResult.Accepted) ? "IApprove" : "IReject";
            string decisionTag = decision.Equals(ApprovalResult.Accepted) ? ApprovalMailSubjectDecisionTagApprove : ApprovalMailSubjectDecisionTagReject;
            // The subject and body texts use no culture argument and follow the current UI
            // culture, while the instructions use the section language.
            subject_1st.Append(Resources.Localization.ResourceManager.GetString(key));
            subject_1st.Append(": ");
            subject_2nd.Append(" (");
            subject_2nd.Append(ticketTag);
            subject_2nd.Append(") #");
            // The subject ends with "(tag) #approve:itemId" or "#reject:itemId"; this tail is what
            // ties a reply mail to its approval item, so it is never shortened.
            subject_2nd.Append(decisionTag);
            subject_2nd.Append(":");
            subject_2nd.Append(approvalItemId);
            sb.Append(BuildSubject(subject_1st.ToString(), subject_2nd.ToString(), ticketName));
            //Body
            key = decision.Equals(ApprovalResult.Accepted) ? "IApproveMatter" : "IRejectMatter";
            string requestorName = HdTicket.GetRequesterName(ticketId, conn, trans);
            int bodyStart = sb.Length;
            sb.Append("&Body=");
            sb.Append(Resources.Localization.ResourceManager.GetString(key));
            sb.Append(" ");
            sb.Append(BuildActUrl(conn, trans, approvalItemId));
            sb.Append(".");
            sb.AppendLine();
            sb.AppendLine();
            sb.Append(Resources.Localization.ResourceManager.GetString("Request"));
            sb.Append(": ");
            sb.Append(ticketTag);
            sb.Append(" ");
            sb.Append(ticketName);
            sb.AppendLine();
            sb.AppendLine();
            sb.Append(Resources.Localization.ResourceManager.GetString("Requestor"));
            sb.Append(": ");
            sb.Append(requestorName);
            sb.AppendLine();
            sb.AppendLine();
            string approverSignature = Db.GetApproverSignatureText(conn, trans, personId, ticketId);
            string info = Resources.Localization.ResourceManager.GetString("ApprovalMailInstructions", sectionLanguage);
            // too long?...
            var toRemove = LINK_MAX_LENGTH - (sb.Length + approverSignature.Length + info.Length);
            if (toRemove < 0)
            {
                // Example: sb 1500, signature 400 and info 300 give toRemove -200, so the
                // signature is cut to its first 200 characters.
                approverSignature = approverSignature.Remove(System.Math.Max(0, approverSignature.Length + toRemove));
            }
            sb.Append(approverSignature);
            sb.AppendLine();
            sb.AppendLine();
            sb.Append(info);
            // The recipient, subject and body are percent-escaped separately, keeping the mailto
            // delimiters; "#" is replaced afterwards so the "#approve:" or "#reject:" subject tag
            // is not read as a URL fragment.
            string link = sb.ToString();
            return "mailto:" + System.Uri.EscapeDataString(link.Substring(7, subjectStart - 7)).Replace("%40", "@")
                + "?subject=" + System.Uri.EscapeDataString(link.Substring(subjectStart + 9, bodyStart - subjectStart - 9)).Replace("#", "%23")
                + "&Body=" + System.Uri.EscapeDataString(link.Substring(bodyStart + 6)).Replace("#", "%23");
        }
    }

    // Subject length is limited at 150 characters. 
    private static string BuildSubject(string firstHalf, string secondHalf, string ticketName)
    {
        // Keeps the subject within 150 characters by shortening only the ticket name. Example:
        // parts of 20 and 30 leave 100, so a 120-character name becomes 97 characters plus "...".
        var remainingSpace = 150 - (firstHalf.Length + secondHalf.Length);
        if (remainingSpace < ticketName.Length)
        {
            var dots = "...";

            // With 3 or fewer characters left, the name is dropped entirely instead of being
            // replaced by dots alone.
            if (remainingSpace > dots.Length)
            {
                ticketName = ticketName.TrimToLength(remainingSpace - dots.Length);
                ticketName += dots;
            }
            else
                ticketName = "";
        }

        return firstHalf + ticketName + secondHalf;
    }


    // Builds complete URL adress of Act item
    private static System.Text.StringBuilder BuildActUrl(Microsoft.Data.SqlClient.SqlConnection conn, Microsoft.Data.SqlClient.SqlTransaction trans, int approvalItemId)
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("");
        sb.Append(Mimerex.Global.Db.GetWebAppUrl(conn, trans));
        sb.Append("/Act/Index/");
        sb.Append(HdTicket.GetMessageForApproverActId(approvalItemId, conn, trans));
        return sb;
    }

    #endregion

    #region Creation of HTML buttons
    /// <summary>
    /// Create html code for button (link include)
    /// </summary>
    /// <param name="text"></param>
    /// <param name="link"></param>
    /// <returns></returns>
    private static string CreateButton(string text, string link)
    {
        // Newlines are removed so the markup can be placed inside a regex replacement and e-mail
        // HTML without leaving stray line breaks.
        return string.Format(@"<table border =""0"" cellspacing =""0"" cellpadding =""0"">
                    <tr>
                        <td style=""padding: 5px 5px 0px 0px;"">
                            <table border=""0"" cellspacing=""0"" cellpadding=""10"">
                                <tr>
                                    <td align=""center"" bgcolor=""#085c91"">
                                        <a href=""{0}"" target=""_blank"" style=""font-size: 14px; font-family: 'Segoe UI', sans-serif; color: #ffffff; text-decoration: none; display: inline-block;""><strong style=""font-weight:normal;"">{1}</strong></a>
                                    </td>
                                </tr>
                            </table>
                        </td>
                    </tr>
                </table>", link, text).Replace("\n", "");
    }
    #endregion
}
