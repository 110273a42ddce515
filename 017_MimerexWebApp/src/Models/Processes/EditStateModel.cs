/*
 * Backs the editor for a single ticket state of a process. GetEditStateModelAsync builds the model
 * in one of two ways: blank when stateId is 0, or read from the TicketState row. It then derives
 * the editor flags, default transition targets and order. Validate adds model-state errors for the
 * posted form. CreateOrUpdate does the save: it normalizes dependent fields, inserts or updates
 * the row, flags translations, rebuilds transition relations and transition-form columns, writes
 * custom columns and commits the scope's transaction last. StateId carries the edited row id
 * through these calls, with 0 meaning a new row until CreateOrUpdate replaces it with the inserted
 * id.
 */
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.Internal;
using Mimerex.API.SD.Model;
using Mimerex.API.SD;
using Mimerex.API.Utils;
using Mimerex.API;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD;
using Dapper;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System;
using System.Linq;
using System.Threading.Tasks;
using static Mimerex.Global.ModuleInfo;

namespace Mimerex.WebApp.Models.Processes
{
    /// <summary>
    /// Extends the stored ticket-state record with editor-only fields. Inherited members such as
    /// id, TicketTypeId, TicketStateBehaviorId and the approval columns are filled by name from the
    /// columns selected in GetEditStateModelAsync.
    /// </summary>
    public class EditStateModel : Mimerex.API.Common.Model.Database.TicketState
    {
        /// <summary>
        /// Ticket count of the process above which UsedByManyTickets turns true. For example, 101
        /// tickets set the flag and 100 do not.
        /// </summary>
        private const int ManyTicketsThreshold = 100;

        public string ProcessName { get; set; }
        /// <summary>
        /// Id of the edited row as posted by the form; 0 means a new state. CreateOrUpdate keys
        /// every write on this property rather than the inherited id, and sets it to the new row's
        /// id after the insert.
        /// </summary>
        public int StateId { get; set; }
        /// <summary>
        /// State name. Validate requires it to be non-empty, at most 64 characters and not
        /// duplicated within the process or among shared states.
        /// </summary>
        public string TicketState { get; set; }
        /// <summary>
        /// Set on load for a state with Assigning behavior. On save, it forces this state to
        /// Assigning, switches the process's other behavior-2 states to behavior id 10, and links
        /// the process's behavior-1 state to this state.
        /// </summary>
        public bool FirstAssing { get; set; }
        /// <summary>
        /// New states keep true. For stored rows, the load query returns 0 only when the state is
        /// an approval state that already holds at least one ticket.
        /// </summary>
        public bool CanEditApprovalState { get; set; } = true;
        /// <summary>
        /// Enabled for new states and for stored states with Assigning or Common behavior; any
        /// other stored behavior disables it.
        /// </summary>
        public bool AutoPassCheckBoxEnabled { get; set; }
        /// <summary>
        /// True only when the loader was called with order 0, whatever branch it took afterwards.
        /// </summary>
        public bool ClosePopupAfterFinished { get; set; }
        public List<Column> MandatoryColumns { get; set; }
        public string MandatoryColumnsPreview { get; set; }
        /// <summary>
        /// Posted JSON list of Column entries. When ShowTransitionFormEditor is false,
        /// CreateOrUpdate reads each entry's Mandatory flag to add the column to the transition
        /// form or remove it.
        /// </summary>
        public string MandatoryColumnsJson { get; set; }
        public List<State> AllowedStates { get; set; }
        public string AllowedStatesPreview { get; set; }
        /// <summary>
        /// Comma-separated ids of target states. CreateOrUpdate drops empty entries, trims the rest
        /// and parses them with int.Parse, so "3, 5,," yields 3 and 5, and a non-numeric entry
        /// throws FormatException.
        /// </summary>
        public string AllowedStatesIds { get; set; }
        /// <summary>
        /// Derived on load as ApprovalPersonId greater than 0. It selects person-based versus
        /// schema-based approval in Validate and CreateOrUpdate.
        /// </summary>
        public bool ApprovalByPerson { get; set; }
        /// <summary>
        /// True on load when no custom approver template is stored. On save, it nulls the custom
        /// template and removes that template's translations if one had been stored.
        /// </summary>
        public bool UseDefaultMessageTemplate { get; set; }
        /// <summary>
        /// Kept on the TicketType row rather than the state. It is loaded and saved only for
        /// Resolved behavior, and saving caps it at 9999 hours.
        /// </summary>
        public double? BackResolveDeadlineHours { get; set; }
        /// <summary>
        /// Key under which images pasted into the solver instructions are held before save.
        /// CreateOrUpdate hands it to tAct.SaveImagesFromStore together with the final StateId.
        /// </summary>
        public Guid UniqueUploadId { get; set; }
        public CustomColumns CustomCols { get; set; }
        /// <summary>
        /// Captures CustomColumns once, because the getter builds a new object on every read. When
        /// Dapper materializes the model, this runs before id is set, so GetEditStateModelAsync
        /// captures it again after loading.
        /// </summary>
        public EditStateModel()
        {
            CustomCols = CustomColumns;
        }
        /// <summary>
        /// Builds a new CustomColumns for the TicketStateCust table on every read. It uses the
        /// boolean overload while id is 0 and the id overload once the state has a row.
        /// </summary>
        [IgnoreAttribute]
        public CustomColumns CustomColumns
        {
            get { if (id == 0) return new CustomColumns(true, "TicketStateCust");
                return new CustomColumns(id, "TicketStateCust"); }
        }
        public bool Popup { get; set; }
        public bool UseDefaultNotificationForRequesterTemplate { get; set; }
        /// <summary>
        /// Set by SetTransitTo on load and posted back by the form. Validate and CreateOrUpdate use
        /// it to choose which transition fields are required and which are kept.
        /// </summary>
        public TransitToStates TransitTo { get; set; }
        /// <summary>
        /// Count and preview text produced by GetRelatedTicketRules for a stored state; a new state
        /// keeps 0 and null.
        /// </summary>
        public int RelatedTicketRulesCount { get; set; } = 0;
        public string RelatedTicketRules { get; set; }
        /// <summary>
        /// Checkbox state for the solver group role. On load it is true when a role is stored. When
        /// false, CreateOrUpdate nulls SolverGroupRoleId; when true, Validate requires a role.
        /// </summary>
        public bool SolverGroupRoleIdEnabled { get; set; }
        /// <summary>
        /// Computed only for stored states, by comparing the process's ticket count with
        /// ManyTicketsThreshold.
        /// </summary>
        public bool UsedByManyTickets { get; set; }
        public bool ShowNewObject { get; set; }
        /// <summary>
        /// True for approval states using either the default approver template or a custom one that
        /// contains the [$CommentForApprover$] placeholder. CreateOrUpdate applies the same test
        /// when deciding whether the approver comment column stays on the transition form.
        /// </summary>
        public bool ShowCommentForRequesterInEditor { get; set; }
        public bool ShowCommentForApproverInEditor { get; set; }
        public bool ShowTransitionFormEditor { get; set; }
        public bool IsClosedAndAutoCloseEnabled { get; set; }
        /// <summary>
        /// Encodes where a state's outgoing transitions are stored: All uses TransitToAllStates,
        /// Selected uses TicketStateRelation rows, and ByApprovalResult uses the four On…StateId
        /// targets. The numeric values are part of the posted form data.
        /// </summary>
        public enum TransitToStates
        {
            All = 0,
            Selected = 1,
            ByApprovalResult = 2
        }

