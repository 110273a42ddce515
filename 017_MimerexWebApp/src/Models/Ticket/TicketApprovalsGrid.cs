/*
 * Shows the approval steps of one ticket as a grid. DeclareColumns sets the visible and hidden
 * columns, and the nested select response builds the SQL that loads every approval item of every
 * approval on the ticket. CustomViewParameters then turns each row's raw fields into the values
 * the cell views receive. The ticket id travels with the grid: OnInitialSelect writes it into the
 * response's additional parameters under "ticketId", and the dictionary constructor reads it back
 * under the same key. State labels and delegate texts are localized strings passed to the query as
 * parameters rather than written into the SQL text.
 */
using System.Collections.Generic;
using System.Data;
using System;
using Mimerex.WebApp.Models.Grid;
using static Mimerex.WebApp.Models.Grid.ColumnDefinition;
using Callbacks = Mimerex.WebApp.Models.Grid.Callbacks;

namespace Mimerex.WebApp.Models.Ticket
{
    /// <summary>
    /// Grid of a ticket's approval items, bound to a single ticket through TicketId.
    /// </summary>
    public class TicketApprovalsGrid : WebGrid
    {
        public const string PROFILE_NAME = "WebApp\\TicketApprovalsGrid";

        public int TicketId { get; set; }

        public TicketApprovalsGrid(int ticketId) : base(PROFILE_NAME)
        {
            this.TicketId = ticketId;

            AllowHighlight = true;
            AllowClickToUrl = true;
            DeclareColumns();
        }

        /// <summary>
        /// Reads the id from the "ticketId" entry that OnInitialSelect writes, so "42" gives
        /// TicketId 42; a missing key throws KeyNotFoundException and a non-numeric value makes
        /// int.Parse throw FormatException.
        /// </summary>
        public TicketApprovalsGrid(Dictionary<string, string> additionalData) : this(int.Parse(additionalData["ticketId"])) { }

        /// <summary>
        /// Apart from CheckBoxSelect, each id's name equals a column alias in the SQL of
        /// FormatQuery, such as ApproversList or ApprovalDeadline.
        /// </summary>
        public enum ColumnIds
        {
            CheckBoxSelect,
            TicketStateIcon,
            ApproversList,
            ApproverMessage,
            ApprovalSchemaAndApprovalItem,
            TicketState,
            CurrentApproval,
            ApprovalStarted,
            ApprovalEnded,
            MessageForApprover,
            ApprovalDeadline
        }

