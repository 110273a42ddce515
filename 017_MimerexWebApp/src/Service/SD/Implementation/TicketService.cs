/*
 * Creates service-desk tickets and serves ticket-related reads. Both CreateTicket overloads run
 * the same preparation inside one connection-scope transaction: they resolve the requested-for
 * person, render the HTML request body from the section form, and collect linked object ids. Then
 * they call the API create and commit. The recorded-ticket overload also sends notifications in
 * two phases and assigns a solver and state after creation. Other members wrap repository and API
 * calls for logs, tag types, child tickets and object rights. Two lookups cache their results for
 * one second, guarded by per-key semaphores in a static dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using Mimerex.API.SD.Exceptions;
using Mimerex.API.SD.Model;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Infrastructure.Data;
using Mimerex.WebApp.Models;
using static Mimerex.WebApp.Models.ColumnsControl;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.Detail;
using Mimerex.WebApp.Models.SD.Ticket;
using Mimerex.WebApp.Repository.SD;
using Mimerex.WebApp.Repository.SD.Implementation;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.ViewModels.SD.Ticket;
using System.Linq;
using System;
using Mimerex.API.AM.Model;
using System.Threading;
using Mimerex.API.Utils;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Text;
using System.Web;

namespace Mimerex.WebApp.Service.SD.Implementation
{
    public class TicketService : ITicketService
    {
        /// <summary>
        /// Lifetime of entries written by the two cached lookups, so a cached result only serves
        /// calls arriving within one second of the fill.
        /// </summary>
        private const int QuickCacheSecs = 1;

        /// <summary>
        /// Static, so one SemaphoreSlim per prefixed cache key is shared by every instance and
        /// request; each entry is removed again after the holder releases it.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new ConcurrentDictionary<string, SemaphoreSlim>();

        /// <summary>
        /// Repositories are public fields created per service instance, so callers can replace them
        /// after construction.
        /// </summary>
        public ITicketTagRepository ticketTagRepository = new TicketTagRepository();
        public ITicketRepository ticketRepository = new TicketRepository();
        public ISectionRepository sectionRepository = new SectionRepository();

        /// <summary>
        /// A missing ticket is ignored silently. In an ad hoc approval state only the listed items
        /// are cancelled; otherwise the whole approval is cancelled and approvalItemIds is not
        /// used.
        /// </summary>
        public void CancelApproval(int ticketId, IEnumerable<int> approvalItemIds)
        {
            var ticket = API.SD.Ticket.GetById(ticketId);
            if (ticket == null)
            {
                return;
            }

            if (API.SD.TicketState.IsAdHocApproval(ticket.TicketStateId))
            {
                API.SD.Approval.CancelItems(ticketId, approvalItemIds);
                return;
            }

            try
            {
                API.SD.Approval.Cancel(ticketId);
            }
            catch (RequiredFieldsException exRequired)
            {
                // Rethrows with the same missing fields but the localized message specific to
                // cancelling an approval.
                throw new RequiredFieldsException(exRequired.Fields, Localization.MissingRequiredColumnsCancelApprovalNoLink);
            }
        }

        /// <summary>
        /// A null person yields null, not an empty sequence.
        /// </summary>
        public IEnumerable<TicketTagType> GetTicketTagTypes(tPerson person)
        {
            if (person == null)
            {
                return null;
            }

            return ticketTagRepository.GetTicketTagTypes(person);
        }

        /// <summary>
        /// Catalog path. Attachments are validated before the transaction begins, so an invalid
        /// upload throws without opening one.
        /// </summary>
        public int CreateTicket(NewTicketFromCatalogViewModel viewModel, CustomColumns customColumns)
        {
            using (ScopeInfo si = ConnectionScope.Get())
            {
                viewModel.Attachments?.Validate();

                si.BeginTransaction();

                // This must run before MakeTicketBody, because GetFieldRows compares
                // RequestedForPersonId with the requester to decide whether to show the
                // requested-for row.
                this.SetRequestedForPersonValue(viewModel);
                viewModel.RequestDescription = this.MakeTicketBody(viewModel);

                var linkedObjects = GetLinkedObjects(viewModel);

                NewTicketModel model = new NewTicketModel
                {
                    InitialActModel = new InitialActSettings
                    {
                        Cost = viewModel.Cost?.ToApiCostModel()
                    },
                    Ticket = viewModel.ToApiTicket(),
                    Description = HtmlHelperExtensions.PrepareHtmlMessageForAPI(viewModel.RequestDescription, viewModel.Attachments?.UniqueUploadId ?? default, viewModel.UniqueUploadId),
                    CustomColumns = customColumns.ToApiModel(),
                    LinkedObjects = linkedObjects,
                    CreateSubjectFromTemplate = true,
                    NullColumnsNotSetOnProcess = false
                };

                // Runs on the API ticket after ToApiTicket has built it, just before Create.
                viewModel.SharedPerson.FillTicketFields(model.Ticket);
                var apiTicket = API.SD.Ticket.Create(model);

                // If anything above throws, this commit is never reached.
                si.CommitTransaction();

                return apiTicket.iHdTicketId;
            }
        }

        /// <summary>
        /// Operator-recorded path. Cost and attachments are checked before any scope or transaction
        /// is opened.
        /// </summary>
        public int CreateTicket(RecordTicketViewModel viewModel, CustomColumns customColumns)
        {
            if (viewModel.Cost != null && !viewModel.Cost.Validate())
            {
                throw new ValidationException(string.Empty, Localization.InvalidCostFormat);
            }

            viewModel.Attachments?.Validate();

            int newTicketId;
            using (ScopeInfo si = ConnectionScope.Get())
            {
                si.BeginTransaction();

                var requester = tPerson.Get(viewModel.liHdTicketUserPersonId);
                // requestedBy is set only when the ticket is recorded for someone other than the
                // current user; it later becomes the starting act's ToPerson.
                var requestedBy = viewModel.liHdTicketUserPersonId != PersonPrincipal.CurrentPersonId ? requester : null;
                var requestedById = requestedBy?.iPersonId;
                var guestGuid = tPerson.GetGuest().iPersonId;

                // When the requester is the guest person, the guest record carries the name and
                // email typed into the form. If requestedBy is null, the comparison is null
                // against an int and is false.
                if (requestedById == guestGuid)
                {
                    requestedBy.sPerson = viewModel.RequesterContacts.sPerson;
                    requestedBy.sPersonEmail = viewModel.RequesterContacts.sPersonEmail;
                }

                if (requester != null)
                {
                    // A known requester's stored name replaces whatever was typed in the contact
                    // fields.
                    viewModel.RequesterContacts.sPerson = requester.sPerson;
                }

                if (string.IsNullOrEmpty(viewModel.RequesterContacts.sPersonPhone))
                {
                    // An empty phone field falls back to the number passed from the call centre.
                    viewModel.RequesterContacts.sPersonPhone = viewModel.PhoneNumberFromCallCentre;
                }

                SetRequestedForPersonValue(viewModel);
                viewModel.RequestDescription = this.MakeTicketBody(viewModel);

                var linkedObjects = this.GetLinkedObjects(viewModel);

                // When users record their own ticket, the starting act kind is forced to 7 unless
                // it was explicitly -1.
                if (PersonPrincipal.CurrentPersonId == viewModel.liHdTicketUserPersonId && viewModel.StartingActKind != -1)
                {
                    viewModel.StartingActKind = 7;
                }

                // The API is told not to assign a solver or send notifications; both are done
                // below. Automatic solver-group assignment is turned off when the operator takes
                // or assigns the ticket explicitly.
                NewTicketModel model = new NewTicketModel
                {
                    Ticket = viewModel.ToApiTicket(),
                    Description = HtmlHelperExtensions.PrepareHtmlMessageForAPI(viewModel.RequestDescription, viewModel.Attachments?.UniqueUploadId ?? default, viewModel.UniqueUploadId),
                    CustomColumns = customColumns.ToApiModel(),
                    LinkedObjects = linkedObjects,
                    InitialActModel = new InitialActSettings()
                    {
                        Cost = viewModel.Cost?.ToApiCostModel(),
                        ActAuthor = PersonPrincipal.CurrentPerson.ToApiPerson(),
                        ActKind = (API.Common.Model.Database.tActKind.ActKind)viewModel.StartingActKind,
                        ToPerson = requestedBy?.ToApiPerson()
                    },
                    CreateSubjectFromTemplate = true,
                    NullColumnsNotSetOnProcess = false,
                    AssignSolver = false,
                    SendNotification = false,
                    InsertToMainSolverServiceUsage = true,
                    AssignSolverGroupViaAW = (viewModel.TakeThis || viewModel.Assign) ? false : true,
                };

                var apiTicket = API.SD.Ticket.Create(model);
                // The created ticket is reloaded as tHdTicket so that SolverChange and ChangeState
                // can be called on it.
                tHdTicket ticket = tHdTicket.Get(apiTicket.iHdTicketId);

                var startingActId = ticket.liHdTicketStartingActId;
                // First notification phase (true, false) is sent before any solver change; the
                // second phase (false, true) follows after the solver and relation steps.
                API.Internal.Notification.NotifyOnTicketCreated(startingActId.Value, true, false);


                // A result of 0 means there is no single solver, which disables the automatic
                // assignment branch below.
                var onlySolverId = Mimerex.API.SD.Section.GetOnlySolverId(ticket.iHdTicketId, viewModel.liHdTicketHdSectionId);

                // A group id of 0 from the form means no group and is passed as null.
                int? solverGroupIdToSolverChange = viewModel.SolverGroupId == 0 ? null : viewModel.SolverGroupId;

                if (viewModel.TakeThis)
                {
                    try
                    {
                        ticket.SolverChange(PersonPrincipal.CurrentPerson, PersonPrincipal.CurrentPerson.iPersonId, null, "", true);
                    }
                    catch (API.SD.Exceptions.RequiredFieldsException e)
                    {
                        // A missing required field does not abort creation. The ticket is still
                        // committed and AddRequired flags the view model for the caller.
                        viewModel.AddRequired = true;
                    }

                }
                // vlozit do stavu atd az potom, aby se neptalo na povinne pole u stavu
                else if (viewModel.Assign)
                {
                    // Images in the message for the solver are processed against its own upload id
                    // before it is attached to the solver change.
                    viewModel.MessageForSolver = tAct.ProcessHtmlAndImages(viewModel.MessageForSolver, viewModel.Solver_UniqueUploadId);
                    ticket.SolverChange(PersonPrincipal.CurrentPerson, viewModel.SolverPersonId, solverGroupIdToSolverChange, viewModel.MessageForSolver, false, viewModel.Solver_UniqueUploadId);
                    // The state change runs only if it is checked and a state is chosen. Approval
                    // and required-field exceptions are swallowed, so the ticket keeps its current
                    // state.
                    if (viewModel.CheckChangeState && viewModel.NewStateId.HasValue)
                    {
                        try
                        {
                            ticket.ChangeState(PersonPrincipal.CurrentPersonId, viewModel.NewStateId.Value, null);
                        }
                        catch (ApprovalInProgressException e)
                        {
                            //skip it - resolved in webClient
                        }
                        catch (RequiredFieldsException e)
                        {
                            //skip it - resolved in webClient
                        }
                    }
                }
                else if (!viewModel.TakeThis && !viewModel.Assign && onlySolverId != 0)
                {
                    // kdyz je jenom jeden resitel, tak se priradi automaticky
                    var availableGroups = this.sectionRepository.GetSolverGroupsForRequesterInSection(ticket.liHdTicketUserPersonId, ticket.liHdTicketHdSectionId);
                    // The only solver's groups are intersected with the groups available to the
                    // requester in this section. A group is set only when exactly one remains. For
                    // example, solver groups {3,5} and available {5,8} give 5, while {3,5} and
                    // {3,5} give null.
                    var group = API.Common.Person.GetGroupMembership(onlySolverId, false);

                    var solverGroupIds = group.Intersect(availableGroups);
                    int? solverGroupId = null;

                    if (solverGroupIds.Count() == 1)
                    {
                        solverGroupId = solverGroupIds.First();
                    }

                    try
                    {
                        // This automatic assignment is performed as the system person, not the
                        // operator.
                        ticket.SolverChange(tPerson.GetSystemPerson(), onlySolverId, solverGroupId, null, true);
                    }
                    catch (RequiredFieldsException e)
                    {
                        //skip it - resolved in webClient
                    }
                }

                if (viewModel.LinkedTicketId > 0)
                {
                    // A link to another ticket is created only for a positive LinkedTicketId.
                    viewModel.Relation.Create(viewModel.LinkedTicketId, ticket.iHdTicketId, true);
                }

                // The starting act id is read again after the solver and state changes, before the
                // second notification phase.
                startingActId = ticket.liHdTicketStartingActId;
                API.Internal.Notification.NotifyOnTicketCreated(startingActId.Value, false, true);

                si.CommitTransaction();

                newTicketId = ticket.iHdTicketId;
            }

            return newTicketId;
        }

        /// <summary>
        /// Parses the comma-separated Objects string and skips empty, non-numeric and guest-object
        /// entries; duplicates are kept. For example, "12,,abc,7" gives [12, 7].
        /// </summary>
        private List<int> GetLinkedObjects(NewTicketViewModel viewModel)
        {
            List<int> linkedObjects = new List<int>();
            if (!string.IsNullOrEmpty(viewModel.Objects))
            {
                int guestId = API.AM.Object.GetSpecialObject(ObjectClass.Code.Guest).intNodeId;
                string[] values = viewModel.Objects.Split(',');
                foreach (var value in values)
                {
                    int objectId;
                    if (!string.IsNullOrEmpty(value) && int.TryParse(value, out objectId) && objectId != guestId)
                    {
                        linkedObjects.Add(objectId);
                    }
                }
            }

            return linkedObjects;
        }

        private void SetRequestedForPersonValue(NewTicketViewModel viewModel)
        {
            // With requested-for disabled, the requester is also the requested-for person;
            // otherwise the suggestion helper's value is read with .Value.
            if (!viewModel.RequestedForEnabled)
            {
                viewModel.RequestedForPersonId = viewModel.liHdTicketUserPersonId;
            }
            else
            {
                viewModel.RequestedForPersonId = viewModel.RequestedForSuggestionHelper.Value;
            }
        }

        private string MakeTicketBody(NewTicketViewModel model)
        {
            var section = tHdSection.Get(model.liHdTicketHdSectionId, false);
            if (section == null)
                return string.Empty;

            // The section's default language is used, falling back to the database default locale.
            int sectionLocaleId = section.DefaultLanguageId ?? tLocale.GetDefaultDbLocaleId();

            // Runs before model.Sections and model.Columns are read below.
            model.PrepareFormData(sectionLocaleId, false);

            StringBuilder sb = new StringBuilder();
            sb.Append($"<table class=\"ticket-table\" cellspacing=\"0\" style=\"table-layout: auto; border: none; border-spacing: 0; {API.Common.DbProperty.ServiceDesk_HtmlStyle}\"><tbody>");


            // Counts sections that produced rows; a spacer row is inserted before every such
            // section except the first.
            int usedFormSections = 0;
            foreach (var formSection in model.Sections)
            {
                var fieldRows = GetFieldRows(model, section, formSection, sectionLocaleId);
                if (fieldRows.Count == 0)
                {
                    continue;
                }

                if (usedFormSections > 0)
                {
                    sb.Append("<tr><td>&nbsp;</td><td></td></tr>");
                }

                AddSectionNameWithStyle(sb, formSection);

                usedFormSections++;

                int fieldCount = 0;
                foreach (var row in fieldRows)
                {
                    // fieldCount is advanced by the helper through ref, and the total row count is
                    // passed with it.
                    ActTableHelper.AddToMessageWithStyle(sb, row.HtmlTitle, row.HtmlValue, fieldRows.Count, ref fieldCount);
                }
            }

            sb.Append("</tbody></table>");

            if (model.RequestDescription == null)
            {
                // A null description becomes an empty paragraph, so the appended description block
                // is never null.
                model.RequestDescription = "<p></p>";
            }

            // The description is appended only if some column on the whole form, not just one
            // section, is @Description.
            var shouldAppendDescription = model.Columns.Any(x => x.DbColumn.sColumn == "@Description");
            var shouldAppendFields = usedFormSections > 0;

            if (shouldAppendDescription)
            {
                sb.Append($"<br /><b>{Localization.RequestDescription}: </b><div style='clear: both;'></div>{model.RequestDescription}");
            }

            if (shouldAppendFields)
            {
                return sb.ToString();
            }
            else if (!shouldAppendDescription)
            {
                return string.Empty;
            }

            return model.RequestDescription;
        }

        /// <summary>
        /// Builds encoded title/value rows for the User-type columns of one form section. Built-in
        /// tHdTicket columns set either title, plain text encoded below, or value, already HTML.
        /// Custom tHdTicketCust columns set value. Rows with empty values are dropped, so a section
        /// without values yields no rows and MakeTicketBody skips it.
        /// </summary>
        private List<FieldRow> GetFieldRows(NewTicketViewModel model, tHdSection section, NewTicketFormSection formSection, int sectionLocaleId)
        {
            var fieldRows = new List<FieldRow>();

            var userColumns = formSection.Columns.Where(x => x.ColumnType == tHdSection.FormColumnType.User);
            foreach (var column in userColumns)
            {
                string title = null;
                string value = null;
                if (column.DbColumn.sTable == "tHdTicket")
                {
                    switch (column.DbColumn.sColumn)
                    {
                        case "RequestedForPersonId":
                            // The requested-for row appears only when that person differs from the
                            // requester.
                            if (model.liHdTicketUserPersonId != model.RequestedForPersonId)
                                title = tPerson.Get(model.RequestedForPersonId).sPerson;
                            break;

                        case "Objects":
                            string objectNames = string.Empty;
                            if (!string.IsNullOrEmpty(model.Objects))
                            {
                                // Empty or non-numeric entries are skipped here, as in the
                                // tolerant parsing in GetLinkedObjects.
                                var objectIds = model.Objects.Split(',').Where(x => int.TryParse(x, out _)).Select(int.Parse);
                                // Only the first five object names are listed, each HTML-encoded
                                // and separated by line breaks. With seven ids, five names are
                                // shown followed by the localized dots.
                                objectNames = string.Join(", <br />", tblNode.GetNodesNames(objectIds.Take(5)).Select(x => HttpUtility.HtmlEncode(x)));
                                objectNames = objectIds.Count() > 5 ? objectNames + ", " + Localization.Dots : objectNames;
                            }

                            value = objectNames;
                            break;

                        case "liHdTicketSlaId":
                            title = tSla.Get(model.liHdTicketSlaId).LocalizedSla;
                            break;

                        case "RelatedAccountId":
                            title = tAccount.GetName(model.RelatedAccountId);
                            break;

                        case "sHdTicketDeviceCode":
                            title = model.sHdTicketDeviceCode;
                            break;

                        case "Priority":
                            title = tColumn.LocalizedValues(tColumn.GetId("Priority", "tHdTicket"), sectionLocaleId).FirstOrDefault(x => x.iColumnValueId == model.Priority.Value).LocalizedColumnValueShort;
                            break;

                        default:
                            break;
                    }
                }
                else if (column.DbColumn.sTable == "tHdTicketCust")
                {
                    // Encoding happens before the line endings are replaced, so the inserted line
                    // breaks stay as markup.
                    var columnValue = GetValueFromCustomColumns(column.Custom, sectionLocaleId, section.DefaultTimeZone);
                    value = HttpUtility.HtmlEncode(columnValue);

                    if (column.DbColumn.Multiline)
                    {
                        value = value.ReplaceLineEndings("<br />");
                    }
                }

                // A title, when set, replaces the value and is encoded here.
                if (title != null)
                    value = HttpUtility.HtmlEncode(title);

                if (!string.IsNullOrEmpty(value))
                {
                    fieldRows.Add(new FieldRow
                    {
                        HtmlTitle = HttpUtility.HtmlEncode(tColumn.LocalizedColumnName(column.ColumnId, sectionLocaleId)),
                        HtmlValue = value
                    });
                }
            }

            return fieldRows;
        }

        /// <summary>
        /// Turns custom-column values into display text. Each entry in Values overwrites the
        /// previous result, so the last one wins. An empty Values list, or a final value that is
        /// not a string, returns null.
        /// </summary>
        private string GetValueFromCustomColumns(CustomColumns column, int localeId, string defaultTimeZone)
        {
            object value = null;
            foreach (var v in column.Values)
            {
                if (v is TicketRelatedAccountColumnValue)
                {
                    value = ((TicketRelatedAccountColumnValue)v).stringValue;
                }
                else if (v is DeviceColumnValue)
                {
                    value = ((DeviceColumnValue)v).stringValue;
                }
                else if (v is ColumnValueWithCustom)
                {
                    value = ((ColumnValueWithCustom)v).DisplayValueLocalized(localeId);
                }
                else if (v != null)
                {
                    if (v.Value == null)
                    {
                        value = "";

                    }
                    else
                    {
                        // Date-only columns use the short date pattern of the current culture.
                        if (v.Column?.DbType == System.Data.SqlDbType.Date)
                        {
                            value = ((DateTime)v.Value).ToString("d");
                        }
                        else if (v.Value is DateTime datetimeValue)
                        {
                            // Without a section time zone, date-times are converted to the user's
                            // local time; otherwise they are converted to the section's zone.
                            if (string.IsNullOrEmpty(defaultTimeZone))
                                value = datetimeValue.ToUserLocal().ToString();
                            else
                                value = datetimeValue.ToSpecificTimeZone(defaultTimeZone).ToString();
                        }
                        else if (v.Value is double doubleValue)
                        {
                            value = doubleValue.ToLocalizedString(v.Column.Precision, localeId);
                        }
                        else if (v.Column.ColumnType == tColumn.ColumnTypeValue.User)
                        {
                            // User columns store a person id; an unknown id or a non-int value
                            // shows as empty.
                            if (v.Value is int iTypedValue)
                                value = tPerson.Get(iTypedValue)?.sPerson ?? "";
                            else
                                value = "";
                        }
                        else
                        {
                            value = v.Value.ToString();
                        }
                    }
                }

                // Bit columns are checked after the other branches, for every value. The text
                // "true" in any letter case becomes the localized Yes, and anything else becomes
                // No.
                if (v.Column.DbType == System.Data.SqlDbType.Bit)
                {
                    if (((string)value).ToLower() == "true")
                    {
                        value = Localization.Yes;
                    }
                    else
                    {
                        value = Localization.No;
                    }
                }
            }

            return value as string;
        }

        /// <summary>
        /// Full-text search of a ticket log. If full-text search is disabled, it throws
        /// InvalidOperationException instead of returning an empty result.
        /// </summary>
        public IEnumerable<object> SearchLog(int ticketId, string query, int start, tPerson person)
        {
            if (API.Common.Database.IsFulltextSearchEnabled())
            {
                var joinColumns = new[]
                {
                    "AT.sAct",
                    "AT.mActNotice",
                    "AT.sActFrom",
                    "AT.sActFromEmail",
                    "AT.sActTo",
                    "AT.sActToEmail",
                    "D.sDocument",
                    "mHdTicketApprovalItemNotes"
                };

                // Extra LIKE conditions on the act subject and notice, with case- and
                // accent-insensitive collation. They are ORed into the full-text condition and
                // bound through the @query parameter.
                string orConditionMore = @" OR A.sAct like N'%' + @query + N'%' COLLATE Latin1_General_CI_AI  
        	                OR A.mActNotice like N'%' + @query + N'%' COLLATE Latin1_General_CI_AI ";

                // Persons whose only role on this ticket is a requester role get the
                // internal-notes tab mode; everyone else gets the log tab mode.
                var logMode = person.IsOnlyTicketAnyRequesterRole(ticketId) ? DetailTabMode.InternalNotesTab : DetailTabMode.LogTab;
                var orCondition = Mimerex.API.Utils.SqlHelpers.FTSBuildCondition(query, joinColumns, orConditionMore);
                return ticketRepository.GetLog(ticketId, null, false, start, logMode, person, orCondition, query);
            }
            throw new InvalidOperationException(Localization.FullTextSearchNotEnabled);
        }

        /// <summary>
        /// Wrapper for repository function
        /// </summary>
        /// <param name="id"></param>
        /// <param name="start"></param>
        /// <param name="logMode"></param>
        /// <param name="person"></param>
        /// <returns></returns>
        public IEnumerable<object> GetLog(int id, int? actId, bool includeRemoved, int start, DetailTabMode logMode, tPerson person, int? top = null)
        {
            // Passes null for the condition and query, so the log is returned unfiltered.
            return ticketRepository.GetLog(id, actId, includeRemoved, start, logMode, person, null, null, top: top);
        }

        /// <summary>
        /// Add section name with style to StringBuilder
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="section"></param>
        private void AddSectionNameWithStyle(StringBuilder sb, NewTicketFormSection section)
        {
            // Static sections never get a heading. Other sections get one only if they contain a
            // column besides @Description and @Attachments.
            if (!section.StaticColumns)
            {
                var sectionHasVisibleFields = section.Columns.Any(x => !new string[] { "@Description", "@Attachments" }.Contains(x.DbColumn.sColumn));

                if (sectionHasVisibleFields)
                {
                    ActTableHelper.AddSectionNameWithStyle(sb, section.Name, 0);
                }
            }
        }

        /// <summary>
        /// Wrapper for repository function
        /// </summary>
        /// <param name="ticketId"></param>
        /// <returns></returns>
        public int GetObjectCount(int ticketId)
        {
            return ticketRepository.GetObjectCount(ticketId);
        }

        public string FormatTicketTranslatedMessageForCKE(string message, string infoText)
        {
            // ne moc kosherni, ale cilem je zobrazit do CKE editoru
            // - pro zobrazovani do detailu ticketu (editor neni potreba - readonly)
            return $"<div class=\"mimerex-translation\">{message}<hr /><p style=\"color:var(--secondary-color-light-1)\">{infoText}:</p></div>";
        }

        /// <summary>
        /// Returns the input string unchanged for AM admins, and for AM role holders when object
        /// rights are off. Otherwise it keeps only the ids the current person may see, in input
        /// order, comma-joined without spaces. For example, "4,9,12" with See rights on 4 and 12
        /// gives "4,12".
        /// </summary>
        public string GetAccessibleObjectIds(string objectIdsString)
        {
            var currentPersonId = PersonPrincipal.CurrentPersonId;

            var currentObjectIds = objectIdsString.ToIntList(',');

            List<int> allowedObjectIds = new List<int>();
            if (PersonPrincipal.CurrentPerson.IsAMAdmin() || (PersonPrincipal.CurrentPerson.HaveAnyAMRole() && !Mimerex.API.AM.ObjectRight.Enabled()))
            {
                return objectIdsString;
            }

            foreach (var objectId in currentObjectIds)
            {
                if (Mimerex.API.AM.ObjectRight.CheckForUser(currentPersonId, objectId, Mimerex.API.AM.Model.ObjectRight.Right.See))
                {
                    allowedObjectIds.Add(objectId);
                }
            }

            return string.Join(',', allowedObjectIds);
        }

        /// <summary>
        /// The cache key includes the person, so each person gets their own cached detail. Only the
        /// semaphore key carries the configured prefix; the cache calls use the bare key. Wait
        /// blocks the thread rather than awaiting.
        /// </summary>
        public TicketDetailsModel GetTicketDetailCached(int id, tPerson person)
        {
            string cacheKey = $"TicketDetail:{id}:{person.iPersonId}";

            // Try to get from cache first
            if (CacheUtil.TryGetFromCache<TicketDetailsModel>(cacheKey, out var cached))
            {
                return cached;
            }

            string prefix = APIConfig.GetCachePrefix();

            var semaphoreKey = $"{prefix}{cacheKey}";
            var semaphore = _locks.GetOrAdd(semaphoreKey, _ => new SemaphoreSlim(1, 1));

            semaphore.Wait();

            try
            {
                // This second check returns data that another caller stored while this one waited
                // on the semaphore.
                if (CacheUtil.TryGetFromCache<TicketDetailsModel>(cacheKey, out var cached2))
                {
                    return cached2;
                }

                var newData = ticketRepository.GetDetails(id, person);

                // Add to cache
                CacheUtil.UpdateOrCreateItem(cacheKey, newData, TimeSpan.FromSeconds(QuickCacheSecs), CacheUtil.SpecialCacheFlags.DontInvalidateCache);
                return newData;
            }
            finally
            {
                // Release is in finally, so the lock is freed even when GetDetails or the cache
                // write throws.
                semaphore.Release();
                // The lock is removed under the same prefixed key it was added under.
                _locks.TryRemove(semaphoreKey, out _);
            }
        }

        /// <summary>
        /// Same one-second, double-checked pattern as GetTicketDetailCached, keyed by ticket and
        /// person, for the read-right check.
        /// </summary>
        public bool CanPersonReadTicketCached(int ticketId, int personId)
        {
            string cacheKey = $"CanPersonReadTicket:{ticketId}:{personId}";

            // Try to get from cache first
            if (CacheUtil.TryGetFromCache<bool>(cacheKey, out var cached))
            {
                return cached;
            }

            string prefix = APIConfig.GetCachePrefix();

            var semaphoreKey = $"{prefix}{cacheKey}";
            var semaphore = _locks.GetOrAdd(semaphoreKey, _ => new SemaphoreSlim(1, 1));

            semaphore.Wait();

            try
            {
                if (CacheUtil.TryGetFromCache<bool>(cacheKey, out var cached2))
                {
                    return cached2;
                }

                var newData = API.Common.PersonRights.CanReadTicket(personId, ticketId);

                // Add to cache
                CacheUtil.UpdateOrCreateItem(cacheKey, newData, TimeSpan.FromSeconds(QuickCacheSecs), CacheUtil.SpecialCacheFlags.DontInvalidateCache);
                return newData;
            }
            finally
            {
                semaphore.Release();
                _locks.TryRemove(semaphoreKey, out _);
            }
        }

        public async Task<IEnumerable<ChildTicketModel>> GetChildTicketsAsync(int ticketId, CancellationToken cancellationToken = default)
        {
            // Ids below 1 are rejected before the repository is called; results use the current
            // person's locale.
            if (ticketId < 1)
            {
                throw new ArgumentException($"Argument ${nameof(ticketId)} must be greater than 0.");
            }

            var localeId = PersonPrincipal.CurrentPerson.LocaleId();

            return await ticketRepository.GetChildTicketsAsync(ticketId, localeId, cancellationToken);
        }

        /// <summary>
        /// Both properties hold text that is already HTML-encoded or built as markup, ready for
        /// ActTableHelper.
        /// </summary>
        private class FieldRow
        {
            public string HtmlTitle { get; set; }

            public string HtmlValue { get; set; }
        }
    }
}