        /// <summary>
        /// Loads the editor model for stateId within processId. stateId 0 yields defaults for a new
        /// state. Otherwise the row is read, and processId 0 is replaced by the row's TicketTypeId.
        /// A non-zero order overrides Order for both cases. stateId must be 0 or the id of an
        /// existing row, since the model is dereferenced right after the query.
        /// </summary>
        public static async Task<EditStateModel> GetEditStateModelAsync(int processId, int stateId, ITicketRepository ticketRepository, System.Threading.CancellationToken cancellationToken, int order = 0)
        {
            var model = new EditStateModel();

            // Captured from the original order argument before any branch runs, and stored on the
            // model near the end.
            bool closePopupAfterFinished = order == 0;

            var processService = new ProcessService();
            IEnumerable<Mimerex.API.Common.Model.Database.TicketState> allStates;

            // The queries in this block pass scope.Transaction so they run on the scope's
            // connection. The later service calls run after the scope is disposed.
            using (var scope = ConnectionScope.Get())
            {
                // New state: there is no row to read, so the defaults are set here. These are
                // transit to all states, a fresh upload id and no related rules.
                if (stateId == 0)
                {
                    model.AutoPassCheckBoxEnabled = true;
                    model.TransitToAllStates = true;
                    model.UniqueUploadId = Guid.NewGuid();
                    model.RelatedTicketRulesCount = 0;
                }
                else
                {
                    // Replaces the empty model with one that Dapper maps from the row by column
                    // name. CanEditApprovalState is computed in SQL. For example, IsApprovalState
                    // 1 with one ticket in the state gives 0, while no tickets, or a non-approval
                    // state, gives 1.
                    model = await scope.Connection.QueryFirstOrDefaultAsync<EditStateModel>(new CommandDefinition(@"
                select id, TicketState, TicketTypeId, [Description], SolverInstructions, TicketStateBehaviorId, TransitToAllStates, CloseAfterSolution, IsApprovalState,
                OnRejectedStateId, OnApprovalStateId, OnCanceledStateId, OnExpiredStateId, ApprovalSchemaId, [Order],
                ApprovalPersonId, ApprovalExpirationHours, ApprovalAutoStart, CustomMessageForApproverTemplate, SendNotificationForRequester, CustomNotificationForRequesterTemplate, PauseSla,
                DisplayCommandMoveToService, DisplayCommandAssignToSolver, DisplayCommandNewObject, DisplayCommandMoveObjects, SolverGroupRoleId,
                case when IsApprovalState = 1 and exists(
                 select * from tHdTicket where TicketStateId=@stateId
                ) then 0 else 1 end as [CanEditApprovalState]
                from TicketState
                where id = @stateId;",
                      new { stateId = stateId },
                      scope.Transaction,
                      cancellationToken: cancellationToken));

                    // Enabled first and then possibly disabled by the behavior check below.
                    model.AutoPassCheckBoxEnabled = true;
                    // Falls back to the row's process when the caller passed 0. It becomes 0 when
                    // both are missing. Every lookup after this point uses the resolved value.
                    processId = (processId == 0 ? model.TicketTypeId : processId) ?? 0;
                    // Assigning sets FirstAssing. Every other behavior clears it, and any behavior
                    // other than Common also disables the auto-pass checkbox.
                    if (model.TicketStateBehaviorId == (int)TicketStateBehavior.Assigning)
                    {
                        model.FirstAssing = true;
                    }
                    else
                    {
                        model.FirstAssing = false;
                        if (model.TicketStateBehaviorId != (int)TicketStateBehavior.Common)
                            model.AutoPassCheckBoxEnabled = false;
                    }
                    // The deadline lives on the process row, so it is read only for a Resolved
                    // state. SingleOrDefault gives null when the process row is absent.
                    if (model.TicketStateBehaviorId == (int)TicketStateBehavior.Resolved)
                        model.BackResolveDeadlineHours = scope.Connection.Query<double?>(" select BackResolveDeadlineHours from TicketType where id = @processId", new { processId = processId }, scope.Transaction).SingleOrDefault();

                    // Passes the documents found by tDocument.GetBySolverInstruction for this
                    // state to AttachmentHelper.InsertIntextImageToHtml. The returned HTML
                    // replaces the stored solver instructions shown in the editor.
                    var attachmentFormMandatory = tDocument.GetBySolverInstruction(stateId);
                    model.SolverInstructions = AttachmentHelper.InsertIntextImageToHtml(model.SolverInstructions, attachmentFormMandatory, out attachmentFormMandatory);

                    model.UniqueUploadId = new AttachmentsModel().UniqueUploadId;

                    (model.AllowedStatesPreview, model.AllowedStatesIds) = State.GetAllowedStates(processId, stateId);
                    // The role checkbox starts ticked exactly when a role id is stored.
                    model.SolverGroupRoleIdEnabled = model.SolverGroupRoleId.HasValue;
                    (model.RelatedTicketRulesCount, model.RelatedTicketRules) = GetRelatedTicketRules(stateId);
                    // GetCountWithProcess is compared strictly: the flag needs more than
                    // ManyTicketsThreshold tickets.
                    model.UsedByManyTickets = ticketRepository.GetCountWithProcess(processId) > ManyTicketsThreshold;
                }

                // Check if process has Objects column (for showing NewObject command)
                model.ShowNewObject = scope.Connection.QueryFirstOrDefault<bool>(
                    @"select 1 from TicketTypeColumn as tt join tColumn as col on tt.ColumnId=col.iColumnId where tt.TicketTypeId=@processId and col.sColumn = 'Objects' and col.Removed is null order by col.sTitle;",
                    new { processId = processId }, scope.Transaction)
                    && Activation.IsModuleActivated(ModuleId.Omdb); // aktivace modulu ma vliv na zobrazeni, zda se ma nebo nema zobrazit
            }

            // All states of the process. They are used for the default Order of a new state and
            // for the default approval targets below.
            allStates = processService.FindStates(null, processId);
            // A new state opened without an order goes one above the highest Order below 1000. For
            // example, orders 1, 5, 20 and 1500 give 21. At least one state with Order below 1000
            // must exist, since Last throws on an empty sequence.
            if (order == 0 && stateId == 0)
            {
                model.Order = allStates.Where(x => x.Order < 1000).OrderBy(y => y.Order).Last().Order + 1;
            }
            else if (order != 0)
            {
                model.Order = order;
            }
            model.ClosePopupAfterFinished = closePopupAfterFinished;

            // Re-captured now that id comes from the row. The instance built in the constructor
            // saw id 0 and would address no stored values.
            model.CustomCols = model.CustomColumns;
            // Written back so that a new state carries the process id into CreateOrUpdate and
            // StateNameDuplicated.
            model.TicketTypeId = processId;
            model.ProcessName = ProcessModel.GetProcessName(processId);
            model.StateId = stateId;

            // Column.GetColumns returns the column list and, through the out parameter, the
            // preview text shown next to it.
            model.MandatoryColumns = Column.GetColumns(processId, stateId, out string mandatoryColumnsPreview);
            model.MandatoryColumnsPreview = mandatoryColumnsPreview;
            // A null or zero person id counts as schema-based approval.
            model.ApprovalByPerson = (model.ApprovalPersonId ?? 0) > 0;
            model.UseDefaultMessageTemplate = model.CustomMessageForApproverTemplate == null;
            model.UseDefaultNotificationForRequesterTemplate = model.CustomNotificationForRequesterTemplate == null;
            model.ShowCommentForApproverInEditor = model.IsApprovalState && (model.UseDefaultMessageTemplate || (model.CustomMessageForApproverTemplate != null && model.CustomMessageForApproverTemplate.Contains("[$CommentForApprover$]")));
            // Resolved behavior always shows the requester comment. Otherwise, notifications must
            // be on and a custom requester template must contain the [$CommentForRequester$]
            // placeholder. Only that second condition is applied to the form column on save.
            model.ShowCommentForRequesterInEditor = model.TicketStateBehaviorId == (int)TicketStateBehavior.Resolved || (model.SendNotificationForRequester && !model.UseDefaultNotificationForRequesterTemplate && model.CustomNotificationForRequesterTemplate != null && model.CustomNotificationForRequesterTemplate.Contains("[$CommentForRequester$]"));

            // Runs before the defaults below fill the approval targets. That way only targets
            // actually stored on the row can turn the choice into ByApprovalResult.
            model.SetTransitTo();

            var expiredState = processService.FindExpiredState();

            // Unset approval targets default to the first state of the process, so the selectors
            // open with a value. They stay null when the process has no states.
            if (!model.OnApprovalStateId.HasValue)
                model.OnApprovalStateId = allStates.Any() ? allStates.First().id : (int?)null;

            if (!model.OnCanceledStateId.HasValue)
                model.OnCanceledStateId = allStates.Any() ? allStates.First().id : (int?)null;

            if (!model.OnRejectedStateId.HasValue)
                model.OnRejectedStateId = allStates.Any() ? allStates.First().id : (int?)null;

            // Unlike the other three targets, the expired target defaults to the first state
            // returned by FindExpiredState. This is still only done when the process has any
            // state.
            if (!model.OnExpiredStateId.HasValue)
                model.OnExpiredStateId = allStates.Any() ? expiredState.First().id : (int?)null;

            // True for a Closed state when the first Resolved state of the process has
            // CloseAfterSolution set. It is false when the process has no Resolved state.
            model.IsClosedAndAutoCloseEnabled = model.TicketStateBehaviorId == (int)TicketStateBehavior.Closed && 
                allStates.FirstOrDefault(x => x.TicketStateBehaviorId == (int)TicketStateBehavior.Resolved)?.CloseAfterSolution == true;

            // The transition-form editor needs the advanced workflow activated and a state that is
            // neither New nor a Closed state covered by auto-close. When it is hidden,
            // CreateOrUpdate syncs the form columns from MandatoryColumnsJson instead.
            model.ShowTransitionFormEditor = ActivationHelper.IsSDAdvancedWorkflowActivated
                && model.TicketStateBehaviorId != (int)TicketStateBehavior.New
                && !model.IsClosedAndAutoCloseEnabled;

            return model;
        }