        public override void DeclareColumns()
        {
            AddCheckboxColumn(ColumnIds.CheckBoxSelect, EGridListHeaderDataFlag.gccfNoFilter | EGridListHeaderDataFlag.gccfAlignCenter | EGridListHeaderDataFlag.gccfPermanentCheckbox);
            
            // The query fills this column with localized state text, but the icon shown in the
            // cell is chosen from ApprovalItemResultId in CustomViewParameters.
            AddDbColumn(Resources.Localization.State, ColumnIds.TicketStateIcon, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/FabricIconStringCell.cshtml", EGridListHeaderDataFlag.gccfAlignLeft);
            
            AddDbColumn(Resources.Localization.ApprovalItemType, ColumnIds.ApproversList, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            
            AddDbColumn(Resources.Localization.ApproverMessage, ColumnIds.ApproverMessage, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            
            AddDbColumn(Resources.Localization.ApprovalSchemaAndApprovalItem, ColumnIds.ApprovalSchemaAndApprovalItem, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/StringCell.cshtml", EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
            
            AddDbColumn(Resources.Localization.StateTicket, ColumnIds.TicketState, SqlDbType.NVarChar, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfAlignLeft);
         
            AddDbColumn(Resources.Localization.CurrentApproval, ColumnIds.CurrentApproval, SqlDbType.Bit, null, EGridListHeaderDataFlag.gccfSortable);
            
            AddDbColumn(Resources.Localization.ApprovalStarted, ColumnIds.ApprovalStarted, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfSortDesc | EGridListHeaderDataFlag.gccfAlignRight);
            
            AddDbColumn(Resources.Localization.ApprovalEnded, ColumnIds.ApprovalEnded, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfSortDesc | EGridListHeaderDataFlag.gccfAlignRight);
            
            AddDbColumn(Resources.Localization.MessageForApprover, ColumnIds.MessageForApprover, SqlDbType.NVarChar, "~/Views/Shared/Grid/Cells/LinkCell.cshtml", EGridListHeaderDataFlag.gccfAlignLeft);

            AddDbColumn(Resources.Localization.ApprovalsGridDeadline, ColumnIds.ApprovalDeadline, SqlDbType.DateTime, null, EGridListHeaderDataFlag.gccfSortable | EGridListHeaderDataFlag.gccfSortDesc | EGridListHeaderDataFlag.gccfAlignRight);

            // Hidden data columns carry row fields that CustomViewParameters reads: the result id
            // for the icon, the authority flags and custom text for the item type, the act ids for
            // links, and ApproverName as the approver fallback.
            AddDataColumn("ApprovalItemId", true);
            AddDataColumn("ApprovalItemResultId");
            AddDataColumn("AuthorityRequester");
            AddDataColumn("bApprovalSchemaItemAuthorityManagerOfUser");
            AddDataColumn("bApprovalSchemaItemAuthorityRootManagerOfUser");
            AddDataColumn("CustomApproval");
            AddDataColumn("MessageForApproverId");
            AddDataColumn("ApproverName");
        }

        public override string DefaultSortExpression()
        {
            return "[ApproversList] ASC";
        }

        public override Dictionary<string, object> CustomViewParameters(string dbColumn, IDictionary<string, object> rowData)
        {
            if (dbColumn == "ApproversList")
            {
                // Falls back to the recorded approver's name when the list is null, then to an
                // empty string, so the cell never gets null.
                var approverName = (rowData["ApproversList"] ?? rowData["ApproverName"]) ?? string.Empty;

                return new Dictionary<string, object>
                {
                    { "value", approverName }
                };
            }

            // Suffixes the schema name with the item's authority, checking in order requester,
            // immediate superior, top manager, then custom text, where empty custom text means a
            // group. Example: schema "Purchase" with AuthorityRequester 0 and the manager flag 1
            // gives "Purchase/" plus the ImmediateSuperiorOfRequester label. A null schema name
            // leaves the value empty.
            if (dbColumn == "ApprovalSchemaAndApprovalItem")
            {
                string approvalItemType = "";
                if (rowData["ApprovalSchemaAndApprovalItem"] != null)
                {
                    // The int casts rely on the query's CASE expressions, which turn each flag
                    // into 0 or 1 even when no schema item is joined.
                    if (Convert.ToBoolean((int)rowData["AuthorityRequester"]))
                        approvalItemType = (string)rowData["ApprovalSchemaAndApprovalItem"] + "/" + Resources.Localization.Requester;
                    else if (Convert.ToBoolean((int)rowData["bApprovalSchemaItemAuthorityManagerOfUser"]))
                        approvalItemType = (string)rowData["ApprovalSchemaAndApprovalItem"] + "/" + Resources.Localization.ImmediateSuperiorOfRequester;
                    else if (Convert.ToBoolean((int)rowData["bApprovalSchemaItemAuthorityRootManagerOfUser"]))
                        approvalItemType = (string)rowData["ApprovalSchemaAndApprovalItem"] + "/" + Resources.Localization.TopManager;
                    else if (string.IsNullOrEmpty((string)rowData["CustomApproval"]))
                        approvalItemType = (string)rowData["ApprovalSchemaAndApprovalItem"] + "/" + Resources.Localization.Group;
                    else
                        approvalItemType = (string)rowData["ApprovalSchemaAndApprovalItem"] + "/" + (string)rowData["CustomApproval"];
                }
                

                return new Dictionary<string, object>
                {
                    { "value",  approvalItemType}
                };
            }

            if (dbColumn == "TicketStateIcon")
            {
                Dictionary<string, object> args = new Dictionary<string, object>();
                List<Tuple<string, string, string>> icons = new List<Tuple<string, string, string>>();
                // Result ids 1 to 5 each map to one icon name, color class and localized label.
                // Any other id, including a null value that Convert.ToInt32 turns into 0, leaves
                // the list empty, so the cell gets no icon.
                switch (Convert.ToInt32(rowData["ApprovalItemResultId"]))
                {
                    case 1:
                        icons.Add(new Tuple<string, string, string>("question_circle_20_regular", "icon-color-blue", Resources.Localization.WaitingForApprove));
                        break;
                    case 2:
                        icons.Add(new Tuple<string, string, string>("checkmark_circle_20_filled", "icon-color-green", Resources.Localization.Approved));
                        break;
                    case 3:
                        icons.Add(new Tuple<string, string, string>("dismiss_circle_20_filled", "icon-color-red", Resources.Localization.Rejected));
                        break;
                    case 4:
                        icons.Add(new Tuple<string, string, string>("clock_20_regular", "icon-color-red", Resources.Localization.Expired));
                        break;
                    case 5:
                        icons.Add(new Tuple<string, string, string>("dismiss_circle_20_regular", "icon-color-red", Resources.Localization.Canceled));
                        break;
                }
                args.Add("showText", true);
                args.Add("icons", icons);
                args.Add("maxImagesCount", 1);
                return args;
            }

            if (dbColumn == "ApproverMessage")
            {
                // The link is built only when the row has notes and the current person may read
                // the approval item's act; otherwise an empty dictionary is returned. The URL
                // targets the Act controller's Index with the item id and the ApprovalItem type.
                bool montyHasAccessToAct = ActDetailModel
                                               .CanReadAct((int)rowData["ApprovalItemId"], ActDetailModel.ActType.ApprovalItem, Infrastructure.PersonPrincipal.CurrentPersonId);
                if (rowData["ApproverMessage"] != null & montyHasAccessToAct)
                {
                    return new Dictionary<string, object>
                    {
                        { "text", Resources.Localization.Event },
                        { "title", (string)rowData["ApproverMessage"] },
                        { "url", Infrastructure.UrlHelper.DefaultAction("Index", "Act", new { id = (int)rowData["ApprovalItemId"], type = ActDetailModel.ActType.ApprovalItem }) }
                    };
                }
                else
                {
                    return new Dictionary<string, object>();
                }
            }

            if (dbColumn == "MessageForApprover")
            {
                // A step without a message for the approver has a null MessageForApproverId and
                // shows an empty cell.
                bool montyHasAccessToAct = rowData["MessageForApproverId"] != null && ActDetailModel
                                                .CanReadAct((int)rowData["MessageForApproverId"], ActDetailModel.ActType.Act, Infrastructure.PersonPrincipal.CurrentPersonId);
                // Same rule as the approver message, but the link opens the message act itself,
                // with type Act.
                if (rowData["MessageForApprover"] != null & montyHasAccessToAct)
                {
                    return new Dictionary<string, object>
                    {
                        { "text", Resources.Localization.Event },
                        { "title", (string)rowData["MessageForApprover"] },
                        { "url", Infrastructure.UrlHelper.DefaultAction("Index", "Act", new { id = (int)rowData["MessageForApproverId"], type = ActDetailModel.ActType.Act }) }
                    };
                }
                else
                {
                    return new Dictionary<string, object>();
                }


            }

            // Columns not handled above, such as the dates and TicketState, use the base grid's
            // parameters.
            return base.CustomViewParameters(dbColumn, rowData);
        }

        public override bool EmptyInitialSelect()
        {
            return true;
        }

        public override void OnInitialSelect(Callbacks.SelectCallbackResponse response)
        {
            // Stored as text under "ticketId", which the dictionary constructor parses back with
            // int.Parse.
            response.AdditionalParameters["ticketId"] = TicketId.ToString();
        }

        public override Callbacks.SelectCallbackResponse GetSelectCallbackResponse(Callbacks.CallbackModel? model)
        {
            // Without a callback model the response is built from the grid alone; otherwise it is
            // built from both the model and the grid.
            if (model == null)
                return new TicketApprovalsSelectResponse(this);
            else
                return new TicketApprovalsSelectResponse(model, this);
        }

        /// <summary>
        /// Select response whose FormatQuery supplies this grid's SQL and its parameters.
        /// </summary>
        public class TicketApprovalsSelectResponse : Callbacks.SelectCallbackResponse
        {
            public TicketApprovalsSelectResponse(TicketApprovalsGrid grid) : base(grid)
            {

            }
            public TicketApprovalsSelectResponse(Callbacks.CallbackModel model, TicketApprovalsGrid grid) : base(model, grid)
            {

            }

            /// <summary>
            /// Builds one row per approval item across all approvals of the ticket. CurrentApproval
            /// is 1 only for the approval that the ticket's ApprovalId points to; other approvals
            /// find no tHdTicket row and get 0. While an item has no end date, ApproversList joins
            /// every name from ftApprovers: FOR XML PATH gives ", A, B" and STUFF drops the first
            /// two characters, leaving "A, B". Once the item has ended, the list shows the deciding
            /// person plus any deputy.
            /// </summary>
            protected override void FormatQuery()
            {
                // The LEFT JOIN on tAct keeps a step with no message-for-approver act, with a null
                // message.
                _query = $@"
                SELECT AI.iHdTicketApprovalItemId as ApprovalItemId, 
                CASE 
	                WHEN AI.liHdTicketApprovalItemHdTicketApprovalItemResultId = 1 THEN 
	                @stateWaitingForApprove 
	                WHEN AI.liHdTicketApprovalItemHdTicketApprovalItemResultId = 2 THEN 
	                @stateApproved 
	                WHEN AI.liHdTicketApprovalItemHdTicketApprovalItemResultId = 3 THEN 
	                @stateRejected 
	                WHEN AI.liHdTicketApprovalItemHdTicketApprovalItemResultId = 4 THEN 
	                @stateExpired 
	                WHEN AI.liHdTicketApprovalItemHdTicketApprovalItemResultId = 5 THEN 
	                @stateCanceled 
                END as TicketStateIcon,
                AI.mHdTicketApprovalItemNotes as ApproverMessage,
                CAST(CASE WHEN AI.liHdTicketApprovalItemApprovalSchemaItemId is not null THEN (TAS.sApprovalSchema) ELSE NULL END AS nvarchar(400)) as ApprovalSchemaAndApprovalItem, 
                CAST(CASE WHEN TA.iHdTicketApprovalId = TT.ApprovalId THEN 1 ELSE 0 END AS bit) as CurrentApproval,
                AI.Started as ApprovalStarted,
                AI.dHdTicketApprovalItem as ApprovalEnded,
                TS.TicketState,
                AI.liHdTicketApprovalItemHdTicketApprovalItemResultId as ApprovalItemResultId,
                CASE WHEN TSI.AuthorityRequester IS NULL THEN 0
	                 WHEN TSI.AuthorityRequester = 1 THEN 1
	                 ELSE 0
                END as AuthorityRequester, 
                CASE WHEN TSI.bApprovalSchemaItemAuthorityManagerOfUser IS NULL THEN 0
	                 WHEN TSI.bApprovalSchemaItemAuthorityManagerOfUser = 1 THEN 1
	                 ELSE 0
                END as bApprovalSchemaItemAuthorityManagerOfUser,
                CASE WHEN TSI.bApprovalSchemaItemAuthorityRootManagerOfUser IS NULL THEN 0
	                 WHEN TSI.bApprovalSchemaItemAuthorityRootManagerOfUser = 1 THEN 1
	                 ELSE 0
                END as bApprovalSchemaItemAuthorityRootManagerOfUser,
                TSI.sCustom as CustomApproval,
                CASE
                    WHEN AI.dHdTicketApprovalItem IS NULL THEN
                        (SELECT STUFF((SELECT ', ' + p.sPerson + 
                            CASE
                                WHEN p.IsOutOfOffice=1 and p.liPersonDelegatePersonId is not null and a.isDelegateApprover = 0
                                    THEN ' (' + @delegateLabel + ': ' + delegate.sPerson + ')'   
                                WHEN p.IsOutOfOffice=1
                                    THEN ' (' + @outOfOfficeLabel + ')'
                            ELSE ''
                        END
                        FROM ftApprovers(AI.iHdTicketApprovalItemId) a
                        JOIN tPerson p ON a.iPersonId = p.iPersonId
                        LEFT JOIN tPerson delegate ON p.liPersonDelegatePersonId = delegate.iPersonId
                        FOR XML PATH('')), 1, 2, ''))
                    ELSE PER.sPerson + ISNULL(', (' + @delegateLabel + ': ' + Deputy.sPerson + ')', '')
                END AS ApproversList,
                AI.MessageForApproverActId as MessageForApproverId,
                AI.dExpiration as ApprovalDeadline,
                tAct.mActNotice as MessageForApprover,
                PER.sPerson as ApproverName
                FROM tHdTicketApproval TA 
                LEFT JOIN tHdTicket TT ON TT.ApprovalId = TA.iHdTicketApprovalId
                JOIN tHdTicketApprovalItem AI ON AI.liHdTicketApprovalItemHdTicketApprovalId = TA.iHdTicketApprovalId
                LEFT JOIN tAct ON tAct.iActId = AI.MessageForApproverActId
                LEFT JOIN tApprovalSchema TAS ON TA.liHdTicketApprovalApprovalSchemaId = TAS.iApprovalSchemaId
                LEFT JOIN tApprovalSchemaItem TSI ON AI.liHdTicketApprovalItemApprovalSchemaItemId = TSI.iApprovalSchemaItemId
                LEFT JOIN tPerson PER ON PER.iPersonId = AI.liHdTicketApprovalItemPersonId
                LEFT JOIN tPerson Deputy ON Deputy.iPersonId = AI.DeputyApproverPersonId
                LEFT JOIN tRole TR ON TR.iRoleId = TSI.liApprovalSchemaItemAuthorityRoleId
                LEFT JOIN TicketState TS ON TS.id = TA.TicketStateId
                WHERE TA.liHdTicketApprovalHdTicketId = @ticketId";
                // The localized texts are bound as parameters for the state CASE and for the
                // delegate and out-of-office suffixes. ISNULL drops the deputy suffix when no
                // deputy exists, because concatenating a null name yields null.
                _whereParameters.Add("stateWaitingForApprove", Resources.Localization.WaitingForApprove);
                _whereParameters.Add("stateApproved", Resources.Localization.Approved);
                _whereParameters.Add("stateRejected", Resources.Localization.Rejected);
                _whereParameters.Add("stateExpired", Resources.Localization.Expired);
                _whereParameters.Add("stateCanceled", Resources.Localization.Canceled);
                _whereParameters.Add("delegateLabel", Resources.Localization.ApprovalsGridDelegate);
                _whereParameters.Add("outOfOfficeLabel", Resources.Localization.ApprovalGridOutOfOffice);
                // The ticket id comes from the grid this response was built for and is bound as
                // Int32.
                _whereParameters.Add("ticketId",((TicketApprovalsGrid)_grid).TicketId, DbType.Int32);
            }
        }

        public override string GetInitialProfileValue()
        {
            return Resources.Localization.TicketApprovals_StateString;
        }
    }
}
