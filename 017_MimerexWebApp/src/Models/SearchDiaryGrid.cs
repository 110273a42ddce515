/*
 * Builds the diary grid used for full-text search, which lists acts, document attachments and
 * approval items that match a search expression. The grid is created either from an expression or
 * from a dictionary holding it under "expression", and it stores that value on each initial select
 * response under the same key. Select callbacks produce a SearchDiarySelectResponse, whose
 * GetActSelect turns the stored expression into the SQL row source. That source falls back to the
 * plain vAct view when full-text search is off for the current person.
 */
using System.Collections.Generic;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Diary;
using Mimerex.WebApp.Models.Grid.Callbacks;
using Mimerex.WebApp.Resources;
using Microsoft.AspNetCore.Mvc;

namespace Mimerex.WebApp.Models;

public class SearchDiaryGrid : DiaryGrid
{
    /// <summary>
    /// The new modifier hides the base constant of the same name, so the constructors pass this
    /// profile name, not the base one, to the base class.
    /// </summary>
    public new const string SEARCH_PROFILE_NAME = "Console\\HdTicketListCtrl_Act_Search";
    public override bool CountTotalItems => true;

    public string Expression { get; set; }
    
    /// <summary>
    /// The expression is assigned before DeclareColumns runs. The options set after it turn off
    /// relation browsing and compact mode, set the allowed unread count to zero and make tiles open
    /// the detail.
    /// </summary>
    public SearchDiaryGrid(string expression)
        : base(SEARCH_PROFILE_NAME)
    {
        Expression = expression;
        DeclareColumns();
        DisplayOptions.TilesOpenDetail = true;
        ViewOptions.AllowRelationsBrowsing = false;
        ViewOptions.AllowedUnreadTicketsCount = 0;
        AllowCompactMode = false;
    }

    /// <summary>
    /// The Dictionary indexer throws KeyNotFoundException if "expression" is absent. Unlike the
    /// other constructor, this one leaves DisplayOptions, ViewOptions and AllowCompactMode
    /// untouched.
    /// </summary>
    public SearchDiaryGrid(Dictionary<string, string> additionalData)
        : base(additionalData, SEARCH_PROFILE_NAME)
    {
        Expression = additionalData["expression"];
        DeclareColumns();
    }

    public override string GetInitialProfileValue()
    {
        // A default state read from the default profile wins, and the localized default state is
        // used only when that read returns null.
        return LoadDefaultStateFromDefaultProfile() ?? Localization.SearchDiaryGrid_DefaultState;
    }

    public override void OnInitialSelect(SelectCallbackResponse response)
    {
        response.AdditionalParameters["expression"] = Expression;
    }

    /// <summary>
    /// A null model gives a response built from the grid alone, while a callback model is passed
    /// through so the base response can use it.
    /// </summary>
    public override SelectCallbackResponse GetSelectCallbackResponse(CallbackModel model)
    {
        if (model == null)
        {
            return new SearchDiarySelectResponse(this);
        }
        else
        {
            return new SearchDiarySelectResponse(model, this);
        }
    }
}

public class SearchDiarySelectResponse : DiaryGrid.DiarySelectResponse
{
    public SearchDiarySelectResponse(SearchDiaryGrid grid)
        : base(grid)
    {
    }
    public SearchDiarySelectResponse(CallbackModel model, SearchDiaryGrid grid)
        : base(model, grid)
    {
    }