        /// <summary>
        /// Returns the total rule count and a preview of at most four entries: the first three
        /// template names, with "..." in the fourth place. For example, rules A to E give (5, "A,
        /// B, C, ..."), rules A to D give (4, "A, B, C, ...") and rules A and B give (2, "A, B").
        /// </summary>
        public static (int count, string text) GetRelatedTicketRules(int stateId)
        {
            var rules = Mimerex.API.SD.TicketState.GetRelatedTicketRules(stateId);
            var count = rules.Count();
            var text = string.Join(", ", rules.Take(4).Select((r, i) => (i != 3 ? r.TicketTemplate.Name : "...")));
            return (count, text);
        }

        /// <summary>
        /// TransitToAllStates wins. ByApprovalResult needs an approval state with all four targets
        /// set. Anything else is Selected. For example, an approval state whose OnExpiredStateId is
        /// null maps to Selected.
        /// </summary>
        public void SetTransitTo()
        {
            if (TransitToAllStates)
            {
                TransitTo = TransitToStates.All;
            }
            else if (IsApprovalState && OnRejectedStateId.HasValue && OnExpiredStateId.HasValue && OnCanceledStateId.HasValue && OnApprovalStateId.HasValue)
            {
                TransitTo = TransitToStates.ByApprovalResult;
            }
            else
            {
                TransitTo = TransitToStates.Selected;
            }
        }

