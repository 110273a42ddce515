/*
 * Builds the command bars (CommandsWrapper objects) for ticket, act, knowledge base, news,
 * attendance, overtime, team and diary screens. Each private method creates a fresh wrapper and
 * asks the injected _commandGroupService for predefined command groups by CommandGroupPredefined
 * key. It appends them to GeneralSection, SecondSection or OthersSection, often gated by the
 * current person's roles (PersonPrincipal), module activation, DbProperty settings or the passed
 * parameters. Parameters arrive untyped as object and are converted by int.Parse,
 * Command.GetIntFromObject or GetBoolFromObject, casts, or JSON deserialization. Groups are
 * appended in call order, so reordering Add calls changes which group comes first within a
 * section.
 */
using Mimerex.API.Common;
using Mimerex.API.SD;
using Mimerex.Global;
using Mimerex.WebApp.Infrastructure;
using Mimerex.WebApp.Models;
using Mimerex.WebApp.Models.Commands;
using Mimerex.WebApp.Models.Database;
using Mimerex.WebApp.Models.SD;
using Mimerex.WebApp.Resources;
using Mimerex.WebApp.Service.Common.Commands.Interfaces;
using Newtonsoft.Json;

namespace Mimerex.WebApp.Service.Common.Commands
{
    public partial class CommandsWrapperService : ICommandsWrapperService
    {
        /// <summary>
        /// Commands for guest ticket detail
        /// </summary>
        private static CommandsWrapper CommandsForGuestTicketDetail(TicketDetailsModel model)
        {
            // Static and built by hand instead of through _commandGroupService, so it needs no
            // instance state; a null model yields an empty wrapper rather than an exception.
            var wrapper = new CommandsWrapper();

            if (model == null)
                return wrapper;

            // Both conditions must hold: ShowFeedback judged from the ticket's section id, and the
            // Feedback module activated; if either fails the wrapper is returned with no groups.
            if (TicketDetailsModel.ShowFeedback(model.liHdTicketHdSectionId) && Activation.IsModuleActivated(ModuleInfo.ModuleId.Feedback))
            {
                var commandGroup = new CommandGroup();

                // One command: the localized Feedback label, the feedback URL for this ticket id,
                // and an icon named "heart_20_regular" with the other icon arguments null or
                // empty.
                commandGroup.Commands.Add(new Command(Localization.Feedback, Ticket.GetFeedbackUrl(model.iHdTicketId), new CommandIcon(null, "heart_20_regular", "", "")));

                wrapper.GeneralSection.Groups.Add(commandGroup);
            }

            return wrapper;
        }

        /// <summary>
        /// Commands for tickets index with detail
        /// </summary>
        private CommandsWrapper CommandsForTicketsIndexWithDetail(object param)
        {
            var wrapper = new CommandsWrapper();

            // NewTicket is added before the ticket group, so it comes first in GeneralSection.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicket));

            // int.Parse on param.ToString() requires an integer text; a non-numeric value throws
            // FormatException and a null param throws before parsing.
            var ticketId = int.Parse(param.ToString());
            // The ticket is loaded with TicketDetailsModel.Get and the full model, not just the
            // id, is handed to the TicketIndex group.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndex, TicketDetailsModel.Get(ticketId), true));

            return wrapper;
        }

        /// <summary>
        /// Commands for tickets index with param
        /// </summary>
        private CommandsWrapper CommandsForTicketIndexRelations(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            // AddRelation is always present, whatever the selection count.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddRelation));

            // Same precondition as in CommandsForTicketsIndexWithDetail: param1 must render as an
            // integer, otherwise int.Parse throws.
            var ticketId = int.Parse(param1.ToString());

            // param2 may already be a TicketIndexHelper or, when it is not, its string form is
            // deserialized as JSON into one.
            var helper = param2 as TicketIndexHelper;
            if (helper == null)
                helper = JsonConvert.DeserializeObject<TicketIndexHelper>(param2.ToString() ?? "");

            // Exactly one selected relation adds EditRelation plus a TicketIndexShort group,
            // marked to show in the context menu, for that related ticket.
            if (helper.SelectedCount == 1)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditRelation));

                // IsRelationTicket is set on the same helper object that is reused for the
                // SecondSection group below, where it is reset and TicketId is overwritten.
                helper.IsRelationTicket = true;

