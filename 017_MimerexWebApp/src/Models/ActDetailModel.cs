/*
 * Loads a single activity entry for display, checks whether a person may read it, and turns a set
 * of optional identifiers into the id, kind and parameter object that identify an entry. One SQL
 * template serves every kind: its {0} placeholder takes a filter and its {1} placeholder takes an
 * extra join, both chosen by ActType, because the same number can be an act id, an approval item,
 * a ticket change, a relation, an SLA alert, a ticket node or a ticket task. GetActParameters
 * calls GetActType and GetActId, and the id and type it yields match the arguments LoadAct and
 * CanReadAct take. LoadAct can also translate the entry's subject, storing a localized message on
 * failure instead of throwing.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Exceptions;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Settings;
using Mimerex.WebApp.Resources;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using Mimerex.WebApp.Models.Ticket;

namespace Mimerex.WebApp.Models
{
    /// <summary>
    /// Extends the vAct row with columns that LoadAct selects under matching aliases, plus a few
    /// computed display properties.
    /// </summary>
    public class ActDetailModel : vAct
    {
        /// <summary>
        /// Tells LoadAct and CanReadAct which column the given id is matched against; LoadAct
        /// stores the numeric value in ActTypeId.
        /// </summary>
        public enum ActType
        {
            Act = 1,
            Approval = 2,
            ApprovalItem = 3,
            TicketChange = 4,
            RelationCreated = 5,
            RelationRemoved = 6,
            SlaAlert = 7,
            TicketNodeCreated = 8,
            TicketNodeRemoved = 9,
            TicketTaskCreated = 10,
            TicketTaskRemoved = 11,
            TicketTaskCompleted = 12,
        }

        public bool RelationRemoved { get; set; }
        public string ActKind { get; set; }
        /// <summary>
        /// Filled from the query aliases of the same names; FullTicketName is the ticket name
        /// followed by its message tag in parentheses.
        /// </summary>
        public string TicketName { get; set; }
        public string FullTicketName { get; set; }
        /// <summary>
        /// Set after loading to the requested type, or to 1 (Act) when no type was passed.
        /// </summary>
        public int ActTypeId { get; set; }

        /// <summary>
        /// True exactly when ActText will return one of the two HTML columns rather than the plain
        /// notice.
        /// </summary>
        public bool IsHtml
        {
            get
            {
                return !string.IsNullOrEmpty(ActHtml) || !string.IsNullOrEmpty(ApprovalItemNotesHtml);
            }
        }

        /// <summary>
        /// Reads the current theme selection on every access; nothing is stored on the model.
        /// </summary>
        public bool DarkMode
        {
            get
            {
                return ThemeColor.GetSelectedTheme() == ThemeColor.ThemeId.Dark;
            }
        }

        public string ActHtml { get; set; }
        public string ApprovalItemNotesHtml { get; set; }
        /// <summary>
        /// Precedence is ActHtml, then ApprovalItemNotesHtml, then mActNotice, which may itself be
        /// null.
        /// </summary>
        public string ActText
        {
            get
            {
                if (!string.IsNullOrEmpty(ActHtml))
                    return ActHtml;
                if (!string.IsNullOrEmpty(ApprovalItemNotesHtml))
                    return ApprovalItemNotesHtml;
                return mActNotice;
            }
        }

        public string AuthorPortraitHash { get; set; }
        /// <summary>
        /// Integer division means the flag turns on at 8002 characters: 8001 / 2 is 4000, which is
        /// not above 4000, while 8002 / 2 is 4001. A null notice gives false.
        /// </summary>
        public bool Ovewflow => mActNotice != null && (mActNotice.Length / 2) > 4000;
        public bool IsAutomaticallyTranslated { get; set; }
        public string AutomaticTranslationErrorMessage { get; set; }

        /// <summary>
        /// Filled from the CASE column in LoadAct: 1 for the ticket's starting entry, for the
        /// listed kind ids, for kind 1 written by a non-system person, and for kind 9 with the
        /// listed operations when it has a notice or a document.
        /// </summary>
        public bool IsShownInBriefMode { get; set; }

        /// <summary>
        /// With id 0, no query runs and a fresh empty model is returned, with ActTypeId set. If no
        /// row matches, the result is null. If more than one row matches, SingleOrDefault throws.
        /// </summary>
        public static ActDetailModel LoadAct(int id, ActType? type, int? ticketId, bool translate = false)
        {
            ActDetailModel res = new ActDetailModel();
            // {0} becomes the WHERE filter and {1} an optional join placed before it. Aliases such
            // as ActKind and AuthorPortraitHash map onto the properties above.
            string sql = @"
select A.*, AK.sActKind as ActKind, T.sHdTicket as TicketName, T.sHdTicket + ' (' + T.sHdTicketMessageTag + ')' as FullTicketName, tA.ActHtml, tAppr.ApprovalItemNotesHtml, P.PersonPortraitHash AuthorPortraitHash,
CASE
	WHEN A.iActId = liHdTicketStartingActId THEN 1
	WHEN A.liActKindId IN (2, 3, 4, 5, 6, 7, 8, 10) THEN 1
	WHEN A.liActKindId = 1 AND P.bPersonSystem = 0 THEN 1
	WHEN A.liActKindId = 9 AND A.ActOperationId IN (2, 3, 4, 5, 6, 7, 9, 10, 11, 13) and (A.mActNotice IS NOT NULL OR EXISTS(select top 1 1 from tDocument where liDocumentActId = A.iActId)) THEN 1
	WHEN A.liActKindId = 9 AND A.ActOperationId = 14 THEN 1
	ELSE 0
END IsShownInBriefMode
from vAct A 
left join tActKind AK on A.liActKindId = AK.iActKindId
left join tHdTicket T on A.liActHdTicketId = T.iHdTicketId
left join tAct tA on tA.iActId = A.iActId
left join tPerson P on P.iPersonId = A.liActFromPersonId
left join tHdTicketApprovalItem tAppr on tAppr.iHdTicketApprovalItemId = A.liActHdTicketApprovalItemId
{1}
 where {0} ";

            // With no type, or with Act, only the act id is matched. There is no locale condition,
            // as with SLA alerts.
            if (type != null)
            {


                switch (type)
                {
                    // Approval items and ticket changes are also limited to the current person's
                    // locale.
                    case ActType.ApprovalItem:
                        sql = string.Format(sql, "liActHdTicketApprovalItemId = @id and ActLocaleId = @locale", string.Empty);
                        break;
                    case ActType.TicketChange:
                        sql = string.Format(sql, "TicketChangeId = @id and ActLocaleId = @locale", string.Empty);
                        break;
                    case ActType.SlaAlert:
                        sql = string.Format(sql, "SlaAlertId = @id", string.Empty);
                        break;
                    // The relation cases join TicketRelation and require the entry's time to equal
                    // the relation's Created or Removed time, plus the given ticket. This tells a
                    // relation's creation entry apart from its removal entry even though both
                    // carry the same RelationId.
                    case ActType.RelationCreated:
                        sql = string.Format(sql, "RelationId = @id and ActLocaleId = @locale and A.liActHdTicketId = @ticketId and A.dAct = TR.Created", "left join TicketRelation TR on A.RelationId = TR.id");
                        break;
                    case ActType.RelationRemoved:
                        sql = string.Format(sql, "RelationId = @id and ActLocaleId = @locale and A.liActHdTicketId = @ticketId and A.dAct = TR.Removed", "left join TicketRelation TR on A.RelationId = TR.id");
                        break;
                    // Nodes and tasks use the same time matching against their own dates, but
                    // without a ticket condition.
                    case ActType.TicketNodeCreated:
                        sql = string.Format(sql, "TicketNodeId = @id and ActLocaleId = @locale and A.dAct = TN.Created", "left join TicketNode TN on A.TicketNodeId = TN.id");
                        break;
                    case ActType.TicketNodeRemoved:
                        sql = string.Format(sql, "TicketNodeId = @id and ActLocaleId = @locale and A.dAct = TN.Removed", "left join TicketNode TN on A.TicketNodeId = TN.id");
                        break;
                    case ActType.TicketTaskCreated:
                        sql = string.Format(sql, "TicketTaskId = @id and ActLocaleId = @locale and A.dAct = TS.CreatedDate", "left join TicketTask TS on A.TicketTaskId = TS.id");
                        break;
                    case ActType.TicketTaskRemoved:
                        sql = string.Format(sql, "TicketTaskId = @id and ActLocaleId = @locale and A.dAct = TS.RemovedDate", "left join TicketTask TS on A.TicketTaskId = TS.id");
                        break;
                    case ActType.TicketTaskCompleted:
                        sql = string.Format(sql, "TicketTaskId = @id and ActLocaleId = @locale and A.dAct = TS.CompletedDate", "left join TicketTask TS on A.TicketTaskId = TS.id");
                        break;
                    default:
                        sql = string.Format(sql, "A.iActId = @id", string.Empty);
                        break;
                }
            } else
            {
                sql = string.Format(sql, "A.iActId = @id", string.Empty);
            }

            using (ScopeInfo conn = ConnectionScope.Get())
            {
                if (id != 0)
                {
                    // The locale and ticketId are always supplied, whether or not the chosen
                    // filter refers to them.
                    res = conn.Connection.Query<ActDetailModel>(sql, new { id, locale = PersonPrincipal.CurrentPerson.LocaleId(), ticketId }, conn.Transaction).SingleOrDefault();
                }
            }
            if (res != null)
                res.ActTypeId = type != null ? (int)type : (int)ActType.Act;


            // Translation needs a loaded row, the caller's request and the activation flag. Only
            // sAct is translated; ActHtml and ApprovalItemNotesHtml are left as loaded.
            if (res != null && translate && ActivationHelper.IsAutomaticContentTranslationActivated)
            {
                try
                {
                    // The target is the two-letter ISO language code of the current person's
                    // locale culture, for example "de" for a German culture.
                    var translations = Translations.Translate(new List<string> { res.sAct }, new CultureInfo(PersonPrincipal.CurrentPerson.LocaleId()).TwoLetterISOLanguageName);
                    res.sAct = translations[0];
                    res.IsAutomaticallyTranslated = true;
                }
                catch (TranslationRequestLenghtExceeded)
                {
                    res.IsAutomaticallyTranslated = false;
                    res.AutomaticTranslationErrorMessage = Localization.SomethingIsNotRight + ". " + Localization.CantTranslateTextIsTooLong + ".";
                }
                catch (TranslationsQuotaExceededException)
                {
                    res.IsAutomaticallyTranslated = false;
                    res.AutomaticTranslationErrorMessage = Localization.SomethingIsNotRight + ". " + Localization.YourDailyQuotaExceeded + ".";
                }
                catch (Exception)
                {
                    res.IsAutomaticallyTranslated = false;
                    res.AutomaticTranslationErrorMessage = Localization.SomethingIsNotRight + ". " +Localization.WeApologizeCheckBack + ".";
                }
            }

            return res;
        }

        /// <summary>
        /// Check if user has right to load this act
        /// </summary>
        /// <param name="id"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool CanReadAct(int id, ActType? type, int personId)
        {
            // The interpolated verbatim string turns {{0}} into {0}, which string.Format fills
            // below. A row qualifies if any branch holds: a UserRead entry under requester-only
            // rights; authorship or recipiency, directly or on behalf of the ticket's user under
            // requester-only rights (authorship excludes kind 9 unless it carries a relation);
            // being the ticket's solver; being the approval item person; read rights with
            // OnlyRequester = 0; or a mention in ActHtml. When the person has no rights row,
            // OnlyRequester is null and the branches that test it fail.
            string sql = $@"
SELECT 
    TOP 1 1
FROM vAct AS A WITH (NOLOCK) 
    LEFT JOIN tAct AS tA ON tA.iActId = A.iActId
    LEFT JOIN tHdTicket AS HDT ON A.liActHdTicketId = HDT.iHdTicketId
    LEFT JOIN vHdTicketPersonRead rights on rights.liHdTicketId=HDT.iHdTicketId and rights.liPersonId=@curPersonId
    LEFT JOIN tPerson pFrom on pFrom.iPersonId = A.liActFromPersonId
    LEFT JOIN tPerson pTo on pTo.iPersonId = A.liActToPersonId
    LEFT JOIN TicketRequestParticipant TRP ON TRP.TicketId = HDT.iHdTicketId and TRP.PersonId = @curPersonId
    LEFT JOIN tHdTicketApprovalItem TAI ON TAI.iHdTicketApprovalItemId = A.liActHdTicketApprovalItemId
WHERE {{0}}
    AND ((A.UserRead=1 AND rights.OnlyRequester = 1)
            OR ((A.liActFromPersonId = @curPersonId OR (rights.OnlyRequester = 1 AND A.liActFromPersonId = HDT.liHdTicketUserPersonId)) AND (A.liActKindId != 9 OR A.RelationId IS NOT NULL)) 
            OR (A.liActToPersonId = @curPersonId OR (rights.OnlyRequester = 1 AND A.liActToPersonId = HDT.liHdTicketUserPersonId))
            OR (HDT.liHdTicketSolverPersonId = @curPersonId)
            OR TAI.liHdTicketApprovalItemPersonId = @curPersonId
            OR rights.OnlyRequester = 0
            OR tA.ActHtml LIKE @mentionPattern
        )";
            // Matches the mention attribute anywhere in the HTML; for example, person 42 gives
            // %data-person-id="42"%. It is passed as a parameter rather than placed in the SQL
            // text.
            string mentionPattern = $@"%data-person-id=""{personId}""%";

            // Unlike LoadAct, the filters use no locale, time or ticket condition, so created and
            // removed entries share one filter, and any entry with that relation, node or task id
            // can grant access.
            if (type != null)
            {
                switch (type)
                {
                    case ActType.ApprovalItem:
                        sql = string.Format(sql, "A.liActHdTicketApprovalItemId = @id");
                        break;
                    case ActType.TicketChange:
                        sql = string.Format(sql, "A.TicketChangeId = @id");
                        break;
                    case ActType.SlaAlert:
                        sql = string.Format(sql, "A.SlaAlertId = @id");
                        break;
                    case ActType.RelationCreated:
                    case ActType.RelationRemoved:
                        sql = string.Format(sql, "A.RelationId = @id");
                        break;
                    case ActType.TicketNodeCreated:
                    case ActType.TicketNodeRemoved:
                        sql = string.Format(sql, "A.TicketNodeId = @id");
                        break;
                    case ActType.TicketTaskCreated:
                    case ActType.TicketTaskRemoved:
                    case ActType.TicketTaskCompleted:
                        sql = string.Format(sql, "A.TicketTaskId = @id");
                        break;
                    default:
                        sql = string.Format(sql, "A.iActId = @id");
                        break;
                }
            }
            else
                sql = string.Format(sql, "A.iActId = @id");

            using (ScopeInfo conn = ConnectionScope.Get())
            {
                // TOP 1 limits the result to at most one row, so SingleOrDefault cannot throw. The
                // constant 1 maps to true, and no row gives false.
                return conn.Connection.Query<bool>(sql, new { id, curPersonId = personId, mentionPattern }, conn.Transaction).SingleOrDefault();
            }
        }

        /// <summary>
        /// Returns correct ActId
        /// </summary>
        /// <param name="actId"></param>
        /// <param name="approvalItemId"></param>
        /// <param name="ticketChangeId"></param>
        /// <param name="relationId"></param>
        /// <returns></returns>
        public static int GetActId(int? actId, int? approvalItemId, int? ticketChangeId, int? relationId, int? slaAlertId, int? ticketNodeId, int? ticketTaskId)
        {
            // Returns the first non-null id in the order act, approval item, ticket change,
            // relation, SLA alert, node, task. For example, approvalItemId 7 with relationId 3
            // gives 7. All null gives 0, which makes LoadAct skip its query.
            if (actId != null)
                return (int)actId;
            if (approvalItemId != null)
                return (int)approvalItemId;
            if (ticketChangeId != null)
                return (int)ticketChangeId;
            if (relationId != null)
                return (int)relationId;
            if (slaAlertId != null)
                return (int)slaAlertId;
            if (ticketNodeId != null)
                return (int)ticketNodeId;
            if (ticketTaskId != null)
                return (int)ticketTaskId;
            return 0;
        }

        /// <summary>
        /// Returns correct ActType
        /// </summary>
        /// <param name="actId"></param>
        /// <param name="approvalItemId"></param>
        /// <param name="ticketChangeId"></param>
        /// <param name="relationId"></param>
        /// <returns></returns>
        public static ActType GetActType(int? actId, int? approvalItemId, int? ticketChangeId, int? relationId, int? slaAlertId, int? ticketNodeId, int? ticketTaskId, bool removed, bool completed)
        {
            // Checks the ids in the order act, approval item, ticket change, SLA alert, relation,
            // node, task. For tasks, removed outranks completed. For relations and nodes,
            // completed is ignored. All null returns the enum value 0.
            if (actId != null)
                return ActType.Act;
            if (approvalItemId != null)
                return ActType.ApprovalItem;
            if (ticketChangeId != null)
                return ActType.TicketChange;
            if (slaAlertId != null)
                return ActType.SlaAlert;
            if (relationId != null)
            {
                if (removed)
                    return ActType.RelationRemoved;
                else
                    return ActType.RelationCreated;
            }
            if (ticketNodeId != null)
            {
                if (removed)
                    return ActType.TicketNodeRemoved;
                else
                    return ActType.TicketNodeCreated;
            }
            if (ticketTaskId != null)
            {
                if (removed)
                    return ActType.TicketTaskRemoved;
                else if (completed)
                    return ActType.TicketTaskCompleted;
                else
                    return ActType.TicketTaskCreated;
            }
            return 0;
        }

        public static object GetActParameters(int? actId, int? approvalItemId, int? ticketChangeId, int? relationId, int? slaAlertId, int? ticketNodeId, int? ticketTaskId, bool removed, bool completed, int? ticketId)
        {
            // Builds a parameter object whose members match what LoadAct and CanReadAct need. For
            // example, ticketTaskId 5 with completed set and removed clear gives
            // TicketTaskCompleted, so the last branch returns { id = 5, type } with no ticketId.
            ActType type = GetActType(actId, approvalItemId, ticketChangeId, relationId, slaAlertId, ticketNodeId, ticketTaskId, removed, completed);

            if (type == ActType.Act)
                return new { id = GetActId(actId, approvalItemId, ticketChangeId, relationId, slaAlertId, ticketNodeId, ticketTaskId) };
            // Only these six kinds also carry ticketId.
            if (type == ActType.RelationCreated || type == ActType.RelationRemoved || type == ActType.TicketNodeCreated || type == ActType.TicketNodeRemoved || type == ActType.TicketTaskCreated || type == ActType.TicketTaskRemoved)
                return new { id = GetActId(actId, approvalItemId, ticketChangeId, relationId, slaAlertId, ticketNodeId, ticketTaskId), type = type, ticketId = ticketId };
            return new { id = GetActId(actId, approvalItemId, ticketChangeId, relationId, slaAlertId, ticketNodeId, ticketTaskId), type = type };
        }
    }
}