        /// <summary>
        /// Adds errors to the given model state under the form's field names. It reads the bound
        /// properties, except for the expiration hours, which it parses from the raw posted text.
        /// TransitTo is used as posted, without calling SetTransitTo.
        /// </summary>
        public void Validate(ModelStateDictionary state)
        {
            // Length limit for the name, also passed to the error message.
            int TicketStateMaxLength = 64;

            if (string.IsNullOrEmpty(TicketState))
            {
                state.AddModelError("TicketState", Localization.FillInThisField);
            }
            else
            {
                if (TicketState.Length > TicketStateMaxLength)
                    state.AddModelError("TicketState", string.Format(Localization.StringMaxLength, null, TicketStateMaxLength));
                if (StateNameDuplicated(TicketState)) // zkontroluje v tabulce TicketState, zda existuje duplikat
                    state.AddModelError("TicketState", Localization.WarningStateExists);
            }

            // Parses the attempted value with the current person's locale instead of using the
            // bound property. When parsing fails, the value stays 0 and no error is added. Only a
            // parsed negative number such as -2 is rejected.
            if (IsApprovalState && ApprovalAutoStart && ApprovalByPerson)
            {
                state.TryGetValue("ApprovalExpirationHours", out ModelStateEntry approvalExpirationHoursEntry);
                double.TryParse(approvalExpirationHoursEntry.AttemptedValue, NumberStyles.Number, CultureInfo.GetCultureInfo(PersonPrincipal.CurrentPerson.LocaleId()), out double approvalExpirationHoursValue);

                if (approvalExpirationHoursValue < 0)
                    state.AddModelError("ApprovalExpirationHours", Localization.EnterPositiveNumericValue);
            }

            // Approver fields are required only for an approval state without CloseAfterSolution,
            // which matches CreateOrUpdate clearing them otherwise. Auto-start by person needs a
            // person, auto-start without a person needs a schema, and an id of 0 counts as
            // missing.
            if (IsApprovalState && !CloseAfterSolution)
            {
                if (ApprovalAutoStart && ApprovalByPerson)
                {
                    if ((ApprovalPersonId ?? 0) == 0)
                        state.AddModelError("ApprovalPersonId", Localization.FillInThisField);
                }

                if (ApprovalAutoStart && !ApprovalByPerson)
                {
                    if ((ApprovalSchemaId ?? 0) == 0)
                        state.AddModelError("ApprovalSchemaId", Localization.FillInThisField);
                }
            }

            // A Resolved state must supply the process-wide deadline that CreateOrUpdate writes to
            // TicketType.
            if (TicketStateBehaviorId == (int)TicketStateBehavior.Resolved)
            {
                if (!BackResolveDeadlineHours.HasValue)
                    state.AddModelError("BackResolveDeadlineHours", Localization.FillInThisField);
            }

            if (SolverGroupRoleIdEnabled)
            {
                if (!SolverGroupRoleId.HasValue)
                    state.AddModelError("SolverGroupRoleId", Localization.FillInThisField);
            }

            // All needs nothing. Selected needs at least one target id. ByApprovalResult needs
            // each of the four targets and reports each missing one under its own field.
            if (TransitTo == TransitToStates.Selected && string.IsNullOrEmpty(AllowedStatesIds))
            {
                state.AddModelError("AllowedStatesPreview", Localization.SelectAtLeastOneStatus);
            }
            else if (TransitTo == TransitToStates.ByApprovalResult)
            {
                if (!OnApprovalStateId.HasValue) state.AddModelError("OnApprovalStateId", Localization.FillInThisField);
                if (!OnCanceledStateId.HasValue) state.AddModelError("OnCanceledStateId", Localization.FillInThisField);
                if (!OnRejectedStateId.HasValue) state.AddModelError("OnRejectedStateId", Localization.FillInThisField);
                if (!OnExpiredStateId.HasValue) state.AddModelError("OnExpiredStateId", Localization.FillInThisField);
            }
        }
        