                var commandGroup = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndexShort, helper, helper.IsInDetail);
                commandGroup.ShowInContextMenu = true;

                wrapper.GeneralSection.Groups.Add(commandGroup);
            }

            // Exactly two selected rows add the plural TicketsIndexShort group over
            // helper.TicketsData; a count of 0 or above 2 adds neither selection group.
            if (helper.SelectedCount == 2)
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketsIndexShort, helper.TicketsData, false));

            // Resetting the flag and setting TicketId to the page's own ticket turns the helper
            // into the description of the current ticket. Example: on ticket 42 with one related
            // row selected, GeneralSection gets AddRelation, EditRelation and a relation
            // TicketIndexShort, and SecondSection gets TicketIndexShort for ticket 42.
            helper.IsRelationTicket = false;
            helper.TicketId = ticketId;

            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketIndexShort, helper, helper.IsInDetail));

            return wrapper;
        }

        /// <summary>
        /// Commands for new ticket
        /// </summary>
        private CommandsWrapper CommandsForNewTicket(object personId, object serviceId)
        {
            var wrapper = new CommandsWrapper();

            // SubmitOk precedes UseTemplate; serviceId does not affect the result.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.UseTemplate));

            // The person id is tested through GetBoolFromObject, and only when that yields true is
            // RequesterTickets added, receiving the raw object rather than a parsed int.
            if (Command.GetBoolFromObject(personId))
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RequesterTickets, personId));

            return wrapper;
        }

        /// <summary>
        /// Commands for new linked ticket
        /// </summary>
        private CommandsWrapper CommandsForNewLinkedTicket(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            // serviceId comes from param2; a result of 0 skips the template role check entirely.
            var serviceId = Command.GetIntFromObject(param2);

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.CopyValues));
            if (serviceId != 0)
            {
                // UseTemplate needs a section-level role on that service (solver, operator,
                // manager or exceptional solver), checked with ticket id null; the role flags are
                // OR-combined into one mask.
                if (PersonPrincipal.CurrentPerson.HaveTicketRole(null, serviceId, tPerson.TicketRoles.SectionSolver | tPerson.TicketRoles.SectionOperator | tPerson.TicketRoles.SectionManager | tPerson.TicketRoles.SectionExceptionalSolver))
                    wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.UseTemplate));
            }

            // Unlike CommandsForNewTicket, the person id here is converted to int and 0 means no
            // RequesterTickets group.
            var personId = Command.GetIntFromObject(param1);
            if (personId != 0)
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.RequesterTickets, personId));

            return wrapper;
        }

        /// <summary>
        /// Commands for SubmitOkAndCancel
        /// </summary>
        private CommandsWrapper CommandsForSubmitOkAndCancel()
        {
            // Fixed single-group wrapper; with no input, the result depends only on what the
            // service returns for SubmitOkAndCancel.
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOkAndCancel));

            return wrapper;
        }

        /// <summary>
        /// Commands for only submit
        /// </summary>
        private CommandsWrapper CommandsForOnlySubmit()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));

            return wrapper;
        }

        /// <summary>
        /// Commands for Submit Load
        /// </summary>
        private CommandsWrapper CommandsForSubmitLoad()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitLoad));

            return wrapper;
        }

        /// <summary>
        /// Commands for Create person
        /// </summary>
        private CommandsWrapper CommandsForPersonCreate()
        {
            // Create and edit person differ only in the submit group key, SubmitCreate versus
            // SubmitEdit.
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitCreate));

            return wrapper;
        }

        /// <summary>
        /// Commands for Edit person
        /// </summary>
        private CommandsWrapper CommandsForPersonEdit()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitEdit));

            return wrapper;
        }

        /// <summary>
        /// Commands for only submit save
        /// </summary>
        private CommandsWrapper CommandsForOnlySubmitSave()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSave));

            return wrapper;
        }

        /// <summary>
        /// Commands for SubmitOkAndAttachment
        /// </summary>
        private CommandsWrapper CommandsForSubmitOkAndAttachment()
        {
            var wrapper = new CommandsWrapper();

            // SubmitOk is appended before Attachment, so it comes first in GeneralSection.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));

            return wrapper;
        }

        /// <summary>
        /// Commands for act edit
        /// </summary>
        private CommandsWrapper CommandsForActEdit(object param)
        {
            var wrapper = new CommandsWrapper();

            // The as cast yields null for anything that is not an ActEditModel, and the next line
            // dereferences it, so callers must pass an ActEditModel.
            var actEditModel = param as ActEditModel;

            // Authorship compares the current person id with the id of the act's sender.
            var isAuthor = PersonPrincipal.CurrentPersonId == actEditModel.Act.liActFromPersonId;
            // canWorkOnTicket is true when the person holds any of the solving or managing roles
            // on this ticket; ticket id is given and service id null.
            var canWorkOnTicket = PersonPrincipal.CurrentPerson.HaveTicketRole(actEditModel.TicketId,
                                    null,
                                    tPerson.TicketRoles.SectionSolver
                                    | tPerson.TicketRoles.SectionOperator
                                    | tPerson.TicketRoles.SectionManager
                                    | tPerson.TicketRoles.TicketSolver
                                    | tPerson.TicketRoles.TicketApprovalAuthority
                                    | tPerson.TicketRoles.SectionExceptionalSolver
                                    | tPerson.TicketRoles.TicketSolverGroupMember);
            // The role checks cascade: the reader/follower query runs only when canWorkOnTicket is
            // false, and the requester query only when both earlier flags are false, so at most
            // one of the three flags ends up true.
            var isInformed = canWorkOnTicket ? false : PersonPrincipal.CurrentPerson.HaveTicketRole(actEditModel.TicketId, null, tPerson.TicketRoles.SectionReader | tPerson.TicketRoles.TicketFollower, true);
            var isRequester = (canWorkOnTicket | isInformed) ? false : PersonPrincipal.CurrentPerson.HaveTicketRole(actEditModel.TicketId,
                                    null,
                                    tPerson.TicketRoles.TicketRequesterOrRequesterManager
                                    | tPerson.TicketRoles.TicketRequestParticipant
                                    | tPerson.TicketRoles.TicketReaderDueToSectionSla
                                    | tPerson.TicketRoles.TicketRequestParticipantManager
                                    | tPerson.TicketRoles.TicketReaderDueToParentTicket, true);
            // Edit-time eligibility is delegated entirely to Act.IsEditable.
            var isInEditTime = actEditModel.Act.IsEditable();

            // The ActEdit group is always added and receives the original param, not the cast
            // model.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ActEdit, param));

            // Attachment needs all of: not (HTML editing of an HTML-kind act), authorship,
            // editable time, and not the requester role. Example: an author who is a solver
            // editing a plain act in time gets Attachment; the same author whose only role is
            // requester does not.
            if ((!actEditModel.IsHtml || actEditModel.Act.liActKindId != (int)tAct.ActKinds.Html) && isAuthor && isInEditTime && !isRequester)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));
            }

            return wrapper;
        }

        /// <summary>
        /// Commands for manage knowledge
        /// </summary>
        private CommandsWrapper CommandsForManageKnowledge()
        {
            var wrapper = new CommandsWrapper();

            // Passes true as an extra argument to NewKnowledge, unlike
            // CommandsForKnowledgeBaseIndex and CommandsForManageKnowledgeSingleSelect which pass
            // none.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewKnowledge, true));

            return wrapper;
        }

        /// <summary>
        /// Commands for new knowledge
        /// </summary>
        private CommandsWrapper CommandsForNewKnowledge()
        {
            var wrapper = new CommandsWrapper();

            // Counts as agent with any role in any section, or as an exceptional solver in any
            // section.
            var isAgent = PersonPrincipal.CurrentPerson.HaveAnySectionAnyRole() || PersonPrincipal.CurrentPerson.IsAnySectionExceptionalSolver();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));
            // AddToServices is inserted between Attachment and ResetStatistics only for agents;
            // ResetStatistics is always last.
            if (isAgent)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddToServices));
            }
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ResetStatistics));

            return wrapper;
        }

        /// <summary>
        /// Commands for new news post
        /// </summary>
        private CommandsWrapper CommandsForNewNewsPost()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitOk));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));

            return wrapper;
        }

        /// <summary>
        /// Commands for knowledge base index
        /// </summary>
        private CommandsWrapper CommandsForIndexKnowledge(object param)
        {
            var wrapper = new CommandsWrapper();
            // The model is constructed only to read its canManage flag.
            var model = new KnowledgeBaseModel("");

            // Direct cast: param must be a KnowledgeHelper, otherwise an InvalidCastException is
            // thrown.
            var helper = (KnowledgeHelper) param;

            // Translation is offered only when the helper asks for it, the database property
            // enables it and the feature is activated; any false value hides it.
            var showTranslate = helper.ShowTranslate &&
                                DbProperty.AutomaticContentTranslation_Enabled &&
                                ActivationHelper.IsAutomaticContentTranslationActivated;
            // The Translate group is built before the branch and is used only when showTranslate
            // is true.
            var cmdGroupTranslate = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Translate, helper.KnowledgeId);

            // Managers get EditAndDelete, opened with target "_blank" when OpenInPopup is set and
            // "" otherwise, and Translate moved to SecondSection with VisibleCommandsCount 0.
            if (model.canManage)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndDelete, helper.KnowledgeId, helper.OpenInPopup ? "_blank" : ""));

                if (showTranslate)
                {
                    cmdGroupTranslate.VisibleCommandsCount = 0;
                    wrapper.SecondSection.Groups.Add(cmdGroupTranslate);
                }
            }
            else // !model.canManage
            {
                // Non-managers get Translate in GeneralSection with VisibleCommandsCount left as
                // the service returned it.
                if (showTranslate)
                {
                    wrapper.GeneralSection.Groups.Add(cmdGroupTranslate);
                }
            }

            return wrapper;
        }

        /// <summary>
        /// Commands for knowledge base index
        /// </summary>
        private CommandsWrapper CommandsForKnowledgeBaseIndex(object param, object param2, object param3)
        {
            var wrapper = new CommandsWrapper();

            // Same use as in CommandsForIndexKnowledge: only canManage is read from this model.
            var model = new KnowledgeBaseModel("");

            // A result of 0 means no article is selected; negative ids pass the check below but
            // not the translation check.
            var id = Command.GetIntFromObject(param);

            // AdvancedSearch is added for every user, in SecondSection, with param2 forwarded.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AdvancedSearch, param2));

            // Only managers get NewKnowledge and the Manage group with key "Knowledge".
            if (model.canManage)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewKnowledge));
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Manage, "Knowledge"));
            }

            // EditAndDelete goes to OthersSection and always opens with target "_blank"; the id is
            // converted again from param, giving the same value as id.
            if (id != 0 && model.canManage)
            {
                wrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndDelete, Command.GetIntFromObject(param), "_blank"));
            }

            // Requires a positive id and enabled translation; unlike CommandsForIndexKnowledge,
            // the activation check is not made here.
            if (id > 0 && DbProperty.AutomaticContentTranslation_Enabled)
            {
                // param3 is tri-state: a non-empty string is converted to bool, while null, an
                // empty string or any non-string value gives null. Example: param3 = 5 (an int) is
                // not a string, so it falls through to the requester check.
                var isAllLanguages = !string.IsNullOrEmpty(param3 as string)
                    ? Command.GetBoolFromObject(param3)
                    : (bool?) null;

                // When no explicit choice is given, all languages are searched only for people who
                // are nothing but requesters.
                var allLanguages = isAllLanguages ?? PersonPrincipal.CurrentPerson.IsOnlyRequester();
                // The article is loaded with that language setting before its translation state is
                // checked.
                var knowledge = Models.Knowledge.GetArticle(id, allLanguages);

                // Translate is offered only for an article that was not machine translated and
                // whose locale differs from the person's preferred language; it is added with
                // VisibleCommandsCount 0.
                if (!knowledge.IsAutomaticallyTranslated && PersonPrincipal.CurrentPerson.PrefersDifferentLanguage(knowledge.LocaleId))
                {
                    var cmdGroupTranslate = _commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Translate, param);
                    cmdGroupTranslate.VisibleCommandsCount = 0;

                    wrapper.OthersSection.Groups.Add(cmdGroupTranslate);
                }

            }

            return wrapper;
        }

        /// <summary>
        /// Commands for News index
        /// </summary>
        private CommandsWrapper CommandsForIndexNews()
        {
            var wrapper = new CommandsWrapper();

            // Unlike the knowledge base index, NewNewsPost and Manage "News" are added without a
            // canManage check.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewNewsPost));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Manage, "News"));

            return wrapper;
        }

        /// <summary>
        /// Commands for Signatures
        /// </summary>
        private CommandsWrapper CommandsForSignatures()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddSignature));

            return wrapper;
        }

        /// <summary>
        /// Commands for ApproveOrReject
        /// </summary>
        private CommandsWrapper CommandsForApproveOrReject()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ApproveOrReject));

            return wrapper;
        }

        /// <summary>
        /// Commands for OnlySubmitSend
        /// </summary>
        private CommandsWrapper CommandsForOnlySubmitSend()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSend));

            return wrapper;
        }

        /// <summary>
        /// Commands for Attachment
        /// </summary>
        private CommandsWrapper CommandsForAttachment()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));

            return wrapper;
        }

        /// <summary>
        /// Commands for IndexNew
        /// </summary>
        private CommandsWrapper CommandsForIndexNew(object param1)
        {
            var wrapper = new CommandsWrapper();

            // One combined group carries edit, send, hide and translate, all fed by param1.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditAndSendAndHideAndTranslate, param1));

            return wrapper;
        }

        /// <summary>
        /// Commands for Translate
        /// </summary>
        private CommandsWrapper CommandsForTranslate(object param)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Translate, param));

            return wrapper;
        }

        /// <summary>
        /// Commands for manage News
        /// </summary>
        private CommandsWrapper CommandsForManageNews()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewNewsPost));

            return wrapper;
        }

        /// <summary>
        /// Commands for Attendance index
        /// </summary>
        private CommandsWrapper CommandsForAttendanceIndex(object param)
        {
            var wrapper = new CommandsWrapper();

            // Both attendance groups receive the same param.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AttendanceInsertWorkAndTimeOff, param));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AttendanceDisposedOvertimes, param));

            return wrapper;
        }

        /// <summary>
        /// Commands for overtime disposal
        /// </summary>
        private CommandsWrapper CommandsForOvertimeDisposal()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddOvertime));

            return wrapper;
        }

        /// <summary>
        /// Commands for overtime disposal when there is one selected item
        /// </summary>
        private CommandsWrapper CommandsForOvertimeDisposalSingleSelect(object param1)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddOvertime));

            // EditOrRemoveOvertime appears only when param1 converts to a nonzero int; otherwise
            // this matches CommandsForOvertimeDisposal.
            if (Command.GetIntFromObject(param1) != 0)
            {
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.EditOrRemoveOvertime));
            }

            return wrapper;
        }

        /// <summary>
        /// Commands for team management
        /// </summary>
        private CommandsWrapper CommandsForTeamManagement()
        {
            var wrapper = new CommandsWrapper();

            // AddPerson is hidden when the SaaS_HideSettings property is true, leaving an empty
            // wrapper.
            if (!DbProperty.SaaS_HideSettings)
            {
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.AddPerson));
            }

            return wrapper;
        }

        /// <summary>
        /// Commands for Cancel / SubmitSend with Attachment
        /// </summary>
        private CommandsWrapper CommandsForSubmitSendAndAttachment()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.SubmitSend));
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.Attachment));

            return wrapper;
        }

        /// <summary>
        /// Commands for multi select indication
        /// </summary>
        private CommandsWrapper CommandsForTicketsMultiSelect(object param1 = null)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicket));
            // param1 defaults to null and is forwarded unchanged to the TicketsIndex group.
            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketsIndex, param1));

            return wrapper;
        }

        /// <summary>
        /// Commands for new ticket templates
        /// </summary>
        private CommandsWrapper CommandsForTicketTemplates()
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicketTemplate));

            return wrapper;
        }

        /// <summary>
        /// Commands for Diary
        /// </summary>
        private CommandsWrapper CommandsForDiary(object param1, object diaryParams)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewTicket));

            var ticketId = Command.GetIntFromObject(param1);

            // A nonzero ticket id loads the ticket and adds TicketActIndex to OthersSection; 0
            // skips the lookup.
            if (ticketId != 0)
                wrapper.OthersSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.TicketActIndex, TicketDetailsModel.Get(ticketId), true));

            // ActDiary is appended after NewTicket in GeneralSection only when diaryParams is
            // non-null.
            if (diaryParams != null)
                wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ActDiary, diaryParams));

            return wrapper;
        }

        /// <summary>
        /// Commands for manage Knowledge
        /// </summary>
        private CommandsWrapper CommandsForManageKnowledgeSingleSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewKnowledge));

            // Item commands appear only for a nonzero param1, with both params forwarded.
            if (Command.GetIntFromObject(param1) != 0)
                wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ShowAndEditAndRemoveKnowledge, param1, param2));

            return wrapper;
        }

        /// <summary>
        /// Commands for manage News
        /// </summary>
        private CommandsWrapper CommandsForManageNewsSingleSelect(object param1, object param2)
        {
            var wrapper = new CommandsWrapper();

            wrapper.GeneralSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.NewNewsPost));

            // Unlike the knowledge variant, ShowAndEditAndSend is added without checking param1.
            wrapper.SecondSection.Groups.Add(_commandGroupService.GetPredefinedCommandGroup(CommandGroupPredefined.ShowAndEditAndSend, param1, param2));

            return wrapper;
        }
    }
}
