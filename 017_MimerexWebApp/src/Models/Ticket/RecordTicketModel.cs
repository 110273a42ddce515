/*
 * Prepares the view model behind the new-ticket form for each way a ticket can be started: a blank
 * form for the signed-in person, a posted form, a chosen requester and section, a call-centre
 * caller's phone number, a copy of an existing ticket, or a ticket template. Most constructors
 * first run the parameterless one to set defaults, then overwrite requester, section, SLA,
 * description, attachments and custom column values from their source. The linked ticket is loaded
 * lazily from ViewModel.LinkedTicketId and cached in a field. The public helpers then set the
 * initial state, the form caption, the act-kind drop-down and default-template values on the same
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Exceptions;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Mimerex.API.Common;
using Mimerex.API.Common.Model.Database;
using Mimerex.API.SD;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models.Common;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace Mimerex.WebApp.Models.Ticket
{
    public class RecordTicketModel : NewTicketModel
    {
        /// <summary>
        /// Cache for LinkedTicket, filled on the first read that finds a positive LinkedTicketId.
        /// </summary>
        tHdTicket? linkedTicket;

        /// <summary>
        /// Hides the base property with a typed view; the cast throws InvalidCastException if the
        /// base holds a view model of another type.
        /// </summary>
        new public RecordTicketViewModel ViewModel
        {
            get { return (RecordTicketViewModel) base.ViewModel; }
            set { base.ViewModel = value; }
        }
        public tHdTicket? LinkedTicket
        {
            get
            {
                // A zero or negative id yields null without a query; if Get returns null the field
                // stays null, so every later read queries again.
                if (linkedTicket is null &&  ViewModel.LinkedTicketId > 0) {
                    linkedTicket = tHdTicket.Get(ViewModel.LinkedTicketId);
                }
                return linkedTicket;
            }
        }
        /// <summary>
        /// Formats "name (tag)", e.g. name "A" and tag "B" give "A (B)"; call it only when
        /// LinkedTicket is non-null, as the copy constructor does after its not-found check.
        /// </summary>
        public string LinkedTicketTagName => $"{LinkedTicket!.sHdTicket} ({LinkedTicket!.sHdTicketMessageTag})";

        public RecordTicketModel()
        {
            // Defaults for a fresh form owned by the signed-in person; each form gets new upload
            // GUIDs so its temporary files are kept apart from other forms'.
            ViewModel = new RecordTicketViewModel()
            {
                RequesterContacts = RequesterContactsViewModel.FromPerson(PersonPrincipal.CurrentPerson),
                Attachments = new AttachmentsModel(),
                Cost = new(),
                uploadGuid = Guid.Empty,
                UniqueUploadId = Guid.NewGuid(),
                IsTemplateUsed = false,
                TakeThis = false,
                Assign = false,
                SolverAssignMode = 2,
                SolverGroupId = 0,
                CheckChangeState = false,
                Solver_UniqueUploadId = Guid.NewGuid(),
                UnregisteredUser = false,
                RequesterAccountId = PersonPrincipal.CurrentPerson.liAccountId,
                IsRequesterShared = PersonPrincipal.CurrentPerson.bPersonShared,
                StartingActKind = DbProperty.ServiceDesk_SubmissionMethod,
                TemplateSlaUsed = false,
            };
            // These steps must follow the ViewModel assignment, since they write into it;
            // SetAvailableActKinds reads StartingActKind set just above.
            SetRequesterId(PersonPrincipal.CurrentPersonId);
            CustomColumns = new CustomColumns(true);
            PresetDeviceCode();
            SetAvailableActKinds();
        }
        /// <summary>
        /// For Service Desk edit / new (use after incoming request from client!)
        /// </summary>
        /// <param name="viewModel"></param>
        public RecordTicketModel(RecordTicketViewModel viewModel)
        {
            // Does not chain to the parameterless constructor, so only what the client posted is
            // kept, with no defaults filled in.
            ViewModel = viewModel;
            if (ViewModel.UnregisteredUser)
            {
                SetRequesterId(tPerson.GetGuestPersonId());
            }
            else {
                // A registered requester keeps the posted id; a guest is always switched to the
                // shared guest person.
                SetShowRequestedFor();
            }
            SetAvailableActKinds();
            // Columns are rebuilt from the posted section, as they are not expected back from the
            // client.
            ViewModel.Columns = tHdSection.NewTicketTypeColumns(ViewModel.liHdTicketHdSectionId);
        }
        /// <summary>
        /// For Service Desk
        /// </summary>
        public RecordTicketModel(int? PersonId, int? SectionId) : this()
        {
            // An unknown or missing person id keeps the signed-in person set by the parameterless
            // constructor.
            if (PersonId.HasValue)
            {
                var person = tPerson.Get(PersonId.Value);
                if (person is not null)
                {
                    SetRequesterId(person.iPersonId);

                    ViewModel.RequesterContacts = RequesterContactsViewModel.FromPerson(person);

                    if (person.bPersonGuest)
                    {
                        ViewModel.UnregisteredUser = true;
                    }

                    ViewModel.IsRequesterShared = person.bPersonShared;
                }
            }
            if (SectionId.HasValue)
            {
                SetSectionId(SectionId.Value);
                // The default SLA depends on the requester, so the person block above must run
                // first.
                var sla = tSla.GetDefaultSla(ViewModel.liHdTicketUserPersonId, ViewModel.liHdTicketHdSectionId, 0);
                if (sla is not null) ViewModel.liHdTicketSlaId = sla.iSlaId;
            }
            // Embeds in-text images held under this form's upload id into the description HTML.
            ViewModel.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(ViewModel.RequestDescription, ViewModel.UniqueUploadId);
        }
        /// <summary>
        /// For Call Centre
        /// </summary>
        public RecordTicketModel(string PhoneNumber) : this()
        {
            // Call-centre tickets need a number to find the caller.
            if (string.IsNullOrEmpty(PhoneNumber))
            {
                throw new ArgumentException("PhoneNumber is empty", nameof(PhoneNumber));
            }

            var person = tPerson.GetByPhoneNumber(PhoneNumber);
            // For a guest, the name is blanked and the dialled number stored on the loaded person
            // before contacts are built, so the form shows the caller's number; the requester id
            // keeps the value from the parameterless constructor.
            if (person.bPersonGuest)
            {
                ViewModel.UnregisteredUser = true;
                person.sPerson = "";
                person.sPersonPhone = PhoneNumber;
            }
            else {
                SetRequesterId(person.iPersonId);
            }
            ViewModel.RequesterContacts = RequesterContactsViewModel.FromPerson(person);
            ViewModel.PhoneNumberFromCallCentre = PhoneNumber;
            ViewModel.IsRequesterShared = person.bPersonShared;
            ViewModel.StartingActKind = 2;
            ViewModel.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(ViewModel.RequestDescription, ViewModel.UniqueUploadId);
        }
        /// <summary>
        /// For Copy and Modify
        /// </summary>
        /// <param name="linkedTicketId"></param>
        /// <param name="copyValues"></param>
        public RecordTicketModel(int linkedTicketId, bool copyValues, int? personId = null, int? targetSectionId = null) : this()
        {
            // LinkedTicketId must be set before LinkedTicket is read, because the getter loads by
            // that id.
            ViewModel.CopyValues = copyValues;
            ViewModel.LinkedTicketId = linkedTicketId;
            if (LinkedTicket is null) throw new TicketNotFoundException(ViewModel.LinkedTicketId);
            ViewModel.LinkedTicketTagName = LinkedTicketTagName;
            // An explicit requester overrides the signed-in person whether or not values are
            // copied.
            if (personId.HasValue)
            {
                SetRequesterId(personId.Value);
                var person = tPerson.Get(personId.Value);
                ViewModel.RequesterContacts = RequesterContactsViewModel.FromPerson(person);
                ViewModel.IsRequesterShared = person.bPersonShared;
                if (person.bPersonGuest)
                {
                    ViewModel.UnregisteredUser = true;
                }
            }
            if (targetSectionId.HasValue) SetSectionId(targetSectionId.Value);
            // Without CopyValues only the link and tag name carry over; with it, the fields below
            // are taken from the linked ticket.
            if (ViewModel.CopyValues)
            {
                // With no requester given, the requester is cleared to 0 instead of defaulting to
                // the signed-in person.
                if (!personId.HasValue)
                {
                    ViewModel.RequesterContacts = null;
                    SetRequesterId(0);
                }
                if (!targetSectionId.HasValue)
                {
                    // Section falls back to the linked ticket's own section when no target is
                    // given.
                    SetSectionId(LinkedTicket.liHdTicketHdSectionId);
                }

                ViewModel.liHdTicketSlaId = LinkedTicket.liHdTicketSlaId;
                ViewModel.sHdTicket = LinkedTicket.sHdTicket;
                ViewModel.Priority = LinkedTicket.Priority;
                ViewModel.RelatedAccountId = LinkedTicket.RelatedAccountId;
                ViewModel.mHdTicketNotice = LinkedTicket.mHdTicketNotice;
                ViewModel.Impact = LinkedTicket.Impact;
                ViewModel.Urgency = LinkedTicket.Urgency;
                ViewModel.sHdTicketDeviceCode = LinkedTicket.sHdTicketDeviceCode;
                ViewModel.Objects = TicketNode.GetNodesInCommaString(LinkedTicket.iHdTicketId);

                // Attachments and description come from the ticket's starting act, when it has
                // one.
                if (LinkedTicket.liHdTicketStartingActId.HasValue)
                {
                    var tempStore = DIContainerAccessor.Get<Service.Common.Interfaces.ITemporaryDocumentsStore>();
                    var linkedAct = tAct.Get(LinkedTicket.liHdTicketStartingActId.Value);
                    // Copies the act's documents into the temporary store under this form's
                    // attachment upload id.
                    tempStore.CopyFromAct(ViewModel.Attachments.UniqueUploadId, linkedAct.iActId, true);
                    if (linkedAct.ActHtml != null)
                    {
                        // HTML bodies lose line breaks; plain notices instead drop CR and turn LF
                        // into <br>, so "a\r\nb" becomes "a<br>b".
                        ViewModel.RequestDescription = linkedAct.ActHtml.Replace(Environment.NewLine, "");
                    }
                    else
                    {
                        ViewModel.RequestDescription = linkedAct.mActNotice is null ? "" : linkedAct.mActNotice;
                        ViewModel.RequestDescription = ViewModel.RequestDescription.Replace("\r", "");
                        ViewModel.RequestDescription = ViewModel.RequestDescription.Replace("\n", "<br>");
                    }
                    var tempFiles = tempStore.GetFiles(ViewModel.Attachments.UniqueUploadId);
                    // Files whose original id appears in the text as [$cid:id$] are embedded
                    // images, so they are taken out of the attachment list; only files not
                    // embedded remain there.
                    foreach (var fileKey in tempFiles.Keys)
                    {
                        if (ViewModel.RequestDescription.Contains("[$cid:" + tempFiles[fileKey].OriginalId + "$]"))
                        {
                            tempStore.Remove(ViewModel.Attachments.UniqueUploadId, fileKey);
                        }
                    }
                    ViewModel.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(ViewModel.RequestDescription, ViewModel.UniqueUploadId);
                    // Runs after image insertion, cutting the description down to the inside of
                    // its body element.
                    PrepareBody();
                }

                // Only custom values whose column also appears on the target section's new-ticket
                // form are copied.
                var columnValueComparer = new ColumnValueEqualityComparer();

                var columnValues = LinkedTicket.CustomColumns().Values;
                // Placeholder values carrying only a column, used solely for matching in
                // Intersect.
                var defaultColumns = tHdSection.NewTicketTypeColumns(ViewModel.liHdTicketHdSectionId).Select(column => new ColumnValue() { Column = column.DbColumn });
                var valuesToCopy = columnValues.Intersect(defaultColumns, columnValueComparer);
                // Rebuilt here because the section may have changed above.
                ViewModel.Columns = tHdSection.NewTicketTypeColumns(ViewModel.liHdTicketHdSectionId);
                foreach (var valueToCopy in valuesToCopy)
                {
                    // Single throws if the comparer finds no matching column or more than one, so
                    // each copied column must exist exactly once in CustomColumns.
                    var ticketColumn = CustomColumns.Values.Single(col => columnValueComparer.Equals(col, valueToCopy))!;
                    ticketColumn.Value = valueToCopy.Value;
                    // Also shown as the field's starting value on the form, matched by table and
                    // column name.
                    ViewModel.Columns.Single(col => valueToCopy.Column.sColumn == col.DbColumn.sColumn
                                                 && valueToCopy.Column.sTable == col.DbColumn.sTable).ValueFromTemplate = valueToCopy.Value;
                }
            }
        }

        /// <summary>
        /// For Copy from template
        /// </summary>
        public RecordTicketModel(int ticketTemplateId, int requesterId) : this()
        {
            // Template tickets are owned by the given requester; comparing with the guest id marks
            // unregistered users.
            ViewModel.IsTemplateUsed = true;
            SetRequesterId(requesterId);
            if (ViewModel.liHdTicketUserPersonId == tPerson.GetGuestPersonId())
            {
                ViewModel.UnregisteredUser = true;
            }

            var person = tPerson.Get(requesterId);
            if (person is not null) {
                ViewModel.RequesterContacts = RequesterContactsViewModel.FromPerson(person);
                ViewModel.IsRequesterShared = person.bPersonShared;
            }
            
            // Members of this dynamic result are resolved at run time, so a missing member throws
            // when read.
            dynamic tplColumns = ticketTemplateService.GetTicketTemplateColumns(ticketTemplateId);
            tHdSection section = tHdSection.Get(tplColumns.HdSectionId);
            // A template whose section cannot be loaded ends in a 404 response.
            if (section is null) throw new CustomHttpException(HttpStatusCode.NotFound);
            IEnumerable<dynamic> sectionNewTicketTypeColumns = section.GetNewTicketTypeColumns();

            // Section is set before the column checks below, which look at that section's
            // new-ticket form.
            SetSectionId(section.iHdSectionId);
            if (tplColumns.liHdTicketSlaId != null)
            {
                // Template values arrive as strings; int.Parse throws FormatException on
                // non-numeric text.
                ViewModel.liHdTicketSlaId = int.Parse(tplColumns.liHdTicketSlaId);
            }

            ViewModel.sHdTicket = tplColumns.sHdTicket;

            if (tplColumns.PriorityId != null && tplColumns.Priority != null && sectionNewTicketTypeColumns.Any(obj => obj.DbColumn.sColumn == "Priority"))
            {
                ViewModel.Priority = int.Parse(tplColumns.Priority);
            }

            if (tplColumns.RelatedAccountId != null && sectionNewTicketTypeColumns.Any(obj => obj.DbColumn.sColumn == "RelatedAccountId"))
            {
                ViewModel.RelatedAccountId = int.Parse(tplColumns.RelatedAccountId);
            }

            // A description is taken only when the template has a notice; its HTML form is
            // preferred over the plain text.
            if (tplColumns.mHdTicketNotice != null)
            {
                if (tplColumns.DefaultValueHtml != null)
                {
                    ViewModel.RequestDescription = tplColumns.DefaultValueHtml;
                }
                else
                {
                    ViewModel.RequestDescription = tplColumns.mHdTicketNotice;
                }
            }

            // Impact, urgency and priority are copied only for columns the section's form shows.
            if (tplColumns.Impact != null && sectionNewTicketTypeColumns.Any(obj => obj.DbColumn.sColumn == "Impact"))
                ViewModel.Impact = int.Parse(tplColumns.Impact);
            if (tplColumns.Urgency != null && sectionNewTicketTypeColumns.Any(obj => obj.DbColumn.sColumn == "Urgency"))
                ViewModel.Urgency = int.Parse(tplColumns.Urgency);
            // Priority is set here again without the PriorityId condition of the earlier check.
            if (tplColumns.Priority != null && sectionNewTicketTypeColumns.Any(obj => obj.DbColumn.sColumn == "Priority"))
                ViewModel.Priority = int.Parse(tplColumns.Priority);

            // With no priority yet, it is computed from impact and urgency, using the default
            // impact and urgency ids for unset ones.
            if (!ViewModel.Priority.HasValue && tHdSection.IsShowingImpactOrUrgency(ViewModel.liHdTicketHdSectionId))
            {
                ViewModel.Priority = TicketPriority.PriorityCalculator(
                    ViewModel.Impact.GetValueOrDefault(tHdTicket.DefaultImpact.iColumnValueId),
                    ViewModel.Urgency.GetValueOrDefault(tHdTicket.DefaultUrgency.iColumnValueId));
            }

            if (sectionNewTicketTypeColumns.Any(obj => obj.DbColumn.sColumn == "sHdTicketDeviceCode"))
            {
                ViewModel.sHdTicketDeviceCode = tplColumns.sHdTicketDeviceCode;
            }

            if (tplColumns.SolverWithRightsId != null)
            {
                ViewModel.SolverPersonId = (int)tplColumns.SolverWithRightsId;
            }

            var tempStore = DIContainerAccessor.Get<Service.Common.Interfaces.ITemporaryDocumentsStore>();
            // Template attachments go into this form's temporary attachment store.
            tempStore.CopyFromTemplate(ViewModel.Attachments.UniqueUploadId, ticketTemplateId);

            var valuesToCopy = CustomColumns.GetValuesOfTicketTemplate(ticketTemplateId);
            ViewModel.Columns = tHdSection.NewTicketTypeColumns(ViewModel.liHdTicketHdSectionId);
            foreach (ColumnValue lcv in valuesToCopy)
            {
                // Template values are matched by column name only; any that cannot be matched
                // exactly once are skipped by the empty catch, and a failure at the second Single
                // leaves CustomColumns updated but the form field not.
                if (sectionNewTicketTypeColumns.Any(obj => obj.DbColumn.sColumn == lcv.Column.sColumn))
                {
                    try
                    {
                        ColumnValue tcv = CustomColumns.Values.Single(col => lcv.Column.sColumn == col.Column.sColumn)!;
                        tcv.Value = lcv.Value;
                        ViewModel.Columns.Single(col => lcv.Column.sColumn == col.DbColumn.sColumn).ValueFromTemplate = lcv.Value;
                    }
                    catch { }
                }
            }
            // Must run before the template solver group below, because it overwrites SolverGroupId
            // with the state's group.
            SetNewState();
            if (tplColumns.SolverGroupId != null)
            {
                // The template's solver group replaces the state's group only when this requester
                // may assign it in this section.
                bool assignGroupTicket = tPerson.CanAssignSolverGroupFromTemplate(requesterId, section.iHdSectionId);
                if (assignGroupTicket)
                {
                    ViewModel.SolverGroupId = (int)tplColumns.SolverGroupId;
                }
            }
            ViewModel.RequestDescription = AttachmentHelper.InsertIntextImageTemporaryToHtml(ViewModel.RequestDescription, ViewModel.UniqueUploadId);
            ViewModel.Objects = GetTicketTemplateObjects(ticketTemplateId);
        }

        public void SetNewState()
        {
            // Prefers the section's Submitted-behaviour state and falls back to its New state;
            // with neither, the id is 0, no solver group is set and the state-change check is off.
            var ts = API.SD.TicketState.GetByBehaviorId(TicketStateBehavior.BehaviorId.Submitted, ViewModel.liHdTicketHdSectionId)
                     ?? API.SD.TicketState.GetByBehaviorId(TicketStateBehavior.BehaviorId.New, ViewModel.liHdTicketHdSectionId);
            ViewModel.NewStateId = ts?.id ?? 0;
            ViewModel.SolverGroupId = ts?.SolverGroupRoleId;
            ViewModel.CheckChangeState = ViewModel.NewStateId > 0;
        }
        public void SetFormCaption(int? ticketTypeId)
        {
            // The heading differs for tickets linked to another ticket.
            ViewModel.FormCaption = tHdSection.GetFormHeading(ticketTypeId, LinkedTicket is not null);
        }
        /// <summary>
        /// Sets properties AvailableActKinds and StartingActKind
        /// </summary>
        public void SetAvailableActKinds()
        {
            // Marks the entry matching StartingActKind as selected.
            var list = tActKind.GetAll(true)
                .Select(s => new SelectListItem()
                {
                    Value = s.iActKindId.ToString(),
                    Text = tActKind.ActKindToString((tActKind.ActKind) s.iActKindId),
                    Selected = s.iActKindId == ViewModel.StartingActKind
                }).ToList();
            // empty option
            if (ViewModel.StartingActKind == -1)
            {
                // A StartingActKind of -1 adds a blank, selected first entry so no act kind is
                // preset.
                list.Insert(0, new SelectListItem()
                {
                    Value = (-1).ToString(),
                    Text = "",
                    Selected = true
                });
            }
            ViewModel.AvailableActKinds = list;
        }

        public override void FillWithDefaultTemplate(bool keepSelectedObjects = false, int? shortcutTemplateId = null)
        {
            // Template choice order: shortcut template, then the section's default, else -1.
            int ticketTemplateIdForSection = shortcutTemplateId ?? Section.DefaultTicketTemplateId ?? -1;
            // Saved before FillWithTemplate, which may change the SLA, so it can be restored when
            // KeepSlaForObject is set.
            int oldSlaId = ViewModel.liHdTicketSlaId;
            dynamic tplColumns = ticketTemplateService.GetTicketTemplateColumns(ticketTemplateIdForSection);
            FillWithTemplate(keepSelectedObjects, ticketTemplateIdForSection, tplColumns);
            // Solver and solver group from the template are applied after the base fill,
            // overriding what it set.
            if (tplColumns.SolverId != null)
            {
                ViewModel.SolverPersonId = tplColumns.SolverId;
            }
            if (tplColumns.SolverGroupId != null)
            {
                ViewModel.SolverGroupId = tplColumns.SolverGroupId;
            }
            if (ViewModel.KeepSlaForObject)
            {
                ViewModel.liHdTicketSlaId = oldSlaId;
            }
        }

        /// <summary>
        /// Keeps only the text between the body tag and &lt;/body&gt;, found case-insensitively in
        /// a lowercased copy, with CR and LF removed; e.g. "&lt;HTML&gt;&lt;BODY
        /// class=x&gt;Hi&lt;/BODY&gt;&lt;/HTML&gt;" gives start 20, end 22 and result "Hi".
        /// </summary>
        private void PrepareBody()
        {
            int startPosition = 0;
            string copy = "";
            try
            {
                copy = ViewModel.RequestDescription.ToLower();                
                // With no "<body", IndexOf returns -1 and the next IndexOf throws, so the start
                // falls back to 0; a null description also ends here with start 0.
                startPosition = copy.IndexOf("<body");
                startPosition = copy.IndexOf(">", startPosition);
                startPosition++;
            }
            catch { startPosition = 0; }
            try
            {
                // With no "</body>", endPosition is -1 and Substring throws, leaving the
                // description unchanged, line breaks included.
                int endPosition = copy.IndexOf("</body>", startPosition);
                ViewModel.RequestDescription = ViewModel.RequestDescription.Substring(startPosition, endPosition - startPosition);
                ViewModel.RequestDescription = ViewModel.RequestDescription.Replace("\r", "").Replace("\n", "");
            }
            catch{}
        }
    }
}