        /// <summary>
        /// Saves the state. It reads the stored row for comparison, normalizes fields by
        /// CloseAfterSolution, approval mode and TransitTo, and inserts or updates the row. It then
        /// writes solver instructions, transition relations, transition-form columns and custom
        /// columns, and commits the scope's transaction. It expects Validate to have passed and
        /// TicketTypeId to be set.
        /// </summary>
        public void CreateOrUpdate()
        {
            // These choices are applied first so that every later comparison and write sees the
            // nulls.
            if (UseDefaultMessageTemplate) CustomMessageForApproverTemplate = null;
            if (UseDefaultNotificationForRequesterTemplate) CustomNotificationForRequesterTemplate = null;
            if (!SolverGroupRoleIdEnabled) SolverGroupRoleId = null;

            using var scope = ConnectionScope.Get();

            // Every query below passes scope.Transaction. The commit at the end applies them
            // together.
            scope.BeginTransaction();

            // Stored values as a dynamic row, used to detect changes to name, description,
            // instructions and templates. Order, CustomField1 and PauseSla are also carried over
            // from it.
            var state = scope.Connection.Query(@"
select TicketState, [Description], SolverInstructions, [Order], CustomField1, PauseSla, DisplayCommandMoveToService, CustomMessageForApproverTemplate, CustomNotificationForRequesterTemplate
from TicketState
where id = @StateId;",
                new { StateId = StateId },
                scope.Transaction).SingleOrDefault();
            
            // No stored row, as for a new state: the posted values are used instead. Name and
            // description then compare equal, and both templates count as absent, so no
            // translation is flagged or deleted.
            if (state == null)
            {
                state = new
                {
                    TicketState = TicketState,
                    Description = Description,
                    SolverInstructions = SolverInstructions,
                    Order = Order,
                    CustomField1 = CustomField1,
                    CustomMessageForApproverTemplate = (string)null,
                    CustomNotificationForRequesterTemplate = (string)null
                };
            }

            // A changed name marks its translations as needing an update. The description is
            // handled the same way below.
            if (TicketState != state.TicketState)
            {
                scope.Connection.Query(@"update tLocalization set NeedsUpdate = 1 where (sTable = 'TicketState' and sAttribute = 'TicketState' and iRecordId= @StateId);",
                new { StateId = StateId },
                scope.Transaction);
            }

            if (Description != state.Description)
            {
                scope.Connection.Query(@"update tLocalization set NeedsUpdate = 1 where (sTable = 'TicketState' and sAttribute = 'Description' and iRecordId= @StateId);",
                new { StateId = StateId },
                scope.Transaction);
            }

            // The deadline is written to the process row and capped at 9999 hours. For example,
            // 12000 is saved as 9999. A null value is not capped, because the lifted comparison
            // with 9999 is false.
            if (TicketStateBehaviorId == (int)TicketStateBehavior.Resolved)
            {
                if(BackResolveDeadlineHours > 9999)
                    BackResolveDeadlineHours = 9999;

                scope.Connection.Query(@"update TicketType set BackResolveDeadlineHours = @BackResolveDeadlineHours where id = @TicketTypeId;",
                    new
                    {
                        BackResolveDeadlineHours = BackResolveDeadlineHours,
                        TicketTypeId = TicketTypeId
                    },
                    scope.Transaction);
            }

            // A state without CloseAfterSolution keeps only the approval fields that fit its mode,
            // and then its behavior is settled.
            if (!CloseAfterSolution)
            {
                if (IsApprovalState)
                {
                    if (ApprovalAutoStart)
                    {
                        // Auto-start keeps only the fields of the chosen approver kind. By person
                        // drops the schema; by schema drops the person and the expiration hours.
                        if (ApprovalByPerson) ApprovalSchemaId = null;
                        else { ApprovalPersonId = null; ApprovalExpirationHours = null; }
                        // Switching a stored custom approver template back to the default deletes
                        // that template's translations and rebuilds the localization cache inside
                        // the same transaction.
                        if (state.CustomMessageForApproverTemplate != null && UseDefaultMessageTemplate)
                        {
                            scope.Connection.Query(
                                @$"delete from tLocalization where sTable = N'TicketState' and sAttribute = N'CustomMessageForApproverTemplate' and iRecordId = @StateId;
                                    exec spRebuildLocalizationCache;",
                                new { StateId = StateId },
                                transaction: scope.Transaction);
                        }
                    }
                    else
                    {
                        // Without auto-start, no approver settings are stored.
                        ApprovalSchemaId = null;
                        ApprovalPersonId = null;
                        ApprovalExpirationHours = null;
                    }
                }
                else
                {
                    // A non-approval state stores no approval settings, including its custom
                    // approver template.
                    ApprovalAutoStart = false;
                    ApprovalSchemaId = null;
                    ApprovalPersonId = null;
                    ApprovalExpirationHours = null;
                    CustomMessageForApproverTemplate = null;
                }

                // Approval targets survive only for ByApprovalResult. Clearing them here lets the
                // relation step below rebuild TicketStateRelation, since it runs only when no
                // target is set.
                if (TransitTo != TransitToStates.ByApprovalResult)
                {
                    NullOnApprovalStates();
                }

                // Same cleanup as for the approver template: returning to the default requester
                // template removes the stored template's translations.
                if (state.CustomNotificationForRequesterTemplate != null && UseDefaultNotificationForRequesterTemplate)
                {
                    scope.Connection.Query(
                        @$"delete from tLocalization where sTable = N'TicketState' and sAttribute = N'CustomNotificationForRequesterTemplate' and iRecordId = @StateId;
                                    exec spRebuildLocalizationCache;",
                                new { StateId = StateId },
                                transaction: scope.Transaction);
                }

                // Other states of this process with behavior id 2 are switched to behavior id 10
                // before this state takes Assigning. This keeps a single such state per process.
                if (FirstAssing)
                {
                    scope.Connection.Execute("update TicketState set TicketStateBehaviorId = 10 where TicketTypeId = @TicketTypeId and TicketStateBehaviorId = 2 and id != @StateId",
                        new { TicketTypeId = TicketTypeId, StateId = StateId }, scope.Transaction);
                    TicketStateBehaviorId = (int)TicketStateBehavior.Assigning;
                }
                else if (StateId == 0)
                {
                    TicketStateBehaviorId = (int)TicketStateBehavior.Common;
                }
                else if (TicketStateBehaviorId == (int)TicketStateBehavior.Assigning)
                {
                    TicketStateBehaviorId = (int)TicketStateBehavior.Common;
                }
            }
            else // state je closed a je na nem CloseAfterSolution
            {
                // The auto-close case resets every approval and transition field, keeps the Order
                // read from the row and makes the state transit to all states.
                ApprovalAutoStart = false;
                OnRejectedStateId = null;
                OnApprovalStateId = null;
                OnCanceledStateId = null;
                OnExpiredStateId = null;
                ApprovalSchemaId = null;
                ApprovalPersonId = null;
                ApprovalExpirationHours = null;
                CustomMessageForApproverTemplate = null;
                Order = (int)state.Order;
                CustomField1 = null;
                TransitToAllStates = true;
                IsApprovalState = false;

                WorkflowModel.MoveStatesBetweenResolvedAndClosed(TicketTypeId);

                // Finds the process's non-removed state with behavior id 11 and deletes its
                // transition form. Translations and text-block documents are deleted first because
                // they are located through the section and text-block rows; the columns, sections
                // and text blocks follow.
                scope.Connection.Execute(@"
                    DECLARE @closedStateId int
                    SELECT @closedStateId = id FROM TicketState 
                    WHERE TicketTypeId = @TicketTypeId AND TicketStateBehaviorId = 11 AND Removed IS NULL

                    IF @closedStateId IS NOT NULL
                    BEGIN
                        -- Delete localizations for sections
                        DELETE FROM tLocalization 
                        WHERE sTable = 'TicketStatusTransitionFormSection' AND sAttribute = 'Name'
                            AND iRecordId IN (SELECT Id FROM TicketStatusTransitionFormSection WHERE StatusId = @closedStateId)

                        -- Delete localizations for text blocks
                        DELETE FROM tLocalization 
                        WHERE sTable = 'TicketStatusTransitionFormTextBlock' AND sAttribute = 'TextHtml'
                            AND iRecordId IN (SELECT Id FROM TicketStatusTransitionFormTextBlock WHERE StatusId = @closedStateId)

                        -- Delete documents (inline images) for text blocks
                        DELETE FROM tDocument 
                        WHERE TicketStatusTransitionFormTextBlockId IN (SELECT Id FROM TicketStatusTransitionFormTextBlock WHERE StatusId = @closedStateId)

                        -- Delete form items
                        DELETE FROM TicketStatusTransitionFormColumn WHERE StatusId = @closedStateId
                        DELETE FROM TicketStatusTransitionFormSection WHERE StatusId = @closedStateId
                        DELETE FROM TicketStatusTransitionFormTextBlock WHERE StatusId = @closedStateId
                    END",
                    new
                    {
                        TicketTypeId = TicketTypeId
                    },
                    scope.Transaction);
            }

            // Orders are kept in bands: below 1000, 1001 to 1999, and 2001 to 4999. The insert
            // shifts the process's states from the new Order up to the band top by one. For
            // example, Order 30 shifts 30 to 999, and 1500 shifts 1500 to 1999. An Order of 1000,
            // 2000 or 5000 and above leaves maxRange at 1000, so no rows shift.
            if (StateId == 0)
            {
                //mrizove razeni
                int minOrder = Order;
                int maxRange = 1000;

                if (Order > 1000 && Order < 2000)
                    maxRange = 2000;
                else if (Order > 2000 && Order < 5000)
                    maxRange = 5000;

                // The shift and the insert run as one batch. CustomField1 is always inserted as
                // null. SolverInstructions here is the raw posted HTML and is replaced further
                // down.
                scope.Connection.Query(@"
update TicketState set [Order] = [Order]+1 where [Order] >= @minValue and [Order] < @maxValue and TicketTypeId = @TicketTypeId and Removed IS NULL;

insert into TicketState (TicketTypeId, TicketState, [Description], SolverInstructions, [Order], TicketStateBehaviorId, CustomField1, 
    TransitToAllStates, ApprovalAutoStart, IsApprovalState, OnRejectedStateId, OnApprovalStateId, OnCanceledStateId, OnExpiredStateId,
    ApprovalSchemaId, ApprovalPersonId, ApprovalExpirationHours, CloseAfterSolution, CustomMessageForApproverTemplate, SendNotificationForRequester, CustomNotificationForRequesterTemplate, PauseSla,
    DisplayCommandMoveToService, DisplayCommandAssignToSolver, SolverGroupRoleId, DisplayCommandNewObject, DisplayCommandMoveObjects)
values (@TicketTypeId, @TicketState, @Description, @SolverInstructions, @Order, @TicketStateBehaviorId, null, @TransitToAllStates,
    @ApprovalAutoStart, @IsApprovalState, @OnRejectedStateId, @OnApprovalStateId, @OnCanceledStateId, @OnExpiredStateId,
    @ApprovalSchemaId, @ApprovalPersonId, @ApprovalExpirationHours, @CloseAfterSolution, @CustomMessageForApproverTemplate, @SendNotificationForRequester, @CustomNotificationForRequesterTemplate, @PauseSla, 
    @DisplayCommandMoveToService, @DisplayCommandAssignToSolver, @SolverGroupRoleId, @DisplayCommandNewObject, @DisplayCommandMoveObjects);",
                    new
                    {
                        TicketTypeId = TicketTypeId,
                        TicketState = TicketState,
                        Description = Description,
                        SolverInstructions = SolverInstructions,
                        Order = Order,
                        TicketStateBehaviorId = TicketStateBehaviorId,
                        TransitToAllStates = TransitToAllStates,
                        ApprovalAutoStart = ApprovalAutoStart,
                        IsApprovalState = IsApprovalState,
                        OnRejectedStateId = OnRejectedStateId,
                        OnApprovalStateId = OnApprovalStateId,
                        OnCanceledStateId = OnCanceledStateId,
                        OnExpiredStateId = OnExpiredStateId,
                        ApprovalSchemaId = ApprovalSchemaId,
                        ApprovalPersonId = ApprovalPersonId,
                        ApprovalExpirationHours = ApprovalExpirationHours,
                        CloseAfterSolution = CloseAfterSolution,
                        CustomMessageForApproverTemplate = CustomMessageForApproverTemplate,
                        minValue = minOrder,
                        maxValue = maxRange,
                        SendNotificationForRequester = SendNotificationForRequester,
                        CustomNotificationForRequesterTemplate = CustomNotificationForRequesterTemplate,
                        PauseSla = PauseSla,
                        DisplayCommandMoveToService = DisplayCommandMoveToService,
                        DisplayCommandAssignToSolver = DisplayCommandAssignToSolver,
                        SolverGroupRoleId = SolverGroupRoleId,
                        DisplayCommandNewObject = DisplayCommandNewObject,
                        DisplayCommandMoveObjects = DisplayCommandMoveObjects
                    },
                    scope.Transaction);

                // The new id is found by name within the process. SingleOrDefault returns 0 when
                // nothing matches and throws when several rows match, so this relies on the name
                // uniqueness that Validate checks.
                StateId = scope.Connection.Query<int>(@"
                    select id from TicketState where TicketState = @TicketState and TicketTypeId = @TicketTypeId and Removed is null;",
                        new { TicketState = TicketState, TicketTypeId = TicketTypeId },
                        scope.Transaction).SingleOrDefault();
            }
            else
            {
                // Keeps the stored CustomField1. The update also binds state.Order rather than the
                // posted Order, so saving never reorders a stored state.
                CustomField1 = (int?)state.CustomField1;

                scope.Connection.Execute(@"
                    update TicketState set
                    TicketTypeId = @TicketTypeId,
                    TicketState = @TicketState,
                    [Description] = @Description,
                    [Order] = @Order,
                    TicketStateBehaviorId = @TicketStateBehaviorId,
                    CustomField1 = @CustomField1,
                    TransitToAllStates = @TransitToAllStates,
                    ApprovalAutoStart = @ApprovalAutoStart,
                    IsApprovalState = @IsApprovalState,
                    OnRejectedStateId = @OnRejectedStateId,
                    OnApprovalStateId = @OnApprovalStateId,
                    OnCanceledStateId = @OnCanceledStateId,
                    OnExpiredStateId = @OnExpiredStateId,
                    ApprovalSchemaId = @ApprovalSchemaId,
                    ApprovalPersonId = @ApprovalPersonId,
                    ApprovalExpirationHours = @ApprovalExpirationHours,
                    CloseAfterSolution = @CloseAfterSolution,
                    CustomMessageForApproverTemplate = @CustomMessageForApproverTemplate,
                    CustomNotificationForRequesterTemplate = @CustomNotificationForRequesterTemplate,
                    SendNotificationForRequester = @SendNotificationForRequester,
                    PauseSla = @PauseSla,
                    DisplayCommandMoveToService = @DisplayCommandMoveToService,
                    DisplayCommandAssignToSolver = @DisplayCommandAssignToSolver,
                    SolverGroupRoleId = @SolverGroupRoleId,
                    DisplayCommandNewObject = @DisplayCommandNewObject,
                    DisplayCommandMoveObjects = @DisplayCommandMoveObjects
                    where id = @StateId;",
                        new
                        {
                            TicketTypeId = TicketTypeId,
                            TicketState = TicketState,
                            Description = Description,
                            Order = state.Order,
                            TicketStateBehaviorId = TicketStateBehaviorId,
                            CustomField1 = CustomField1,
                            TransitToAllStates = TransitToAllStates,
                            ApprovalAutoStart = ApprovalAutoStart,
                            IsApprovalState = IsApprovalState,
                            OnRejectedStateId = OnRejectedStateId,
                            OnApprovalStateId = OnApprovalStateId,
                            OnCanceledStateId = OnCanceledStateId,
                            OnExpiredStateId = OnExpiredStateId,
                            ApprovalSchemaId = ApprovalSchemaId,
                            ApprovalPersonId = ApprovalPersonId,
                            ApprovalExpirationHours = ApprovalExpirationHours,
                            CloseAfterSolution = CloseAfterSolution,
                            CustomMessageForApproverTemplate = CustomMessageForApproverTemplate,
                            StateId = StateId,
                            SendNotificationForRequester = SendNotificationForRequester,
                            CustomNotificationForRequesterTemplate = CustomNotificationForRequesterTemplate,
                            PauseSla = PauseSla,
                            DisplayCommandMoveToService = DisplayCommandMoveToService,
                            DisplayCommandAssignToSolver = DisplayCommandAssignToSolver,
                            SolverGroupRoleId = SolverGroupRoleId,
                            DisplayCommandNewObject = DisplayCommandNewObject,
                            DisplayCommandMoveObjects = DisplayCommandMoveObjects
                        },
                        scope.Transaction);

                if (state.PauseSla != PauseSla && TicketTypeId.HasValue) // pokud se zmeni pausovani stavu, prepocita se sla time v pausovanych stavech requestu
                    API.Internal.Ticket.RecalcSlaPausedHoursForProcess(TicketTypeId.Value);
            }

            // JavaScript is stripped and images are saved before the comparison below, so the
            // change check sees the final HTML. SaveImagesFromStore needs the real StateId, which
            // is why this step follows the insert.
            SolverInstructions = SolverInstructions.StripJavaScript();
            SolverInstructions = tAct.SaveImagesFromStore(SolverInstructions, UniqueUploadId, "SolverInstructionsTicketStateId", StateId, tAct.HtmlObjectType.SolverInstruction, this);
            if (SolverInstructions != state.SolverInstructions)
            {
                // pokud se zmenilo zadani rezitele, nastavi se, ze je potreba updatovat jazykove verze textu
                scope.Connection.Query(@"
                    update tLocalization set NeedsUpdate = 1 where (sTable = 'TicketState' and sAttribute = 'SolverInstructions' and iRecordId= @StateId);",
                new { StateId = StateId },
                scope.Transaction);
            }

            // The only write of the cleaned instructions. The earlier update leaves this column
            // untouched, and the insert wrote the raw text.
            scope.Connection.Query(@"
                update TicketState set
                SolverInstructions = @SolverInstructions
                where id = @StateId;",
            new
            {
                SolverInstructions = SolverInstructions,
                StateId = StateId
            },
            scope.Transaction);

            // Outgoing relations are rebuilt only when the state neither transits to all states
            // nor has any approval target set. Old relations are deleted first. Dapper expands the
            // int array into an IN list, so only ids present in TicketState produce rows.
            if (!CloseAfterSolution)
            {
                if (!TransitToAllStates && !OnRejectedStateId.HasValue && !OnExpiredStateId.HasValue && !OnCanceledStateId.HasValue && !OnApprovalStateId.HasValue)
                {
                    scope.Connection.Execute("delete from TicketStateRelation where BeginTicketStateId = @StateId;",
                            new { StateId = StateId },
                            scope.Transaction);
                    if (!string.IsNullOrEmpty(AllowedStatesIds))
                    {
                        var allowedStatesIds = AllowedStatesIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x.Trim())).ToArray();
                        scope.Connection.Execute(@"
                            insert into TicketStateRelation select @StateId, id from TicketState where id in @AllowedStatesIds;",
                         new { StateId = StateId, AllowedStatesIds = allowedStatesIds },
                         scope.Transaction);
                    }
                }
                // If the process's behavior-1 state does not transit to all states and has no
                // relation to this state yet, a relation from it to this state is added. Running
                // it again adds no duplicate.
                if (FirstAssing)
                {
                    scope.Connection.Execute(@"
                        if not exists (select 1 from TicketState where TransitToAllStates = 1 and TicketTypeId = @TicketTypeId and TicketStateBehaviorId = 1 and Removed is null) 
                        begin
	                        if not exists (select 1 from TicketStateRelation where BeginTicketStateId = (select id from TicketState where TicketStateBehaviorId = 1 and TicketTypeId = @TicketTypeId and Removed is null) and EndTicketStateId = @StateId) 
                            begin
		                        insert into TicketStateRelation select id, @StateId from TicketState where TicketStateBehaviorId = 1 and TicketTypeId = @TicketTypeId and Removed is null
	                        end
                        end;",
                    new { TicketTypeId = TicketTypeId, StateId = StateId },
                    scope.Transaction);
                }
            }

