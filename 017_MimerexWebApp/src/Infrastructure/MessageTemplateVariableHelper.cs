/*
 * Builds the nested menu of placeholder variables that a message template editor offers, choosing
 * groups and entries from the bits of a MessageTemplateEventType value. GetAsync is the single
 * public entry point: it starts with event-specific entries, then appends approval, request,
 * requester, requested-for, solver, service and SLA groups, several of which are dropped when the
 * TicketName bit is set. Fixed entries pair a wrapped token name with a localized caption, while
 * custom-field entries come from tColumn through Dapper queries, each of which opens its own
 * ConnectionScope. The two injected form services are used only for ticket-name templates, to read
 * the columns shown on a section form.
 */
using Mimerex.API.SD.Model;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Sections.FormEditor;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Mimerex.WebApp.Infrastructure
{
    /// <summary>
    /// Holds the two form services needed by the ticket-name path; the remaining helpers are static
    /// and read the database directly, so an instance carries no state between calls.
    /// </summary>
    public class MessageTemplateVariableHelper
    {
        /// <summary>
        /// Supplies the shown columns when a single section id is given.
        /// </summary>
        private readonly INewTicketSectionFormService sectionFormService;
        /// <summary>
        /// Supplies the shown columns for a list of section ids when the single section id is 0.
        /// </summary>
        private readonly Service.SD.FormEditor.Interfaces.IFormEditorService formEditorService;

        /// <summary>
        /// Bit flags, so one value can describe several aspects of a template at once. Methods test
        /// single bits with &amp; and test pairs with HasFlag, which is true only when every bit of
        /// its argument is set.
        /// </summary>
        [Flags]
        public enum MessageTemplateEventType
        {
            /// <summary>
            /// Unknown has no bits set, so no bit test in this class matches it and GetAsync
            /// returns the generic groups with the full requester and requested-for lists.
            /// </summary>
            Unknown = 0b0,
            NotificationText = 0b1,
            NotificationSubject = 0b10,
            TicketName = 0b100,
            MessageForRequester = 0b1000,
            MessageForApprover = 0b10000,
            TicketResolved = 0b100000,
            TicketReopened = 0b1000000,
            TicketDeadlineChanged = 0b10000000,
            TicketCreated = 0b100000000,
            OperatorOrSolverNotification = 0b1000000000,
            RelatedTicketRule = 0b10000000000,
            // The messages of a process state: to the approvers, and to the requester on the decision.
            TicketApproval = MessageForApprover,
            TicketDecide = MessageForRequester,
            /// <summary>
            /// Any sets each flag above except Unknown and RelatedTicketRule. Because it includes
            /// TicketName, passing Any to GetAsync takes the reduced ticket-name path.
            /// </summary>
            Any = NotificationText | NotificationSubject | MessageForRequester | MessageForApprover | TicketName | TicketResolved | 
                    TicketReopened | TicketDeadlineChanged | TicketCreated | OperatorOrSolverNotification
        }

        public MessageTemplateVariableHelper(INewTicketSectionFormService sectionFormService, Service.SD.FormEditor.Interfaces.IFormEditorService formEditorService)
        {
            this.sectionFormService = sectionFormService;
            this.formEditorService = formEditorService;
        }

        /// <summary>
        /// id is read as a section, state or process id depending on mte (see
        /// GetProcessSpecificVariables), and ids is read only when TicketName is set and id is 0.
        /// The order of the Add calls fixes the order of the groups in the menu.
        /// </summary>
        public async Task<List<NestedDropdownListItem>> GetAsync(int id, string ids, MessageTemplateEventType mte, CancellationToken cancellationToken)
        {
            var result = GetEventSpecificVariables(mte);

            // Approval entries appear only when the MessageForApprover bit is set, which includes
            // TicketApproval because it shares that bit.
            if ((mte & MessageTemplateEventType.MessageForApprover) != 0)
                result.Add(new() { Text = Localization.FirstApprovalState, NestedList = GetApprovalVariables() });

            // This is the only awaited step, because for ticket names it asks the form services
            // for columns.
            result.Add(new() { Text = Localization.Request, NestedList = await GetTicketVariables(id, ids, mte, cancellationToken) });

            result.Add(new() { Text = Localization.Requester, NestedList = GetTicketRequesterVariables(mte) });

            // Ticket-name templates get the short requested-for list of name, department,
            // organization and other; all other templates get the full contact list.
            if ((mte & MessageTemplateEventType.TicketName) != 0)
                result.Add(new() { Text = Localization.RequestedForShort, NestedList = GetTicketRequestedForVariables(mte, false) });
            else
                result.Add(new() { Text = Localization.RequestedForShort, NestedList = GetTicketRequestedForVariables(mte, true) });

            // Solver, service and SLA groups are left out for ticket names. For example, mte =
            // TicketName yields only the request, requester and requested-for groups.
            if ((mte & MessageTemplateEventType.TicketName) == 0)
                result.Add(new() { Text = Localization.Solver, NestedList = GetTicketSolverVariables() });

            if ((mte & MessageTemplateEventType.TicketName) == 0)
                result.Add(new() { Text = Localization.Service, NestedList = GetServiceVariables() });

            if ((mte & MessageTemplateEventType.TicketName) == 0)
                result.Add(new() { Text = Localization.SLA, NestedList = GetSlaVariables() });

            return result;
        }

        #region ticket variables

        /// <summary>
        /// Returns form columns for ticket-name templates. Otherwise it returns a fixed list of
        /// ticket tokens, the message-body extras, and a Fields subgroup loaded from the database.
        /// </summary>
        private async Task<List<NestedDropdownListItem>> GetTicketVariables(int id, string ids, MessageTemplateEventType mte, CancellationToken cancellationToken)
        {
            if ((mte & MessageTemplateEventType.TicketName) != 0)
                return await GetTicketNameTicketVariables(id, ids, cancellationToken);

            List<NestedDropdownListItem> lvi = new()
            {
                new NestedDropdownListItem("TicketID".Wrap(), Localization.RequestNumber),
                new NestedDropdownListItem("TicketMessageTag".Wrap(), Localization.Tag),
                new NestedDropdownListItem("TicketTitle".Wrap(), Localization.Name),
                new NestedDropdownListItem("TicketStatus".Wrap(), Localization.State),
                new NestedDropdownListItem("FirstReactionDeadline".Wrap(), Localization.FirstReactionDeadline),
                new NestedDropdownListItem("TicketDeadline".Wrap(), Localization.ResolveDeadline)
            };

            // Subject lines and related-ticket rules get only the six basic ticket tokens plus
            // Fields. The original message, URLs, tag link and info table are added only when both
            // bits are clear.
            if ((mte & MessageTemplateEventType.NotificationSubject) == 0 && (mte & MessageTemplateEventType.RelatedTicketRule) == 0)
            {
                lvi.Add(new() { Text = Localization.OriginalMessage2, NestedList = GetOriginalMessageVariables(mte) });
                lvi.Add(new("LatestImportantMessage".Wrap(), Localization.LatestImportantMessage));
                lvi.Add(new("TicketUrl".Wrap(), Localization.UrlTicket));
                lvi.Add(new("TicketMessageTagLink".Wrap(), Localization.MessageTagLinkTicket));
                lvi.Add(new("TicketInfo".Wrap(), Localization.BasicInfoTable));
                // Feedback tokens need the feedback feature to be active and are withheld from
                // operator or solver notifications.
                if (ActivationHelper.IsSdFeedbackActivated && (mte & MessageTemplateEventType.OperatorOrSolverNotification) == 0)
                {
                    lvi.Add(new("FeedbackGeneralForm".Wrap(), Localization.Feedback));
                    lvi.Add(new("FeedbackUrl".Wrap(), Localization.FeedbackUrl2));
                }
            }
            // The query behind Fields depends on mte, so id has to be the kind of id that matches
            // that choice.
            lvi.Add(new() { Text = Localization.Fields, NestedList = GetProcessSpecificVariables(id, mte) });

            return lvi;
        }

        /// <summary>
        /// Prefers sectionId. When it is 0, it falls back to sectionIds, turned by ToIntList into a
        /// service-mode form editor context. With neither of them, it returns an empty list.
        /// </summary>
        private async Task<List<NestedDropdownListItem>> GetTicketNameTicketVariables(int sectionId, string sectionIds, CancellationToken cancellationToken)
        {
            List<ColumnModel>? columns = null;
            if (sectionId != 0)
            {
                // The spread copies the returned columns into a List<ColumnModel>.
                columns = [.. await sectionFormService.GetShownColumnsAsync(sectionId, cancellationToken)];
            }
            else if (sectionIds != null)
            {
                var formEditorContext = new Models.Admin.FormEditor.FormEditorContext()
                {
                    Mode = Models.Sections.FormEditor.FormEditorMode.Service,
                    SectionIds = sectionIds.ToIntList()
                };
                columns = (await formEditorService.GetFormEditorDataAsync(formEditorContext, cancellationToken)).ShowedColumns;
            }

            // The null-conditional covers the case where neither id was given, as well as an empty
            // column set; both fall through to an empty list.
            if (columns?.Any() == true)
            {
                // The test checks whether the column name occurs inside the comma-separated
                // literal. This drops those four columns and also any column whose name is a
                // substring of that text.
                return columns.Where(c => "@Attachments,@Description,sHdTicket,RequestedForPersonId".Contains(c.ColumnName) == false)
                    .SelectMany<ColumnModel, NestedDropdownListItem>(c =>
                    {
                        // An Objects column yields two entries: the object names and the object
                        // path.
                        if (c.ColumnName == "Objects")
                        {
                            return [new(c.ColumnName.Wrap(), Localization.ObjectsName), new("ObjectsPath".Wrap(), Localization.ObjectsPath)];
                        }
                        // Columns of tHdTicketCust are qualified as table.column; all other
                        // columns use the bare column name.
                        return [new(c.TableName == "tHdTicketCust" ? $"{c.TableName}.{c.ColumnName}".Wrap() : c.ColumnName.Wrap(), c.Title)];
                    })
                    .ToList();
            }

            return [];
        }

        #endregion ticket variables

        /// <summary>
        /// id is treated as a state id for approver or requester messages, as a process id for
        /// related-ticket rules, and as a section id otherwise. The approver/requester test runs
        /// first, so MessageForApprover | RelatedTicketRule uses the state query.
        /// </summary>
        private static List<NestedDropdownListItem> GetProcessSpecificVariables(int id, MessageTemplateEventType mte)
        {
            if ((mte & MessageTemplateEventType.MessageForApprover) != 0 || (mte & MessageTemplateEventType.MessageForRequester) != 0)
                return GetProcessSpecificVariablesByStateId(id);

            if ((mte & MessageTemplateEventType.RelatedTicketRule) != 0)
                return GetProcessAndSectionsSpecificVariablesByProcessId(id);

            return GetProcessSpecificVariablesBySectionId(id);
        }

        #region dynamic select logic

        /// <summary>
        /// Rows are Dapper dynamic results, so sColumn, sTable and sTitle are resolved at run time.
        /// An Objects row expands into the object name and ObjectsPath entries.
        /// </summary>
        private static List<NestedDropdownListItem> CreateNestedDropdownListItems(IEnumerable<dynamic> variables)
        {
            return variables.SelectMany<dynamic, NestedDropdownListItem>(v =>
            {
                if (v.sColumn == "Objects")
                {
                    return [new($"[${v.sColumn}$]", Localization.ObjectsName), new("ObjectsPath".Wrap(), Localization.ObjectsPath)];
                }

                // Columns outside tHdTicketCust are addressed by column name alone, in the form
                // [$column$].
                if (v.sTable != "tHdTicketCust")
                {
                    return [new NestedDropdownListItem($"[${v.sColumn}$]", v.sTitle)];
                }

                // Custom ticket columns become table.column. The placeholders are filled after
                // Wrap is applied to the template, so Wrap has to keep {0} and {1} intact.
                return [new NestedDropdownListItem(string.Format("{0}.{1}".Wrap(), v.sTable, v.sColumn), v.sTitle)];
            }).ToList();
        }

        /// <summary>
        /// Lists the live columns of the ticket type that the section belongs to, sorted by table
        /// and then title. An unknown section gives an empty list.
        /// </summary>
        private static List<NestedDropdownListItem> GetProcessSpecificVariablesBySectionId(int sectionId)
        {
            using var info = ConnectionScope.Get();
            var variables = info.Connection.Query(@"
select tc.sTable, tc.sColumn, tc.sTitle 
from TicketTypeColumn  ttc
inner join tHdSection ts on ts.TicketTypeId = ttc.TicketTypeId
inner join tColumn tc on tc.iColumnId = ttc.ColumnId
where ts.iHdSectionId = @sectionId and tc.Removed is null
order by sTable, sTitle", new { sectionId }, info.Transaction);

            return CreateNestedDropdownListItems(variables);
        }

        /// <summary>
        /// Combines the process's own columns with the columns on the new-ticket forms of all its
        /// sections. UNION drops rows repeated across both parts, and with no ORDER BY the row
        /// order is left to the database.
        /// </summary>
        private static List<NestedDropdownListItem> GetProcessAndSectionsSpecificVariablesByProcessId(int processId)
        {
            using var info = ConnectionScope.Get();
            var variables = info.Connection.Query(@"
                    SELECT TTC.ColumnId, C.sTitle, C.sTable, C.sColumn
			        FROM TicketTypeColumn AS TTC
			        JOIN tColumn AS C ON C.iColumnId = TTC.ColumnId 
			        WHERE C.Removed IS NULL AND TTC.TicketTypeId = @processId

			        UNION

			        SELECT NTFC.ColumnId, C.sTitle, C.sTable, C.sColumn
			        FROM NewTicketFormColumn AS NTFC
			        JOIN tColumn AS C ON C.iColumnId = NTFC.ColumnId
			        WHERE C.Removed IS NULL AND NTFC.SectionId IN (SELECT iHdSectionId FROM tHdSection WHERE TicketTypeId = @processId)", new { processId }, info.Transaction);

            return CreateNestedDropdownListItems(variables);
        }

        /// <summary>
        /// Combines the columns of the ticket type that owns a live state with the columns of that
        /// status's transition form. The two comment columns are excluded here; the same tokens are
        /// offered by GetEventSpecificVariables and GetApprovalVariables.
        /// </summary>
        private static List<NestedDropdownListItem> GetProcessSpecificVariablesByStateId(int stateId)
        {
            using var info = ConnectionScope.Get();
            var variables = info.Connection.Query(@"
select tc.sTable, tc.sColumn, tc.sTitle
from TicketTypeColumn ttc
inner join tColumn tc on tc.iColumnId = ttc.ColumnId
inner join TicketType tt on tt.id = ttc.TicketTypeId
inner join TicketState ts on ts.TicketTypeId = tt.id
where tc.Removed is null and ts.Removed is null
and ts.id = @stateId

UNION

select tc.sTable, tc.sColumn, tc.sTitle
from TicketStatusTransitionFormColumn tstfc
inner join tColumn tc on tc.iColumnId = tstfc.ColumnId
where tc.Removed is null
and tstfc.StatusId = @stateId
and tc.sColumn not in ('@CommentForApprover', '@CommentForRequester')

order by sTable, sTitle", new { stateId }, info.Transaction);

            return CreateNestedDropdownListItems(variables);
        }

        #endregion dynamic select logic

        /// <summary>
        /// With TicketName set, the list shrinks to name, department, and the organization and
        /// other subgroups. Otherwise the contact, position, office, manager and personal number
        /// entries are inserted between them.
        /// </summary>
        private static List<NestedDropdownListItem> GetTicketRequesterVariables(MessageTemplateEventType mte)
        {
            var result = new List<NestedDropdownListItem>
            {
                new("TicketRequesterName".Wrap(), Localization.Name2),
            };

            if ((mte & MessageTemplateEventType.TicketName) == 0)
            {
                result.Add(new("TicketRequesterMobile".Wrap(), Localization.Mobile));
                result.Add(new("TicketRequesterEmail".Wrap(), Localization.Email));
                result.Add(new("TicketRequesterEmail2".Wrap(), Localization.Email2));
                result.Add(new("TicketRequesterPhoneToWork".Wrap(), Localization.WorkPhone));
                result.Add(new("TicketRequesterPhoneToWork2".Wrap(), Localization.WorkPhone2));
                result.Add(new("TicketRequesterOtherContacts".Wrap(), Localization.AdditionalContacts));
            }

            result.Add(new("TicketRequesterDepartment".Wrap(), Localization.Department));

            if ((mte & MessageTemplateEventType.TicketName) == 0)
            {
                result.Add(new("TicketRequesterPosition".Wrap(), Localization.WorkPosition));
                result.Add(new("TicketRequesterOffice".Wrap(), Localization.Office));
                result.Add(new("TicketRequesterManagerName".Wrap(), Localization.ManagerName));
                result.Add(new("TicketRequesterPersonalNumber".Wrap(), Localization.PersonalNumber));
            }

            // Organization starts with the account name and then appends the custom account
            // columns under the TicketRequesterAccount prefix.
            result.Add(new()
            {
                Text = Localization.Organization,
                NestedList = new List<NestedDropdownListItem> { new("TicketRequesterAccountName".Wrap(), Localization.Name) }
                    .Concat(GetCustomTableVariables("tAccountCust", "TicketRequesterAccount")).ToList()
            });

            result.Add(new()
            {
                Text = Localization.Other,
                NestedList = GetCustomTableVariables("tPersonCust", "TicketRequester")
            });
            return result;
        }

        /// <summary>
        /// Mirrors GetTicketRequesterVariables, with showAll taking the place of the TicketName
        /// test when deciding on the extended entries.
        /// </summary>
        private static List<NestedDropdownListItem> GetTicketRequestedForVariables(MessageTemplateEventType mte, bool showAll)
        {
            var result = new List<NestedDropdownListItem>
            {
                new("TicketRequestedForName".Wrap(), Localization.Name2)
            };

            if (showAll)
            {
                result.Add(new("TicketRequestedForMobile".Wrap(), Localization.Mobile));
                result.Add(new("TicketRequestedForEmail".Wrap(), Localization.Email));
                result.Add(new("TicketRequestedForEmail2".Wrap(), Localization.Email2));
                result.Add(new("TicketRequestedForPhoneToWork".Wrap(), Localization.WorkPhone));
                result.Add(new("TicketRequestedForPhoneToWork2".Wrap(), Localization.WorkPhone2));
                result.Add(new("TicketRequestedForOtherContacts".Wrap(), Localization.AdditionalContacts));
            }

            result.Add(new("TicketRequestedForDepartment".Wrap(), Localization.Department));

            if (showAll)
            {
                result.Add(new("TicketRequestedForPosition".Wrap(), Localization.WorkPosition));
                result.Add(new("TicketRequestedForOffice".Wrap(), Localization.Office));
                result.Add(new("TicketRequestedForManagerName".Wrap(), Localization.ManagerName));
                result.Add(new("TicketRequestedForPersonalNumber".Wrap(), Localization.PersonalNumber));
            }

            result.Add(new()
            {
                Text = Localization.Organization,
                NestedList = new List<NestedDropdownListItem> { new("TicketRequestedForAccountName".Wrap(), Localization.Name) }
                    .Concat(GetCustomTableVariables("tAccountCust", "TicketRequestedForAccount")).ToList()
            });

            result.Add(new()
            {
                Text = Localization.Other,
                NestedList = GetCustomTableVariables("tPersonCust", "TicketRequestedFor")
            });
            return result;
        }

        /// <summary>
        /// Solvers always get the full list, plus two custom-column lookups for the account and the
        /// person.
        /// </summary>
        private static List<NestedDropdownListItem> GetTicketSolverVariables()
        {
            return
            [
                new("TicketSolverName".Wrap(), Localization.Name2),
                new("TicketSolverMobile".Wrap(), Localization.Mobile),
                new("TicketSolverEmail".Wrap(), Localization.Email),
                new("TicketSolverEmail2".Wrap(), Localization.Email2),
                new("TicketSolverPhoneToWork".Wrap(), Localization.WorkPhone),
                new("TicketSolverPhoneToWork2".Wrap(), Localization.WorkPhone2),
                new("TicketSolverOtherContacts".Wrap(), Localization.AdditionalContacts),
                new("TicketSolverDepartment".Wrap(), Localization.Department),
                new("TicketSolverPosition".Wrap(), Localization.WorkPosition),
                new("TicketSolverOffice".Wrap(), Localization.Office),
                new("TicketSolverManagerName".Wrap(), Localization.ManagerName),
                new("TicketSolverPersonalNumber".Wrap(), Localization.PersonalNumber),
                new()
                {
                    Text = Localization.Organization,
                    NestedList = new List<NestedDropdownListItem> { new("TicketSolverAccountName".Wrap(), Localization.Name) }
                        .Concat(GetCustomTableVariables("tAccountCust", "TicketSolverAccount")).ToList()
                },
                new()
                {
                    Text = Localization.Other,
                    NestedList = GetCustomTableVariables("tPersonCust", "TicketSolver")
                }
            ];
        }

        /// <summary>
        /// Custom service columns come from tHdSectionCust under the TicketService prefix and
        /// follow the three fixed entries.
        /// </summary>
        private static List<NestedDropdownListItem> GetServiceVariables()
        {
            var result = new List<NestedDropdownListItem>
            {
                new("TicketService".Wrap(), Localization.Name),
                new("TicketServicePhone".Wrap(), Localization.Phone),
                new("TicketServiceProcess".Wrap(), Localization.Process)
            };
            result.AddRange(GetCustomTableVariables("tHdSectionCust", "TicketService"));
            return result;
        }

        /// <summary>
        /// The SLA name is followed by the custom columns of tSlaCust under the TicketSLA prefix.
        /// </summary>
        private static List<NestedDropdownListItem> GetSlaVariables()
        {
            var result = new List<NestedDropdownListItem>
            {
                new("TicketSLA".Wrap(), Localization.Name)
            };
            result.AddRange(GetCustomTableVariables("tSlaCust", "TicketSLA"));
            return result;
        }

        /// <summary>
        /// A fixed list with no database access; CommentForApprover is offered here rather than
        /// through the state query.
        /// </summary>
        private static List<NestedDropdownListItem> GetApprovalVariables()
        {
            var result = new List<NestedDropdownListItem>
            {
                new("CommentForApprover".Wrap(), Localization.CommentForApprover),
                new("ApprovalByForm".Wrap(), Localization.ApprovalByForm),
                new("ApprovalByEmail".Wrap(), Localization.ApprovalByEmail),
                new("ApprovalStepCurrentApprovers".Wrap(), Localization.ApprovalStepApprovers),
                new("ApprovalStepExpirationTime".Wrap(), Localization.ApprovalStepExpiration),
            };
            return result;
        }

        /// <summary>
        /// Adds tokens tied to the event kind; for many values, such as TicketName alone, the
        /// result is an empty list.
        /// </summary>
        private static List<NestedDropdownListItem> GetEventSpecificVariables(MessageTemplateEventType mte)
        {
            List<NestedDropdownListItem> variables = [];
            // MessageForRequester goes to notification texts that are neither for ticket creation
            // nor for operators or solvers, and to values that set both MessageForApprover and
            // TicketResolved. Example: NotificationText (1) qualifies, while NotificationText |
            // TicketCreated (0b100000001) does not.
            if (((mte & MessageTemplateEventType.NotificationText) != 0 && (mte & MessageTemplateEventType.TicketCreated) == 0 && (mte & MessageTemplateEventType.OperatorOrSolverNotification) == 0)
                || mte.HasFlag(MessageTemplateEventType.MessageForApprover | MessageTemplateEventType.TicketResolved))
            {
                variables.Add(new("MessageForRequester".Wrap(), Localization.MessageForApplicant));
            }
            // HasFlag needs both NotificationText and OperatorOrSolverNotification. For example,
            // 0b1000000001 adds MessageForSolver, while also setting TicketCreated removes it.
            if (mte.HasFlag(MessageTemplateEventType.NotificationText | MessageTemplateEventType.OperatorOrSolverNotification) && (mte & MessageTemplateEventType.TicketCreated) == 0)
            {
                variables.Add(new("MessageForSolver".Wrap(), Localization.MessageForSolver));
            }
            if ((mte & MessageTemplateEventType.MessageForRequester) != 0)
            {
                variables.Add(new("CommentForRequester".Wrap(), Localization.CommentForRequester));
            }
            // The approval result goes to requester messages and to notification texts that also
            // carry TicketResolved.
            if ((mte & MessageTemplateEventType.MessageForRequester) != 0 || mte.HasFlag(MessageTemplateEventType.NotificationText | MessageTemplateEventType.TicketResolved))
            {
                variables.Add(new("ApprovalResultWithComment".Wrap(), Localization.ApprovalResult));
            }
            return variables;
        }

        /// <summary>
        /// Each call opens its own connection scope and runs its own query, so one GetAsync run
        /// without TicketName performs eight of these lookups. Example: ("tSlaCust", "TicketSLA")
        /// turns each column row into the wrapped TicketSLA.tSlaCust.column token, titled with
        /// sTitle.
        /// </summary>
        private static List<NestedDropdownListItem> GetCustomTableVariables(string customTable, string variablePrefix)
        {
            using var info = ConnectionScope.Get();
            var columns = info.Connection.Query(@"
SELECT sTable, sColumn, sTitle
FROM tColumn
WHERE sTable = @customTable AND Removed IS NULL
ORDER BY sTitle", new { customTable }, info.Transaction);
            var variables = columns.Select(v => new NestedDropdownListItem(string.Format("{0}.{1}.{2}".Wrap(), variablePrefix, v.sTable, v.sColumn), v.sTitle)).ToList();
            return variables;
        }

        /// <summary>
        /// Subject, text and the attachment-name list are always offered. The attachments entry
        /// itself is added only for operator or solver notifications.
        /// </summary>
        private static List<NestedDropdownListItem> GetOriginalMessageVariables(MessageTemplateEventType mte)
        {
            var variables = new List<NestedDropdownListItem>
            {
                new("OriginalMessageSubject".Wrap(), Localization.Subject),
                new("OriginalMessage".Wrap(), Localization.Text)
            };

            if (mte.HasFlag(MessageTemplateEventType.OperatorOrSolverNotification))
            {
                variables.Add(new("OriginalMessageAttachments".Wrap(), Localization.Attachments));
            }

            variables.Add(new("OriginalMessageAttachmentList".Wrap(), Localization.AttachmentNamesList));

            return variables;
        }
    }
}
