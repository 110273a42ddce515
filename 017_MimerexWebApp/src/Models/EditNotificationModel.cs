/*
 * Holds the state for editing one notification template: its numeric kind, subject, body, active
 * flag, the target section or sections, and the lists of variables offered for the subject and the
 * body. The static Update method saves a template for a section and kind in one transaction. It
 * first flags the localization rows for the subject and body when their stored text differs from
 * the new text. It then updates the template row, and inserts one when the update affects any
 * count of rows other than one. GetProcessAndNewFormVariables builds placeholder tokens from the
 * custom ticket columns linked to the chosen sections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimerex.WebApp.Infrastructure.Data;
using Dapper;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using static Mimerex.WebApp.Infrastructure.MessageTemplateVariableHelper;

namespace Mimerex.WebApp.Models
{
    public class EditNotificationModel
    {
        public int NotificationKindId { get; set; }

        public string mSubject { get; set; }

        public string mTextBody { get; set; }

        public bool bActive { get; set; }
        public int SectionId { get; set; }
        public string SectionsIds { get; set; }

        public List<NestedDropdownListItem> SubjectVariables { get; set; } = new List<NestedDropdownListItem>();
        public List<NestedDropdownListItem> MessageVariables { get; set; } = new List<NestedDropdownListItem>();

        /// <summary>
        /// Maps the numeric kind to event flags. Kind 0 combines TicketCreated with
        /// OperatorOrSolverNotification, and kinds 1 to 5 map to OperatorOrSolverNotification
        /// alone. Any unlisted kind, such as 10, gives Unknown.
        /// </summary>
        public MessageTemplateEventType messageTemplateEventType => NotificationKindId switch
        {
            6 => MessageTemplateEventType.TicketCreated,
            0 => MessageTemplateEventType.TicketCreated | MessageTemplateEventType.OperatorOrSolverNotification,
            7 => MessageTemplateEventType.TicketDeadlineChanged,
            8 => MessageTemplateEventType.TicketResolved,
            9 => MessageTemplateEventType.TicketReopened,
            1 => MessageTemplateEventType.OperatorOrSolverNotification,
            2 => MessageTemplateEventType.OperatorOrSolverNotification,
            3 => MessageTemplateEventType.OperatorOrSolverNotification,
            4 => MessageTemplateEventType.OperatorOrSolverNotification,
            5 => MessageTemplateEventType.OperatorOrSolverNotification,
            _ => MessageTemplateEventType.Unknown
        };

        public static void Update(int sectionId, string notificationKind, CustomNotification notification)
        {
            // Nulls become empty strings before the SQL runs, because a NULL parameter would make
            // the != comparisons below unknown, so they would never match.
            notification.Subject ??= "";
            notification.Message ??= "";

            using (ScopeInfo scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                try
                {
                    // Flags the subject localization only when a template for this kind and
                    // section exists and its stored subject differs from the new one. With no
                    // matching template, the subquery yields NULL and no localization row is
                    // touched.
                    scope.Connection.Execute(@"
                    UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tEmailTemplate' AND sAttribute = 'mSubject' AND iRecordId =
                    (SELECT TOP 1 id FROM tEmailTemplate WHERE sNotificationKind = @Kind AND liHdSectionId = @SectionId AND mSubject != @Subject));",
                    new { SectionId = sectionId, Kind = notificationKind, notification.Subject }, scope.Transaction);

                    // This is the same check as above, applied to the body text through the
                    // mTextBody attribute.
                    scope.Connection.Execute(@"
                    UPDATE tLocalization SET NeedsUpdate = 1 WHERE (sTable = 'tEmailTemplate' AND sAttribute = 'mTextBody' AND iRecordId =
                    (SELECT TOP 1 id FROM tEmailTemplate WHERE sNotificationKind = @Kind AND liHdSectionId = @SectionId AND mTextBody != @Message));",
                    new { SectionId = sectionId, Kind = notificationKind, notification.Message }, scope.Transaction);

                    // bActive takes the UseCustom flag, and the returned row count decides whether
                    // an insert follows.
                    int updateRowsCount = scope.Connection.Execute(@"
                    UPDATE tEmailTemplate
                    SET bActive = @UseCustom,
                    mSubject = @Subject,
                    mTextBody = @Message
                    WHERE liHdSectionId = @SectionId AND sNotificationKind = @Kind;",
                    new {
                        SectionId = sectionId, 
                        Kind = notificationKind, 
                        notification.UseCustom, 
                        notification.Subject, 
                        notification.Message
                    }, scope.Transaction);


                    // nothing was updated, which probably means that the row doesn't exist
                    if (updateRowsCount != 1)
                    {
                        // The new row takes the same values as the update, and both alert rule ids
                        // are left NULL.
                        scope.Connection.Execute(@"
                        INSERT INTO tEmailTemplate(liHdSectionId,sNotificationKind,bActive,mSubject,mTextBody,SamAlertRuleId,TransferConfirmAlertRuleId)
                        VALUES (@SectionId, @Kind, @UseCustom, @Subject, @Message, NULL, NULL);",
                        new
                        {
                            SectionId = sectionId,
                            Kind = notificationKind,
                            notification.UseCustom,
                            notification.Subject,
                            notification.Message
                        }, scope.Transaction);
                    }

                    // The localization flags and the template write are committed together.
                    scope.CommitTransaction();
                }
                catch (System.Transactions.TransactionAbortedException)
                {
                    // Only TransactionAbortedException is caught and rolled back here; any other
                    // exception leaves this method.
                    scope.RollbackTransaction();
                }
            }
        }

        public List<Tuple<string, string>> GetProcessAndNewFormVariables()
        {
            List<Tuple<string, string>> finalOutput = new List<Tuple<string, string>>();

            // When SectionId is positive, the filter is equality on @Section; otherwise it is "in
            // @Sections", which Dapper expands from the parsed SectionsIds list, for example "3,5"
            // becomes 3 and 5. UNION merges the columns reached through the section's ticket type
            // with those on the new-ticket form, and removes duplicates.
            var query = $@"
select distinct c.sColumn, c.sTitle
from TicketTypeColumn ttc
inner join tColumn c on c.iColumnId = ttc.ColumnId
inner join TicketType tt on tt.id = ttc.TicketTypeId
inner join tHdSection ts on ts.TicketTypeId = tt.id
where sTable = N'tHdTicketCust'
and c.Removed is null and ts.iHdSectionId {(SectionId > 0 ? "= @Section" : "in @Sections")}

union

select distinct c.sColumn, c.sTitle
from NewTicketFormColumn NTTC
inner join tColumn c on c.iColumnId = NTTC.ColumnId
where sTable = N'tHdTicketCust'
and c.Removed is null and NTTC.SectionId {(SectionId > 0 ? "= @Section" : "in @Sections")}  
";
            using (ScopeInfo scope = ConnectionScope.Get())
            {
                var output = scope.Connection.Query(query, new { Section = SectionId, Sections = SectionsIds.ToIntList(',') }, scope.Transaction);
                foreach (var item in output)
                {
                    // Each column becomes a token paired with its title. For example, column
                    // Priority gives "[$tHdTicketCust.Priority$]".
                    finalOutput.Add(Tuple.Create($"[$tHdTicketCust.{item.sColumn}$]", item.sTitle));
                }
            }

            // The tokens are sorted by display title, not by column name.
            var finalList = finalOutput.OrderBy(x => x.Item2).ToList();

            return finalList;
        }
    }
}