    protected override string GetActSelect()
    {
        // The flag comes from a per-person cached value, so the choice between the plain view and
        // the full-text union follows the signed-in person.
        var enabled = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();
        if (!enabled)
        {
            // The alias A1 matches the alias of the full-text query below, so both paths give
            // callers the same alias to address.
            return "SELECT * FROM vAct AS A1 WITH (NOLOCK)";
        }

        var actNameColumns = new[] { "sAct", "mActNotice", "sActFrom", "sActFromEmail", "sActTo", "sActToEmail" };
        var attachmentNameColumns = new[] { "sDocument", "OcrText" };
        var approvalItemNotesColumns = new[] { "mHdTicketApprovalItemNotes" };

        // A null expression becomes an empty string, so each of the three FTSBuildCondition calls
        // always receives a non-null value.
        string? expr = ((SearchDiaryGrid)_grid).Expression ?? "";
        string actSelM = SqlHelpers.FTSBuildCondition(expr, actNameColumns, null);
        string attachmentSelM = SqlHelpers.FTSBuildCondition(expr, attachmentNameColumns, null);
        string waitingApprovalSelM = SqlHelpers.FTSBuildCondition(expr, approvalItemNotesColumns, null);
        // The three branches must keep the same column count and order, because UNION matches
        // columns by position. UNION, not UNION ALL, removes duplicate rows. An act that matches
        // both in its own text and in an attachment, which selects only tAct columns, therefore
        // appears once. The third branch maps approval items onto the act shape using literal
        // constants and NULLs. It takes the person from CanceledPersonId when the result id is 5
        // and from the item person otherwise. The SQL references @iLocaleId, so whoever runs it
        // must bind that parameter.
        string actSelect = $@"
SELECT * FROM
(
SELECT 
    iActId, liActKindId, dAct, sAct, mActNotice, liActFromPersonId, liActToPersonId, liActHdTicketId, sActFrom, sActFromEmail, sActFromPhone, mActFromContact, sActFromMobile, sActFromOffice, sActFromDepartment, 
    sActFromWorkPosition, sActFromCompany, sActTo, sActToEmail, nActWorkHours, dActRemoved, sActCc, sActAutoSubmitted, sActMessageId, sActXSpamLevel, sActXSpamStatus, nActTravelHours, nActTravelKm,
    bNoCharge, NULL liActHdTicketApprovalItemId, bWaitingForUser, CreatedByPersonId, NULL TicketChangeId, ActOperationId, NULL AS HdTicketApprovalId, NULL AS RelationId, NULL AS SlaAlertId,
    NULL AS ActLocaleId, NULL AS TicketNodeId, UserRead, NULL AS TicketTaskId
FROM tAct WITH (NOLOCK)
	WHERE ({actSelM})

UNION

SELECT 
	iActId, liActKindId, dAct, sAct, mActNotice, liActFromPersonId, liActToPersonId, liActHdTicketId, sActFrom, sActFromEmail, sActFromPhone, mActFromContact, sActFromMobile, sActFromOffice, sActFromDepartment, 
	sActFromWorkPosition, sActFromCompany, sActTo, sActToEmail, nActWorkHours, dActRemoved, sActCc, sActAutoSubmitted, sActMessageId, sActXSpamLevel, sActXSpamStatus, nActTravelHours, nActTravelKm,
	bNoCharge, NULL liActHdTicketApprovalItemId, bWaitingForUser, A.CreatedByPersonId, NULL TicketChangeId, ActOperationId, NULL AS HdTicketApprovalId, NULL AS RelationId, NULL AS SlaAlertId,
	NULL AS ActLocaleId, NULL as TicketNodeId, UserRead, NULL AS TicketTaskId
FROM tAct A WITH (NOLOCK)
LEFT JOIN tDocument D WITH (NOLOCK) on A.iActId = D.liDocumentActId 
	WHERE ({attachmentSelM})

UNION

SELECT 
	NULL, 9, dHdTicketApprovalItem, header.String + ': ' + LocalizedResult, mHdTicketApprovalItemNotes, 
	p.iPersonId, NULL, liHdTicketApprovalHdTicketId, sPerson, sPersonEmail, 
	sPersonPhone, mPersonContact, sPersonMobile, sPersonOffice, sPersonDepartment, sPersonWorkPosition, a.sAccount, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, '1', 
	iHdTicketApprovalItemId, NULL, NULL, NULL, 13, NULL, NULL, NULL, ApprovalItemResultLocaleId AS ActLocaleId, NULL as TicketNodeId, '0', NULL AS TicketTaskId
FROM tHdTicketApprovalItem WITH (NOLOCK) 
JOIN vHdTicketApprovalItemResultLoc WITH (NOLOCK) ON iHdTicketApprovalItemResultId = liHdTicketApprovalItemHdTicketApprovalItemResultId AND ApprovalItemResultLocaleId = @iLocaleId
JOIN tHdTicketApproval WITH (NOLOCK) ON iHdTicketApprovalId = liHdTicketApprovalItemHdTicketApprovalId 
JOIN tPerson p WITH (NOLOCK) ON p.iPersonId = (CASE WHEN iHdTicketApprovalItemResultId = 5 THEN CanceledPersonId ELSE liHdTicketApprovalItemPersonId END) 
JOIN StringLoc header WITH (NOLOCK) ON header.StringId = 65 AND header.LocaleId = @iLocaleId
LEFT JOIN tAccount a WITH (NOLOCK) ON a.iAccountId = p.liAccountId
	WHERE dHdTicketApprovalItem IS NOT NULL AND ({waitingApprovalSelM})
) AS A1
";
        return actSelect;
    }
}