            // Runs only while the transition-form editor is hidden, so the posted list drives the
            // form columns directly. Unchecked columns are deleted. Checked columns not yet on the
            // form are appended in column-id order, with Required 1 and Column 0, numbering on
            // from the highest existing Order. For example, with a highest Order of 4, new columns
            // 7 and 9 get 5 and 6; with no rows they start at 0.
            if (!ShowTransitionFormEditor && !string.IsNullOrEmpty(MandatoryColumnsJson))
            {
                var mandatoryColumns = JsonConvert.DeserializeObject<List<Column>>(MandatoryColumnsJson);

                // delete columns which are not mandatory
                var invisibleColumns = mandatoryColumns.Where(x => !x.Mandatory).Select(x => x.ColumnId.ToString()).ToArray();
                if (invisibleColumns.Length > 0)
                {
                    var stateINColumnsIds = string.Join(",", invisibleColumns);
                    scope.Connection.Execute($"delete from TicketStatusTransitionFormColumn where StatusId = @StateId and ColumnId in ({stateINColumnsIds});", new { StateId = StateId }, scope.Transaction);
                }

                // insert TicketStatusTransitionFormColumn for mandatory columns (which are set to be visible and mandatory)
                var columnINMandatoryColumns = mandatoryColumns.Where(x => x.Mandatory).Select(x => x.ColumnId.ToString()).ToArray();
                if (columnINMandatoryColumns.Length > 0)
                {
                    var columnINMandatoryColumnsIds = string.Join(",", columnINMandatoryColumns);
                    scope.Connection.Execute(@$"
                        insert into TicketStatusTransitionFormColumn (StatusId, ColumnId, [Order], [Required], [Column])
                        select @StateId, iColumnId, 
                            ISNULL((select MAX([Order]) from TicketStatusTransitionFormColumn where StatusId = @StateId), -1) 
                            + ROW_NUMBER() OVER (ORDER BY iColumnId),
                            1, 0
                        from tColumn where iColumnId in ({columnINMandatoryColumnsIds}) and iColumnId not in (
	                        select ColumnId from TicketStatusTransitionFormColumn WHERE StatusId = @StateId);",
                    new { StateId = StateId },
                    scope.Transaction);
                }
            }

