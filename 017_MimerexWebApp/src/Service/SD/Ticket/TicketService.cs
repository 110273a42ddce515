/*
 * Creates, queries and checks access to service desk tickets for the web app. The three creation
 * paths share one pattern: open a ConnectionScope, begin a transaction, build the description HTML
 * through MakeTicketBodyAsync, collect linked objects, fill a NewTicketModel, call
 * _marCreTickServ.Create, send notifications, then commit. Guest access through a feedback link
 * follows one chain: ticket by link id, then the section's GuestCanSeeTickets flag, then whether
 * the guest person owns the ticket, then details from a short-lived cache. The remaining methods
 * mostly pass work to the repositories, adding the current person's id, locale or rights where
 * needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Mimerex.API.Common.Repository.Interfaces;
using Mimerex.API.Common.Service.Interfaces;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Service.Interfaces;
using Mimerex.API.Utils;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Mappers.Common;
using Mimerex.WebApp.Mappers.SD;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Admin.FormEditor;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Models.SD.Ticket.Detail;
using Mimerex.WebApp.Repository.SD.Interfaces;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.SD.FormEditor.Interfaces;
using Mimerex.WebApp.Service.SD.Ticket.Interfaces;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using Microsoft.AspNetCore.Http;

namespace Mimerex.WebApp.Service.SD.Ticket
{
    /// <summary>
    /// Holds no mutable state besides injected dependencies, so its only state across calls is the
    /// cache used by the two cached lookups.
    /// </summary>
    public class TicketService : Interfaces.ITicketService
    {
        /// <summary>
        /// Web app repository; it serves unread positions, details, child tickets, approvals, tags,
        /// solver history and suggestions.
        /// </summary>
        private readonly ITicketTagRepository _marTickTagRepo;
        private readonly ITicketRepository _marTickRepo;
        private readonly ISectionRepository _marSectRepo;
        private readonly INotificationService _marNotifServ;
        private readonly INewTicketSectionFormService _marTickSectFormServ;
        private readonly IFormEditorService _marFormEditorServ;
        private readonly IPersonRightsService _marPersRightsServ;
        private readonly ICustomItemRepository _marCustItemRepo;
        private readonly IColumnRepository _marColRepo;
        private readonly ICreateTicketService _marCreTickServ;
        private readonly IActService _marActServ;
        /// <summary>
        /// Repositories from the API layer, used only for feedback link lookups and for reading a
        /// section's GuestCanSeeTickets flag.
        /// </summary>
        private readonly API.SD.Repository.Interfaces.ITicketRepository _marTickRepo_1;
        private readonly API.SD.Repository.Interfaces.ISectionRepository _marSectRepo_1;
        private readonly IHttpContextAccessor _marHttpContAcc;
        /// <summary>
        /// Lifetime of both cached lookups, so a cached detail or read-rights result can be up to
        /// 10 seconds old.
        /// </summary>
        private const int QuickCacheSecs = 10;
        public TicketService(ITicketTagRepository ticketTagRepository, ITicketRepository ticketRepository, ISectionRepository sectionRepository, INotificationService notificationService, INewTicketSectionFormService sectionFormService, IFormEditorService formEditorService, IPersonRightsService personRightsService, ICustomItemRepository customItemRepository, IColumnRepository columnRepository, ICreateTicketService apiCreateTicketService, IActService apiActService, API.SD.Repository.Interfaces.ITicketRepository apiTicketRepository, API.SD.Repository.Interfaces.ISectionRepository apiSectionRepository, IHttpContextAccessor httpContextAccessor)
        {
            _marTickTagRepo = ticketTagRepository;
            _marTickRepo = ticketRepository;
            _marSectRepo = sectionRepository;
            _marNotifServ = notificationService;
            _marTickSectFormServ = sectionFormService;
            _marFormEditorServ = formEditorService;
            _marPersRightsServ = personRightsService;
            _marCustItemRepo = customItemRepository;
            _marColRepo = columnRepository;
            _marCreTickServ = apiCreateTicketService;
            _marActServ = apiActService;
            _marTickRepo_1 = apiTicketRepository;
            _marSectRepo_1 = apiSectionRepository;
            _marHttpContAcc = httpContextAccessor;
        }

        /// <summary>
        /// Returns without action when the ticket does not exist. In an ad hoc approval state only
        /// the given approval items are cancelled; otherwise the whole approval is cancelled, and a
        /// RequiredFieldsException is thrown again with the same fields but a different localized
        /// message.
        /// </summary>
        public void CancelApproval(int ticketId, IEnumerable<int> approvalItemIds)
        {
            var ticket = Mimerex.API.SD.Ticket.GetById(ticketId);
            if (ticket == null)
                return;

            if (Mimerex.API.SD.TicketState.IsAdHocApproval(ticket.TicketStateId))
            {
                Mimerex.API.SD.Approval.CancelItems(ticketId, approvalItemIds);
                return;
            }
            try
            {
                Mimerex.API.SD.Approval.Cancel(ticketId);
            }
            catch (RequiredFieldsException ex)
            {
                throw new RequiredFieldsException(ex.Fields, Localization.MissingRequiredColumnsCancelApprovalNoLink);
            }
        }

        /// <summary>
        /// A null person yields null rather than an empty sequence, so callers must check for null.
        /// </summary>
        public IEnumerable<TicketTagType> GetTicketTagTypes(Database.tPerson person)
        {
            if (person == null)
                return null;

            return _marTickTagRepo.GetTicketTagTypes(person);
        }

        /// <summary>
        /// Catalog path; any exception before CommitTransaction leaves the scope uncommitted when
        /// it is disposed.
        /// </summary>
        public async Task<int> CreateTicketAsync(NewTicketFromCatalogViewModel viewModel, CustomColumns customColumns, CancellationToken cancellationToken)
        {
            using (var scope = ConnectionScope.Get())
            {
                // Attachment validation runs before the transaction begins, so invalid attachments
                // stop the request before any write.
                viewModel.Attachments?.Validate();

                scope.BeginTransaction();

                // Must run before MakeTicketBodyAsync, which compares RequestedForPersonId with
                // the requester when it builds the form table.
                SetRequestedForPersonValue(viewModel);
                // The free text entered by the user is replaced by the rendered form table, with
                // the description attached according to the rules in MakeTicketBodyAsync.
                viewModel.RequestDescription = await MakeTicketBodyAsync(viewModel, cancellationToken);

                var linkedObjects = GetLinkedObjects(viewModel);
                // The attachment upload id falls back to the default Guid when there are no
                // attachments; the view model's own upload id is passed as well.
                var newTicketModel = new Mimerex.API.SD.Model.NewTicketModel
                {
                    InitialActModel = new Mimerex.API.SD.Model.InitialActSettings()
                    {
                        Cost = viewModel.Cost?.ToApiCostModel()
                    },
                    Ticket = viewModel.ToApiTicket(),
                    Description = viewModel.RequestDescription.PrepareHtmlMessageForAPI(viewModel.Attachments?.UniqueUploadId ?? default, viewModel.UniqueUploadId),
                    CustomColumns = customColumns.ToApiModel(),
                    LinkedObjects = linkedObjects,
                    CreateSubjectFromTemplate = true,
                    NullColumnsNotSetOnProcess = false,
                };

                // Runs after ToApiTicket, so values written by SharedPerson replace those the
                // mapper put on the ticket.
                viewModel.SharedPerson.FillTicketFields(newTicketModel.Ticket);

                var addedTicket = _marCreTickServ.Create(newTicketModel);
                var mentionedPersonIds = MentionHelper.ExtractMentionedPersonIds(viewModel.RequestDescription);
                // Mentions are read from the rendered description; if the ticket has no starting
                // act, GetValueOrDefault passes 0 as the act id.
                _marNotifServ.NotifyOnMention(addedTicket.iHdTicketId, addedTicket.liHdTicketStartingActId!.GetValueOrDefault(), mentionedPersonIds, PersonPrincipal.CurrentPerson.sPerson, Mimerex.API.SD.Model.MentionContext.NewTicketDescription);
                scope.CommitTransaction();
                return addedTicket.iHdTicketId;
            }
        }
        /// <summary>
        /// Recording path used by staff; unlike the catalog path, it sets the act author, addressee
        /// and act kind and handles solver assignment itself.
        /// </summary>
        public async Task<int> CreateTicketAsync(RecordTicketViewModel viewModel, CustomColumns customColumns, CancellationToken cancellationToken)
        {
            // Cost is checked before any scope is opened, and an invalid cost throws a
            // ValidationException with an empty field name.
            if (viewModel.Cost != null && !viewModel.Cost.Validate())
                throw new ValidationException(string.Empty, Localization.InvalidCostFormat);

            viewModel.Attachments?.Validate();
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();
                Database.tPerson requesterInfo = Database.tPerson.Get(viewModel.liHdTicketUserPersonId);
                // An addressee is set only when the ticket is recorded for someone other than the
                // current person; otherwise toPerson stays null.
                Database.tPerson toPerson = viewModel.liHdTicketUserPersonId != PersonPrincipal.CurrentPersonId ? requesterInfo : null;
                // When the requester is the shared guest person, the loaded guest record takes the
                // name and email typed on the form, so the initial act is addressed to those
                // contacts.
                if (toPerson?.iPersonId == Database.tPerson.GetGuest().iPersonId)
                {
                    toPerson.sPerson = viewModel.RequesterContacts.sPerson;
                    toPerson.sPersonEmail = viewModel.RequesterContacts.sPersonEmail;
                }
                // A known requester's stored name replaces the name typed in the contacts.
                if (requesterInfo != null)
                    viewModel.RequesterContacts.sPerson = requesterInfo.sPerson;
                // The call centre number is used only when no phone was entered.
                if (string.IsNullOrEmpty(viewModel.RequesterContacts.sPersonPhone))
                    viewModel.RequesterContacts.sPersonPhone = viewModel.PhoneNumberFromCallCentre;

                SetRequestedForPersonValue(viewModel);
                viewModel.RequestDescription = await MakeTicketBodyAsync(viewModel, cancellationToken);

                var linkedObjects = GetLinkedObjects(viewModel);
                // A person recording their own ticket gets the RecordTicket act kind, unless the
                // kind is -1, which is left unchanged.
                if (PersonPrincipal.CurrentPersonId == viewModel.liHdTicketUserPersonId)
                    if (viewModel.StartingActKind != -1)
                        viewModel.StartingActKind = (int)Mimerex.API.Common.Model.Database.tActKind.ActKind.RecordTicket;

                // AssignSolver and SendNotification are off because assignment and notifications
                // are done below; the solver group is assigned via AW only when neither TakeThis
                // nor Assign is chosen.
                var newTicketModel = new Mimerex.API.SD.Model.NewTicketModel()
                {
                    Ticket = viewModel.ToTHdTicket(),
                    Description = viewModel.RequestDescription.PrepareHtmlMessageForAPI(viewModel.Attachments?.UniqueUploadId ?? default, viewModel.UniqueUploadId),
                    CustomColumns = customColumns.ToApiModel(),
                    LinkedObjects = linkedObjects,
                    InitialActModel = new Mimerex.API.SD.Model.InitialActSettings()
                    {
                        Cost = viewModel.Cost?.ToApiCostModel(),
                        ActAuthor = PersonPrincipal.CurrentPerson.ToApiPerson(),
                        ActKind = (Mimerex.API.Common.Model.Database.tActKind.ActKind)viewModel.StartingActKind,
                        ToPerson = toPerson?.ToApiPerson()
                    },
                    CreateSubjectFromTemplate = true,
                    NullColumnsNotSetOnProcess = false,
                    AssignSolver = false,
                    SendNotification = false,
                    InsertToMainSolverServiceUsage = true,
                    AssignSolverGroupViaAW = !viewModel.TakeThis && !viewModel.Assign,
                };

                var addedTicketModel = _marCreTickServ.Create(newTicketModel);
                // Loaded again as the web app entity, because SolverChange and ChangeState are
                // called on that type.
                var addedTicket = Database.tHdTicket.Get(addedTicketModel.iHdTicketId);

                // Called a second time below with the two flags swapped, once before the solver
                // handling and once after it.
                Mimerex.API.Internal.Notification.NotifyOnTicketCreated(addedTicket.liHdTicketStartingActId!.Value, true, false);
                // A result of 0 means there is no single solver; the automatic assignment branch
                // checks for that value.
                var autoAssigneeId = Mimerex.API.SD.Section.GetOnlySolverId(addedTicket.iHdTicketId, viewModel.liHdTicketHdSectionId);

                // A solver group id of 0 from the form means no group.
                var solverGroupId = viewModel.SolverGroupId == 0 ? (int?)null : viewModel.SolverGroupId;
                // TakeThis makes the current person the solver. A missing required field only sets
                // AddRequired for the caller, and the ticket is still committed.
                if (viewModel.TakeThis)
                {
                    try
                    {
                        addedTicket.SolverChange(PersonPrincipal.CurrentPerson, PersonPrincipal.CurrentPerson.iPersonId, null, "");
                    }
                    catch (RequiredFieldsException)
                    {
                        viewModel.AddRequired = true;
                    }
                }
                else if (viewModel.Assign)
                {
                    // Images in the solver message are processed with the solver upload id before
                    // the message is stored in the act.
                    viewModel.MessageForSolver = Database.tAct.ProcessHtmlAndImages(viewModel.MessageForSolver, viewModel.Solver_UniqueUploadId);
                    var actId = addedTicket.SolverChange(PersonPrincipal.CurrentPerson, viewModel.SolverPersonId, solverGroupId, viewModel.MessageForSolver, false, viewModel.Solver_UniqueUploadId);

                    // Mentions are sent only when SolverChange created an act (id above 0) and the
                    // message is not empty.
                    if (actId > 0 && !string.IsNullOrEmpty(viewModel.MessageForSolver))
                    {
                        var mentionedPersonIds = MentionHelper.ExtractMentionedPersonIds(viewModel.MessageForSolver);
                        _marNotifServ.NotifyOnMention(addedTicket.iHdTicketId, actId, mentionedPersonIds, PersonPrincipal.CurrentPerson.sPerson, Mimerex.API.SD.Model.MentionContext.AssignToSolver);
                    }
                    // The optional state change is attempted, and RequiredFieldsException or
                    // ApprovalInProgressException is caught and ignored so the new ticket is still
                    // committed.
                    if (viewModel.CheckChangeState && viewModel.NewStateId.HasValue)
                    {
                        try
                        {
                            addedTicket.ChangeState(PersonPrincipal.CurrentPersonId, viewModel.NewStateId.Value, null, false, false, false, false, true, null, null, false, false, null);
                        }
                        catch (RequiredFieldsException)
                        {
                        }
                        catch (ApprovalInProgressException)
                        {
                        }
                    }
                }
                else if (!viewModel.TakeThis && !viewModel.Assign && autoAssigneeId != 0)
                {
                    // Example: the assignee is in groups {3,5,8} and the requester's groups in the
                    // section are {5,9}; the intersection {5} gives group 5. With two or more
                    // common groups, or none, the group stays null. The system person is recorded
                    // as the author.
                    var requestersSolverGroups = _marSectRepo.GetSolverGroupsForRequesterInSection(addedTicket.liHdTicketUserPersonId, addedTicket.liHdTicketHdSectionId);
                    var assigneeSolverGroups = Mimerex.API.Common.Person.GetGroupMembership(autoAssigneeId);
                    var commonGroups = assigneeSolverGroups.Intersect(requestersSolverGroups);
                    int? commonGroup = null;
                    if (commonGroups.Count() == 1)
                        commonGroup = commonGroups.First();
                    try
                    {
                        addedTicket.SolverChange(Database.tPerson.GetSystemPerson(), autoAssigneeId, commonGroup);
                    }
                    catch (RequiredFieldsException)
                    {
                    }
                }

                // A relation is created only when a linked ticket id above 0 was given, using the
                // current person as author.
                if (viewModel.LinkedTicketId > 0)
                {
                    Mimerex.API.SD.Relation.Create(viewModel.LinkedTicketId, addedTicket.iHdTicketId, viewModel.Relation.RelationTypeId, PersonPrincipal.CurrentPersonId);
                }

                Mimerex.API.Internal.Notification.NotifyOnTicketCreated(addedTicket.liHdTicketStartingActId!.Value, false, true);
                // Mentions in the request description are notified against the starting act, after
                // all solver handling.
                var mentionedPersonIdsAtTicketCreation = MentionHelper.ExtractMentionedPersonIds(viewModel.RequestDescription);
                _marNotifServ.NotifyOnMention(addedTicket.iHdTicketId, addedTicket.liHdTicketStartingActId!.Value, mentionedPersonIdsAtTicketCreation, PersonPrincipal.CurrentPerson.sPerson, Mimerex.API.SD.Model.MentionContext.NewTicketDescription);

                scope.CommitTransaction();

                return addedTicket.iHdTicketId;
            }
        }

        /// <summary>
        /// Creation for an automated agent. It is allowed only when the section's
        /// EnableAIAgentTicketCreation custom value is boolean true; a missing column or any other
        /// value (null, false or non-boolean) throws.
        /// </summary>
        public int CreateTicketSimplified(int serviceId, int requesterId, string ticketName, string ticketDescription, string noteSubject)
        {
            using (var scope = ConnectionScope.Get())
            {
                scope.BeginTransaction();

                const string fieldName = "EnableAIAgentTicketCreation";
                var column = _marColRepo.GetByName("tHdSectionCust", fieldName) ?? throw new System.Exception($"Custom field {fieldName} not found in tHdSectionCust");
                // The service id is used as the item id when reading the section's custom values.
                var customItemsValues = _marCustItemRepo.GetValues(new[] { column }, serviceId);

                if (customItemsValues.FirstOrDefault()?.Value is not true)
                    throw new System.Exception($"Simplified ticket creation is not enabled for section {serviceId}");

                // If no person has this id, every requester field below becomes null and the act
                // has no author.
                var requesterPerson = Database.tPerson.Get(requesterId);

                // SLA 0, LoadRequesterData and IgnoreRequiredColumns let the ticket be created
                // from only a service, requester, name and description.
                var newTicketModel = new Mimerex.API.SD.Model.NewTicketModel
                {
                    Ticket = new Mimerex.API.Common.Model.Database.tHdTicket
                    {
                        liHdTicketHdSectionId = serviceId,
                        liHdTicketSlaId = 0,
                        liHdTicketUserPersonId = requesterId,
                        sHdTicketUserEmail = requesterPerson?.sPersonEmail,
                        UserEmail2 = requesterPerson?.Email2,
                        sHdTicketUser = requesterPerson?.sPerson,
                        sHdTicketUserPhone = requesterPerson?.sPersonPhone,
                        UserPhone2 = requesterPerson?.Phone2,
                        sHdTicketUserMobile = requesterPerson?.sPersonMobile,
                        sHdTicketUserDepartment = requesterPerson?.sPersonDepartment,
                        sHdTicketUserOffice = requesterPerson?.sPersonOffice,
                        sHdTicketUserWorkPosition = requesterPerson?.sPersonWorkPosition,
                        sHdTicketUserCompany = requesterPerson?.sPersonCompany,
                        sHdTicket = ticketName
                    },
                    InitialActModel = new Mimerex.API.SD.Model.InitialActSettings
                    {
                        ActAuthor = requesterPerson?.ToApiPerson(),
                        ActKind = Mimerex.API.Common.Model.Database.tActKind.ActKind.TicketFromLocalAgent
                    },
                    LoadRequesterData = true,
                    Description = new Mimerex.API.Common.Model.HtmlTextModel(ticketDescription),
                    NullColumnsNotSetOnProcess = false,
                    InsertToMainSolverServiceUsage = true,
                    IgnoreRequiredColumns = true
                };
                var addedTicketModel = _marCreTickServ.Create(newTicketModel);
                // An extra act with only a subject and an empty body is added when noteSubject is
                // not empty, authored by the system person.
                if(!string.IsNullOrEmpty(noteSubject))
                    _marActServ.Create(addedTicketModel.iHdTicketId, noteSubject, new Mimerex.API.Common.Model.HtmlTextModel(null), Database.tPerson.GetSystemPerson().iPersonId, null,
                                        Mimerex.API.Common.Model.Database.tActKind.ActKind.TicketFromLocalAgent, null);

                var addedTicket = Database.tHdTicket.Get(addedTicketModel.iHdTicketId);
                // The creation notification is sent after the optional note act, just before the
                // commit.
                Mimerex.API.Internal.Notification.NotifyOnTicketCreated(addedTicket.liHdTicketStartingActId!.Value, true, false);

                scope.CommitTransaction();
                return addedTicketModel.iHdTicketId;
            }
        }

        /// <summary>
        /// Parses a comma separated id list: blank or non-numeric entries are dropped, as is the
        /// special object's id. Example: "12,,abc,7" with special object id 7 gives [12].
        /// Duplicates are kept, and the special object is looked up only when the string is not
        /// empty.
        /// </summary>
        private List<int> GetLinkedObjects(NewTicketViewModel viewModel)
        {
            var linkedObjects = new List<int>();
            if (!string.IsNullOrEmpty(viewModel.Objects))
            {
                var specialObjects = Mimerex.API.AM.Object.GetSpecialObject(Mimerex.API.AM.Model.ObjectClass.Code.SPECIAL_BEZ_OBJEKTU);
                foreach (var strId in viewModel.Objects.Split(','))
                {
                    if (!string.IsNullOrEmpty(strId) && int.TryParse(strId, out var id) && id != specialObjects.intNodeId)
                    {
                        linkedObjects.Add(id);
                    }
                }
            }

            return linkedObjects;
        }

        /// <summary>
        /// When the requested-for option is off, the requester is also the person the ticket is
        /// for; when it is on, the suggestion helper's value is read.
        /// </summary>
        private void SetRequestedForPersonValue(NewTicketViewModel viewModel)
        {
            if (!viewModel.RequestedForEnabled)
                viewModel.RequestedForPersonId = viewModel.liHdTicketUserPersonId;
            else
                viewModel.RequestedForPersonId = viewModel.RequestedForSuggestionHelper.Value;
        }

        /// <summary>
        /// Builds the HTML stored as the ticket description from the section's filled form. A
        /// missing section yields an empty string. The locale is the section's default language or,
        /// if it has none, the database default.
        /// </summary>
        private async Task<string> MakeTicketBodyAsync(NewTicketViewModel model, CancellationToken cancellationToken)
        {
            var section = Mimerex.WebApp.Models.Database.tHdSection.Get(model.liHdTicketHdSectionId);
            if (section is null)
                return string.Empty;

            int personLocaleId = section.DefaultLanguageId ?? Mimerex.WebApp.Models.Database.tLocale.GetDefaultDbLocaleId();

            var newTicketFormSections = (await _marTickSectFormServ.GetFormSectionsAsync(section.iHdSectionId, personLocaleId, cancellationToken))?.ToList();
            await model.PrepareFormDataAsync(personLocaleId, newTicketFormSections, cancellationToken, false);

            // The requested-for person is passed only when it differs from the requester, so the
            // table does not repeat the requester.
            string formTableHtml = _marFormEditorServ.BuildFilledFormTable(section.iHdSectionId, model.Sections, personLocaleId, new StandardColumnValues
            {
                RequestedForPersonId = model.liHdTicketUserPersonId == model.RequestedForPersonId ? null : model.RequestedForPersonId,
                Objects = model.Objects,
                SlaId = model.liHdTicketSlaId,
                RelatedAccountId = model.RelatedAccountId,
                DeviceCode = model.sHdTicketDeviceCode,
                PriorityId = model.Priority
            });
            var sb = new StringBuilder(formTableHtml);

            // A null description becomes an empty paragraph so that the appended and returned HTML
            // is never null.
            if (model.RequestDescription == null)
                model.RequestDescription = "<p></p>";
            // The description is attached only when the form contains the "@Description" template
            // column.
            bool descriptionTemplateColumnIncluded = model.Columns.Any(x => x.DbColumn.sColumn == "@Description");

            bool appendRequestDescription = !string.IsNullOrEmpty(formTableHtml);
            if (descriptionTemplateColumnIncluded)
            {
                // The label uses the current person's locale rather than the form's locale,
                // falling back to the generic resource text.
                string requestDescription = await _marSectRepo.GetLocalizedDescriptionFieldNameAsync(section.iHdSectionId, PersonPrincipal.CurrentPerson.LocaleId(), cancellationToken) ?? Localization.RequestDescription;
                sb.Append($"<br /><b>{requestDescription}: </b><div style='clear: both;'></div>{model.RequestDescription}");
            }
            // Cases: non-empty table gives the table, plus the labeled description when the column
            // is present; empty table with the column gives the description alone; empty table
            // without the column gives an empty string.
            return appendRequestDescription ? sb.ToString() : (descriptionTemplateColumnIncluded ? model.RequestDescription : string.Empty);
        }

        /// <returns>Information about last unread act</returns>
        public async Task<TicketUnreadInfo> GetLastUnreadActPositionAsync(int ticketId, int personId, DetailTabMode tabMode, int localeId, CancellationToken cancellationToken)
        {
            // Passes the call to the repository unchanged.
            var firstUnreadActInfo = await _marTickRepo.GetLastUnreadActPositionAsync(ticketId, personId, tabMode, localeId, cancellationToken);
            return firstUnreadActInfo;
        }

        /// <summary>
        /// The message and the info text are inserted as given, with a rule between them and a
        /// colon after the info text.
        /// </summary>
        public string FormatTicketTranslatedMessageForCKE(string message, string infoText) =>
            $"<div class=\"mimerex-translation\">{message}<hr /><p style=\"color:var(--secondary-color-light-1)\">{infoText}:</p></div>";

        /// <summary>
        /// AM administrators, and persons with any AM role while object rights are disabled, get
        /// the input string back unchanged. Everyone else gets only the ids they can READ, joined
        /// with commas; example "4,9" with only 9 readable gives "9".
        /// </summary>
        public string GetAccessibleObjectIds(string objectIdsString)
        {
            var personId = PersonPrincipal.CurrentPersonId;
            var objectIds = objectIdsString.ToIntList(',');
            var resultObjectIds = new List<int>();

            if (PersonPrincipal.CurrentPerson.IsAMAdmin() || (PersonPrincipal.CurrentPerson.HaveAnyAMRole() && !Mimerex.API.AM.ObjectRight.Enabled()))
                return objectIdsString;

            foreach (var objectId in objectIds)
            {
                if (Mimerex.API.AM.ObjectRight.CheckForUser(personId, objectId, Mimerex.API.AM.Model.ObjectRight.Right.READ))
                {
                    resultObjectIds.Add(objectId);
                }
            }

            return string.Join(',', resultObjectIds);
        }

        /// <summary>
        /// Gets ticket details, cached for a short time.
        /// Cache key includes ticketId, personId and the "c" query value.
        /// </summary>
        public async Task<TicketDetailsModel> GetTicketDetailCachedAsync(int id, Database.tPerson person, CancellationToken cancellationToken)
        {
            // Without an HTTP context the query segment is empty. Example key for ticket 42,
            // person 7 and c=abc: "TicketDetail:42:7:abc". The person must not be null because its
            // id forms part of the key.
            var httpContext = _marHttpContAcc.HttpContext;
            var viewBagKey = httpContext?.Request.Query["c"].ToString();
            string cacheKey = $"TicketDetail:{id}:{person.iPersonId}:{viewBagKey}";
            var result = await CacheHelper.GetOrCreateWithLockAsync(cacheKey, ct => _marTickRepo.GetDetailsAsync(id, person, ct), TimeSpan.FromSeconds(QuickCacheSecs), cancellationToken: cancellationToken);

            return result;
        }

        /// <summary>
        /// Checks if person can read ticket, cached for a short time.
        /// Prevents repeated auth checks for same ticket+person combination.
        /// </summary>
        public async Task<bool> CanPersonReadTicketCachedAsync(int ticketId, int personId, CancellationToken cancellationToken)
        {
            // The key has no query part, so one result is shared by every request for the same
            // ticket and person until it expires.
            string cacheKey = $"CanPersonReadTicket:{ticketId}:{personId}";
            var result = await CacheHelper.GetOrCreateWithLockAsync(cacheKey, ct => _marPersRightsServ.CanReadTicketAsync(personId, ticketId, ct), TimeSpan.FromSeconds(QuickCacheSecs), cancellationToken: cancellationToken);

            return result;
        }

        /// <summary>
        /// Every failure returns NotFound without saying which check failed. The read-rights
        /// redirect is checked before the section flag, so an authenticated person with access is
        /// redirected even when guests are not allowed.
        /// </summary>
        public async Task<GuestTicketAccessModel> GetGuestTicketAccessAsync(Guid feedbackLinkId, int currentPersonId, CancellationToken cancellationToken)
        {
            var ticket = _marTickRepo_1.GetByFeedbackLinkId(feedbackLinkId);
            if (ticket == null)
                return new GuestTicketAccessModel { NotFound = true };

            // Authenticated user with access — redirect to full interface
            if (currentPersonId != 0 && await CanPersonReadTicketCachedAsync(ticket.iHdTicketId, currentPersonId, cancellationToken))
                return new GuestTicketAccessModel { RedirectToTicketId = ticket.iHdTicketId };

            // Check section allows guest access
            var section = _marSectRepo_1.GetById(ticket.liHdTicketHdSectionId);
            if (section == null || !section.GuestCanSeeTickets)
                return new GuestTicketAccessModel { NotFound = true };

            var guestPerson = Database.tPerson.GetGuest();
            if (guestPerson == null)
                return new GuestTicketAccessModel { NotFound = true };

            // Verify ticket belongs to guest person
            if (ticket.liHdTicketUserPersonId != guestPerson.iPersonId)
                return new GuestTicketAccessModel { NotFound = true };

            var model = await GetTicketDetailCachedAsync(ticket.iHdTicketId, guestPerson, cancellationToken);
            if (model == null)
                return new GuestTicketAccessModel { NotFound = true };

            return new GuestTicketAccessModel { TicketDetails = model, GuestPerson = guestPerson };
        }

        /// <summary>
        /// Runs the same chain as GetGuestTicketAccessAsync but throws Forbidden at each failed
        /// step. It also requires the link to belong to the given ticket id, and it does not cache
        /// anything.
        /// </summary>
        public int GetGuestPersonIdIfAuthorized(int? ticketId, Guid? guid)
        {
            if (!ticketId.HasValue || !guid.HasValue)
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessIsDenied);

            var ticket = _marTickRepo_1.GetByFeedbackLinkId(guid.Value);
            if (ticket == null || ticket.iHdTicketId != ticketId.Value)
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessIsDenied);

            var section = _marSectRepo_1.GetById(ticket.liHdTicketHdSectionId);
            if (section == null || !section.GuestCanSeeTickets)
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessIsDenied);

            var guestPerson = Database.tPerson.GetGuest();
            if (guestPerson == null || ticket.liHdTicketUserPersonId != guestPerson.iPersonId)
                throw new CustomHttpException(System.Net.HttpStatusCode.Forbidden, Resources.Localization.AccessIsDenied);

            return guestPerson.iPersonId;
        }

        /// <summary>
        /// A missing section is treated the same as one that does not allow guests.
        /// </summary>
        public bool SectionGuestCanSeeTickets(int sectionId)
        {
            var section = _marSectRepo_1.GetById(sectionId);
            if (section == null)
                return false;
            return section.GuestCanSeeTickets;
        }

        /// <summary>
        /// Returns the repository result unchanged, including null when no ticket has this link.
        /// </summary>
        public API.Common.Model.Database.tHdTicket GetByFeedbackLinkId(System.Guid feedbackLinkId)
        {
            return _marTickRepo_1.GetByFeedbackLinkId(feedbackLinkId);
        }

        /// <summary>
        /// Ids below 1 throw here, while GetApprovalsCountAsync returns 0 for them. Child tickets
        /// are localized with the current person's locale.
        /// </summary>
        public async Task<IEnumerable<ChildTicketModel>> GetChildTicketsAsync(int ticketId, CancellationToken cancellationToken)
        {
            if (ticketId < 1)
            {
                throw new ArgumentException("Argument $ticketId must be greater than 0.");
            }

            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var childTicketsIds = await _marTickRepo.GetChildTicketsAsync(ticketId, localeId, cancellationToken);
            return childTicketsIds;
        }

        /// <summary>
        /// Non-positive ids return 0 without querying.
        /// </summary>
        public async Task<int> GetApprovalsCountAsync(int ticketId, CancellationToken cancellationToken)
        {
            if (ticketId <= 0)
            {
                return 0;
            }

            var approvalsCount = await _marTickRepo.GetApprovalsCountAsync(ticketId, cancellationToken);
            return approvalsCount;
        }

        public async Task<Database.tHdTicket> GetByTagAsync(string tag, CancellationToken cancellationToken)
        {
            var result = await _marTickRepo.GetByTagAsync(tag, cancellationToken);
            return result;
        }

        public async Task<IEnumerable<TicketSolverHistoryModel>> GetSolverHistoryAsync(int ticketId, CancellationToken cancellationToken)
        {
            var solverHistory = await _marTickRepo.GetSolverHistoryAsync(ticketId, cancellationToken);
            return solverHistory;
        }

        /// <summary>
        /// The current person's id, locale and cached full-text-search flag are added to the
        /// search, so results depend on who is asking.
        /// </summary>
        public async Task<IEnumerable<object>> GetSuggestionsAsync(string searchText, IEnumerable<int> similarTicketIds, string whereCondition = null, string orderBy = null, int? limit = null, CancellationToken cancellationToken = default)
        {
            var currentPersonId = PersonPrincipal.CurrentPersonId;
            var localeId = PersonPrincipal.CurrentPerson.LocaleId();
            var isFtsEnabled = PersonPrincipal.CurrentPerson.GetCachedFTSEnabled();

            var suggestions = await _marTickRepo.GetSuggestionsAsync(searchText, similarTicketIds: similarTicketIds, currentPersonId, localeId, isFtsEnabled, whereCondition, orderBy, limit, cancellationToken);
            return suggestions;
        }
    }
}