            // The column is looked up by name. A missing column yields 0 and skips the sync. The
            // test matches ShowCommentForApproverInEditor. The column is appended after the
            // highest Order among columns, sections and text blocks, or removed, and an existing
            // entry is never added twice.
            var commentForApproverColumnId = scope.Connection.QueryFirstOrDefault<int>(@"select iColumnId from tColumn where sTable = 'tHdTicket' and sColumn = '@CommentForApprover'", null, scope.Transaction);
            if (commentForApproverColumnId > 0)
            {
                var addCommentForApproverColumn = IsApprovalState && (UseDefaultMessageTemplate || (CustomMessageForApproverTemplate != null && CustomMessageForApproverTemplate.Contains("[$CommentForApprover$]")));

                if (addCommentForApproverColumn)
                {
                    scope.Connection.Execute(@"
                        if not exists (select 1 from TicketStatusTransitionFormColumn where StatusId = @StateId and ColumnId = @columnId)
                        begin
                            insert into TicketStatusTransitionFormColumn (StatusId, ColumnId, [Order], [Required], [Column])
                            values (@StateId, @columnId, 
                                ISNULL((select MAX([Order]) from (
                                    select [Order] from TicketStatusTransitionFormColumn where StatusId = @StateId
                                    union all
                                    select [Order] from TicketStatusTransitionFormSection where StatusId = @StateId
                                    union all
                                    select [Order] from TicketStatusTransitionFormTextBlock where StatusId = @StateId
                                ) t), -1) + 1, 1, 0)
                        end",
                    new { StateId = StateId, columnId = commentForApproverColumnId },
                    scope.Transaction);
                }
                else
                {
                    scope.Connection.Execute(@"delete from TicketStatusTransitionFormColumn where StatusId = @StateId and ColumnId = @columnId",
                    new { StateId = StateId, columnId = commentForApproverColumnId },
                    scope.Transaction);
                }
            }

            // Same sync for the requester comment column. Unlike ShowCommentForRequesterInEditor,
            // Resolved behavior alone does not add it.
            var commentForRequesterColumnId = scope.Connection.QueryFirstOrDefault<int>(@"select iColumnId from tColumn where sTable = 'tHdTicket' and sColumn = '@CommentForRequester'", null, scope.Transaction);
            if (commentForRequesterColumnId > 0)
            {
                var addCommentForRequesterColumn = SendNotificationForRequester && !UseDefaultNotificationForRequesterTemplate && CustomNotificationForRequesterTemplate != null && CustomNotificationForRequesterTemplate.Contains("[$CommentForRequester$]");

                if (addCommentForRequesterColumn)
                {
                    scope.Connection.Execute(@"
                        if not exists (select 1 from TicketStatusTransitionFormColumn where StatusId = @StateId and ColumnId = @columnId)
                        begin
                            insert into TicketStatusTransitionFormColumn (StatusId, ColumnId, [Order], [Required], [Column])
                            values (@StateId, @columnId, 
                                ISNULL((select MAX([Order]) from (
                                    select [Order] from TicketStatusTransitionFormColumn where StatusId = @StateId
                                    union all
                                    select [Order] from TicketStatusTransitionFormSection where StatusId = @StateId
                                    union all
                                    select [Order] from TicketStatusTransitionFormTextBlock where StatusId = @StateId
                                ) t), -1) + 1, 1, 0)
                        end",
                    new { StateId = StateId, columnId = commentForRequesterColumnId },
                    scope.Transaction);
                }
                else
                {
                    scope.Connection.Execute(@"delete from TicketStatusTransitionFormColumn where StatusId = @StateId and ColumnId = @columnId",
                    new { StateId = StateId, columnId = commentForRequesterColumnId },
                    scope.Transaction);
                }
            }

            // A new state's custom-column set was built while the id was 0, so it receives the new
            // id before UpdateValues writes its values.
            if (CustomCols.Id == 0) CustomCols.Id = StateId;
            CustomCols.UpdateValues();
            scope.CommitTransaction();
        }

        /// <summary>
        /// Clears the four approval-result targets. CreateOrUpdate calls it whenever TransitTo is
        /// not ByApprovalResult.
        /// </summary>
        private void NullOnApprovalStates()
        {
            OnRejectedStateId = null;
            OnApprovalStateId = null;
            OnCanceledStateId = null;
            OnExpiredStateId = null;
        }

        /// <summary>
        /// Counts non-removed states named stateName other than this one. These are states either
        /// in this state's process or shared (TicketTypeId null) with a behavior id outside 1, 2, 3
        /// and 11. Name equality follows the database collation, so case sensitivity depends on it.
        /// </summary>
        public bool StateNameDuplicated(string stateName)
        {
            using var scope = ConnectionScope.Get();
            var stateAvail = scope.Connection.Query<int>("select count(*) from TicketState where ((TicketTypeId is null and TicketStateBehaviorId not in (1, 2, 3, 11)) or TicketTypeId = @ProcessId) and id != @StateId and TicketState = @stateName and Removed is null",
                new
                {
                    ProcessId = TicketTypeId,
                    StateId = StateId,
                    stateName = stateName
                }, scope.Transaction).SingleOrDefault();

            return stateAvail > 0;
        }

        /// <summary>
        /// Returns the name of another non-removed behavior-2 state in the process, or null when
        /// there is none. SingleOrDefault throws if more than one such state exists.
        /// </summary>
        public static string GetUsedAssignedState(int processId, int stateId)
        {
            using var scope = ConnectionScope.Get();

            var result = scope.Connection.Query<string>("select TicketState from TicketState where TicketTypeId = @processId and id != @stateId and TicketStateBehaviorId = 2 and Removed is null",
                new { processId = processId, stateId = stateId }, scope.Transaction).SingleOrDefault();

            return result;
        }

        /// <summary>
        /// Returns an empty string when the process's behavior-1 state transits to all states or
        /// already has a relation to stateId. Otherwise it returns that state's name. If the
        /// process has no behavior-1 state, the count is 0 and the name query returns null.
        /// </summary>
        public static string ValidateStateCanFollowNew(int processId, int stateId)
        {
            string result = "";
            using var scope = ConnectionScope.Get();

            var exists = scope.Connection.Query<int>(
                @"
if not exists (select 1 from TicketState where TransitToAllStates = 1 and TicketTypeId = @processId AND TicketStateBehaviorId = 1 and Removed is null)
begin select count(*) as cnt from TicketStateRelation where BeginTicketStateId = (select id from TicketState where TicketStateBehaviorId = 1 AND TicketTypeId = @processId and Removed is null) AND EndTicketStateId = @stateId end
else begin select 1 as cnt end;",
                new { processId = processId, stateId = stateId }, scope.Transaction).SingleOrDefault();

            if (exists == 0)
            {
                result = scope.Connection.Query<string>("select TicketState from TicketState where TicketTypeId = @processId and TicketStateBehaviorId = 1 and Removed is null",
                    new { processId = processId }, scope.Transaction).SingleOrDefault();
            }
            
            return result;
        }
    }
}
